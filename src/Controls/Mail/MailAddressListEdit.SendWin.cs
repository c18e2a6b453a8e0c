/*
 * Keeps the address editor's tokens and its bound SelectedAddresses in step, turns pasted address
 * lists into tokens, and lets a token be dragged or acted on through a menu. SetSelectedItems
 * writes tokens and addresses together while isUpdatingSelectedItems is set. A left press records
 * the token under the pointer in DraggingData, a move with the button held starts the drag from
 * it, and a release or the drag's end clears it, so these handlers share that field and
 * isDragging.
 */
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailAddress = LanvaNo.Types.Mail.MailAddress;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// The address editor's selection written back to its tokens and to the bound addresses,
    /// pasted addresses, and a token's drag and context menu.
    /// </summary>
    public partial class MailAddressListEdit
    {
        public MailAddressListEdit()
        {
            InitializeComponent();
            // Pastes inside this control are routed through OnPaste.
            DataObject.AddPastingHandler(this, OnPaste);
        }

        /// <summary>
        /// Makes the items the selection: the editor's tokens, and the addresses of the items
        /// (a group's members' addresses) in SelectedAddresses.
        /// </summary>
        private void SetSelectedItems(IEnumerable<AddressEditItem> items)
        {
            var list = items.ToList();
            // The flag stays set while EditValue and SelectedAddresses change, and finally clears
            // it even if a step throws.
            isUpdatingSelectedItems = true;
            try
            {
                EditValue = list.Cast<object>().ToList();
                // A group item adds each member's address, so a contact plus a two-member group
                // gives three addresses; null items are skipped here but still stay in EditValue.
                var addresses = list.Where(i => i != null).SelectMany(i => i.MailAddress).ToList();
                // The comparison is by email and in order: the same emails in another order still
                // rewrite the collection, an identical sequence leaves it untouched, and a null
                // SelectedAddresses is never written.
                if (SelectedAddresses != null && !SelectedAddresses.Select(a => a.Email).SequenceEqual(addresses.Select(a => a.Email)))
                {
                    SelectedAddresses.Clear();
                    foreach (var address in addresses)
                        SelectedAddresses.Add(address);
                }
                UpdateItemsSource();
            }
            finally
            {
                isUpdatingSelectedItems = false;
            }
        }

        private static bool IsEmailAddress(string text) => MailSendVM.IsEmailAddress(text);

        /// <summary>Pasted text that is a list of well-formed addresses becomes tokens; other text is pasted as text.</summary>
        private bool TryAddPastedAddresses(string text)
        {
            var addresses = new List<MailAddress>();
            MailSendVM.AddAddresses(addresses, text);
            // Either every parsed address becomes a token or none does; one malformed email
            // rejects the whole paste.
            if (addresses.Count == 0 || !addresses.All(a => IsEmailAddress(a.Email)))
                return false;
            AddEmails(addresses.Select(a => a.Email).ToList());
            return true;
        }

        private void UncheckItemOrToken(AddressEditItem item) => UncheckItemOrToken(new List<AddressEditItem> { item });

        /// <summary>
        /// The token is the DataContext of the element hit, so a press outside a token gives null.
        /// </summary>
        private static AddressEditItem TokenAt(MouseEventArgs e) => (e.OriginalSource as FrameworkElement)?.DataContext as AddressEditItem;

        private void UcMailAddressSearch_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DraggingData = TokenAt(e);
        }

        private void UcMailAddressSearch_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // DoDragDrop blocks until the drop, and isDragging keeps moves during it from starting
            // a second drag; the data carries this editor, keyed by its type, not the token.
            if (isDragging || DraggingData == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            isDragging = true;
            try
            {
                DragDrop.DoDragDrop(this, new DataObject(typeof(MailAddressListEdit), this), DragDropEffects.Move);
            }
            finally
            {
                isDragging = false;
                DraggingData = null;
            }
        }

        private void UcMailAddressSearch_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A press that ends without a drag forgets its token.
            if (!isDragging)
                DraggingData = null;
        }

        /// <summary>A token's menu: a group's members, a contact's detail, or a typed address added to the address book; and removing the token.</summary>
        private void UcMailAddressSearch_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = TokenAt(e);
            if (item == null)
                return;
            var menu = new ContextMenu();
            if (item.IsContactGroup)
                AddMenuItem(menu, item.ContactGroup.Name, () => OpenContactGroupEditor(item.ContactGroup));
            else if (item.IsEmail)
                AddMenuItem(menu, "+ " + item.MailAddress.First().Email, () => AddToAddressBook(item.MailAddress.First()));
            else
                AddMenuItem(menu, item.ContactInfoString, () => ShowContactDetail(item.Contact));
            // Every token's menu ends with this item, which removes only that token.
            AddMenuItem(menu, "×", () => UncheckItemOrToken(item));
            menu.PlacementTarget = this;
            menu.IsOpen = true;
            // Marking the press handled stops other handlers from reacting to it after the menu
            // opens.
            e.Handled = true;
        }

        private static void AddMenuItem(ContextMenu menu, string header, Action action)
        {
            var menuItem = new MenuItem { Header = header };
            menuItem.Click += (s, e) => action();
            menu.Items.Add(menuItem);
        }
    }
}
