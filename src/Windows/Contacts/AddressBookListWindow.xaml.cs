/*
 * Lets the user pick either a list of contacts or one contact group in a modal window that wraps
 * the address book control. The constructor passes the read-only and allow-group flags to the
 * control and subscribes to its three events. Each handler stores what was picked and sets
 * DialogResult. Callers check IsSelectGroup to know whether to read SelectedGroup or
 * SelectedContacts.
 */
using Jaldevo.App.Windows;
using LanvaNo.Types.Contacts;
using System.Collections.Generic;
using System.Timers;

namespace LanvaNo.Windows.Contacts
{
    /// <summary>
    /// 通讯簿窗口
    /// </summary>
    public partial class AddressBookListWindow : BaseWindow
    {
        /// <summary>
        /// Only becomes true in the group handler, so it stays false after a contact selection or a
        /// cancel.
        /// </summary>
        public bool IsSelectGroup { get; private set; }
        /// <summary>
        /// 选中的联系人列表
        /// </summary>
        public List<Contact> SelectedContacts { get; private set; } = new List<Contact>();
        /// <summary>
        /// Stays null unless a group was picked.
        /// </summary>
        public ContactGroup SelectedGroup { get; private set; }

        /// <summary>
        /// 联系人窗口
        /// </summary>
        /// <param name="windowPosition">窗口位置</param>
        /// <param name="allowSelectGroup">是否允许联系人组被选中</param>
        public AddressBookListWindow(WindowPosition windowPosition,bool allowSelectGroup = true,bool readOnly = false)
        {
            // Has to run first, because abcAddressBook is only assigned inside
            // InitializeComponent.
            this.InitializeComponent();

            this.Position = windowPosition;
            abcAddressBook.ReadOnly = readOnly;
            abcAddressBook.AllowSelectGroup = allowSelectGroup;
            abcAddressBook.GroupSelected += this.AddressBookControl_GroupSelected;
            this.MinSize = new System.Windows.Size(InitSize.Width, InitSize.Height);
            abcAddressBook.SelectionCanceled += this.AddressBookControl_SelectionCanceled;
            abcAddressBook.ContactsSelected += this.AddressBookControl_ContactsSelected;       
        }


        private void BwAddressBookList_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.WhenWindowSizeChanged();
        }


        /// <summary>
        /// 选择联系人回调
        /// </summary>
        private void AddressBookControl_ContactsSelected(List<Contact> contactList)
        {
            // Replaces the empty default list, so after a group pick or a cancel the caller still
            // sees an empty list rather than null.
            this.SelectedContacts = contactList;
            this.DialogResult = true;
        }

        /// <summary>
        /// 选择联系人组回调
        /// </summary>
        private void AddressBookControl_GroupSelected(ContactGroup group)
        {
            this.SelectedGroup = group;
            // Both the group and the flag are set before DialogResult, so they are already filled
            // in when the dialog returns to the caller.
            this.IsSelectGroup = true;
            this.DialogResult = true;          
        }

        /// <summary>
        /// 取消选择回调
        /// </summary>
        private void AddressBookControl_SelectionCanceled()
        {
            this.DialogResult = false;
        }
    }
}
