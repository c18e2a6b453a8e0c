using Jaldevo.App;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// MailAccountListWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailAccountListWindow : BaseWindow
    {
        public MailAccountVM SelectedAccountVM { get; private set; }
        public MailAccountListWindow(IList<MailAccountVM> mailAccountVMList)
        {
            InitializeComponent();
            // The first account is preselected, once the items are there, so OK works without a
            // click when the list is non-empty.
            AccountListBox.ItemsSource = mailAccountVMList;
            AccountListBox.SelectedIndex = 0;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With an empty list nothing is selected, so the cast yields null and the error branch
            // runs.
            MailAccountVM selectedAccountVM = AccountListBox.SelectedItem as MailAccountVM;
            if (selectedAccountVM != null)
            {
                SelectedAccountVM = selectedAccountVM;
                // Setting DialogResult closes the dialog; SelectedAccountVM is set first so
                // callers read it after ShowDialog returns true.
                DialogResult = true;
            }
            else
            {
                // The dialog stays open after the warning so the user can pick an account or
                // cancel.
                this.ShowErrorMessage(Message.Properties.Resources.MSG_SELECT_ACCOUNT);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
