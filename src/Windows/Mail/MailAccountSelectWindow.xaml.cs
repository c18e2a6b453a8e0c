/*
 * A dialog that lists the given mail account view models and hands back the chosen one through
 * SelectedMailAccountVM. OK closes with a true DialogResult only when an item is selected;
 * otherwise it shows a warning and stays open. Cancel closes with false.
 */
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    public partial class MailAccountSelectWindow : BaseWindow
    {
        public MailAccountVM SelectedMailAccountVM { get; private set; }

        public MailAccountSelectWindow(List<MailAccountVM> mailAccountVMList, WindowPosition windowPosition)
        {
            InitializeComponent();
            AccountListBox.ItemsSource = mailAccountVMList;
            SetWindowPosition(windowPosition);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The as cast yields null when nothing is selected, which is what the check below
            // tests for.
            SelectedMailAccountVM = AccountListBox.SelectedItem as MailAccountVM;
            if (SelectedMailAccountVM == null)
            {
                BaseWindow.ShowCommonWarningWindow(this, "Lütfen bir hesap seçiniz.");
                return;
            }

            this.DialogResult = true;
        }


        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
