/*
 * Dialog for choosing the sender address and the addresses that a mail rule forwards to. The
 * static SelectFilterForwardMailAddress opens it with the rule account's address and the rule's
 * current forward list. On OK it writes the dialog's list back to the rule view model. The contact
 * button adds picked contacts or a group to the address editor, and the sender button offers only
 * owned accounts. OK sets DialogResult only when there is a sender and at least one address.
 */
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Contacts;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace LanvaNo.Windows.Mail.Rule
{
    public partial class RuleForwardRegisterWindow : BaseWindow
    {
        public static readonly DependencyProperty FromEmailProperty = DependencyProperty.Register(nameof(FromEmail), typeof(string), typeof(RuleForwardRegisterWindow));
        public string FromEmail
        {
            get { return (string)GetValue(FromEmailProperty); }
            set { SetValue(FromEmailProperty, value); }
        }

        public static readonly DependencyProperty MailAddressListProperty = DependencyProperty.Register(nameof(MailAddressList), typeof(ObservableCollection<MailAddress>), typeof(RuleForwardRegisterWindow));
        public ObservableCollection<MailAddress> MailAddressList
        {
            get { return (ObservableCollection<MailAddress>)GetValue(MailAddressListProperty); }
            set { SetValue(MailAddressListProperty, value); }
        }

        public RuleForwardRegisterWindow(string fromEmail, ObservableCollection<MailAddress> forwardMailAddressList, WindowPosition windowPosition)
        {
            InitializeComponent();

            SetWindowPosition(windowPosition);
            FromEmail = fromEmail;
            // A null or empty list is replaced with a new collection, so OkButton_Click can call
            // Any() without a null check. A non-empty list is kept by reference, not copied.
            MailAddressList = forwardMailAddressList != null && forwardMailAddressList.Any() ? forwardMailAddressList : new ObservableCollection<MailAddress>();
        }

        private void AddByContactButton_Click(object sender, RoutedEventArgs e)
        {
            // A chosen group takes precedence over chosen contacts.
            AddressBookListWindow window = new AddressBookListWindow(this.ToWindowPosition(WindowStartupLocation.CenterOwner), true, false) { Owner = this };
            if (window.ShowDialog() == true)
            {
                if (window.IsSelectGroup)
                {
                    mleTo.AddContactGroup(window.SelectedGroup);
                }
                else
                {
                    mleTo.AddContactList(window.SelectedContacts);
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FromEmail))
            {
                // Both checks throw instead of setting DialogResult. The dialog therefore never
                // returns true while the sender is empty or no address is listed.
                throw new Exception("NOTIFY_FORWARD_ADDRESS_LIST_EMPTY");
            }

            if (!MailAddressList.Any())
            {
                throw new Exception("MAIL_NOTIFY_FORWARD_DELETE_DESCRIPTION");
            }

            // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Lets the user choose the addresses that the edited rule forwards to; on OK they become
        /// the rule's forward addresses.
        /// </summary>
        public static bool SelectFilterForwardMailAddress(Window owner, MailRuleVM ruleVM)
        {
            var window = new RuleForwardRegisterWindow(ruleVM.MailAccountVM.MailAccount.EmailAddress, ruleVM.FilterForwardMailAddressList, owner.ToWindowPosition(WindowStartupLocation.CenterOwner)) { Owner = owner };
            if (window.ShowDialog() != true)
                return false;
            // Only the address list goes back to the rule. A sender chosen in the dialog is not
            // written to ruleVM here.
            ruleVM.FilterForwardMailAddressList = window.MailAddressList;
            return true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with ShowDialog returning false, so SelectFilterForwardMailAddress
            // leaves the rule's list unchanged.
            DialogResult = false;
        }

        private void BtnSelectFromEmail_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<MailAccountVM> account = MessageLauncher.ViewModelFactory.GetInstance().MailVM.MailAccounts;
            // Only accounts that the user owns are offered as the sending address.
            MailAccountSelectWindow window = new MailAccountSelectWindow(account.Where(x => x.MailAccount.AccountPermission == MailAccountPermission.Owner).ToList(), this.ToWindowPosition(WindowStartupLocation.CenterOwner)) { Owner = this };
            // Cancelling the account picker leaves FromEmail as it was.
            if (window.ShowDialog() == true)
                FromEmail = window.SelectedMailAccountVM.MailAccount.EmailAddress;
        }
    }
}
