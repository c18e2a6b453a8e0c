/*
 * Lists a mail rule's failure rules in a dialog whose view model is built from the given rule. The
 * list loads after the window first renders. Each of the four buttons starts one view-model action
 * and hands its task to a shared helper. Once that task ends, even by throwing, the helper closes
 * the dialog if no failure rules remain.
 */
using LanvaNo.ViewModel.Mail;
using System;
using System.Threading.Tasks;
using System.Windows;
using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using System.Linq;
using System.Windows.Controls;
using Jaldevo.App;
using DevExpress.Xpf.Core;

namespace LanvaNo.Windows.Mail.Rule
{
    /// <summary>
    /// Interaction logic for FailureRuleListWindow.xaml
    /// </summary>
    public partial class FailureRuleListWindow : BaseWindow
    {
        MailFailureRuleListVM viewModel => this.DataContext as MailFailureRuleListVM;

        public FailureRuleListWindow(MailRuleVM ruleVM, WindowPosition windowPosition)
        {
            InitializeComponent();
            this.DataContext = new MailFailureRuleListVM(ruleVM);
            this.SetWindowStartPosition(windowPosition);
        }

        private async void BwFailureRuleList_ContentRendered(object sender, EventArgs e)
        {
            // Loading waits for ContentRendered, so the window is already visible while the list
            // is fetched.
            await viewModel.LoadFailureRuleListAsync();
        }       

        private  async void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            await ExecuteTaskAndCloseIfNoFailureRule(viewModel.ApplyButtonPressed());
        }

        private async void IgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            await ExecuteTaskAndCloseIfNoFailureRule(viewModel.IgnoreButtonPressed());
        }

        private async void RetryAllButton_Click(object sender, RoutedEventArgs e)
        {
            await ExecuteTaskAndCloseIfNoFailureRule(viewModel.ApplyAllButtonPressed());
        }

        private async void IgnoreAllButton_Click(object sender, RoutedEventArgs e)
        {
            await ExecuteTaskAndCloseIfNoFailureRule(viewModel.IgnoreAllButtonPressed());
        }

        /// <summary>
        /// The task is already running when passed in; this method only awaits it.
        /// </summary>
        async Task ExecuteTaskAndCloseIfNoFailureRule(Task task)
        {
            try
            {
                await task;
            }
            finally
            {
                // This check runs in finally, so it also happens after a failed action, and the
                // exception still propagates afterwards.
                if (!viewModel.MailFailureRules.Any())
                    this.DialogResult = true;
            }
        }

    }
}
