/*
 * Extension methods on a WPF Window run the mail-account registration dialog and, once it is
 * confirmed, add the account, show progress and wait for a mail test; another method reopens the
 * dialog to reauthenticate an existing account. Both public registration overloads pass into one
 * private core and differ only in how the account is added and how progress visibility is
 * reported. The core only forwards progress changes, and it hides progress in a finally block.
 */
using LanvaNo.Controls.BackgroundTask;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Option;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace LanvaNo.Windows.Mail
{
    public static class MailAccountRegistrationExtensions
    {
        public static Task RegisterMailAccount(
            this Window owner,
            MailVM mailVM)
        {
            // The lambda captures this and saves it when progress turns on. Because setProgress
            // ignores repeats, it never saves the Wait cursor as the cursor to restore.
            Cursor previousCursor = null;

            return RegisterMailAccount(owner,
                async (account, setProgress) =>
                {
                    var accountVM = await mailVM.AddAccountAndApplyMmaAsync(account, detectProtocol: true);
                    await BackgroundTaskUtility.WaitMailTestAsync(owner, accountVM, setProgress);
                    return accountVM;
                },
                visible =>
                {
                    if (visible)
                    {
                        previousCursor = Mouse.OverrideCursor;
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                    else
                    {
                        Mouse.OverrideCursor = previousCursor;
                    }
                });
        }

        public static Task RegisterMailAccount(
            this Window owner,
            OptionManagerVM optionVM,
            Action<bool> reportProgress)
        {
            // The caller's callback goes straight to the core, so it may be null.
            return RegisterMailAccount(owner,
                (account, setProgress) => optionVM.AddMmaAccountAndApplyAsync(
                    account,
                    accountVM => BackgroundTaskUtility.WaitMailTestAsync(owner, accountVM, setProgress)),
                reportProgress);
        }

        private static async Task RegisterMailAccount(
            Window owner,
            Func<MailAccount, Action<bool>, Task<MailAccountVM>> addAccountAndApplyMma,
            Action<bool> reportProgress)
        {
            BackgroundTaskMinimizedControl bgTaskControl = null;
            MailAccountRegisterWindow registerWindow = null;
            bool isProgressVisible = false;
            // Only real changes reach reportProgress. For example, the calls true, true, false
            // invoke it twice.
            void setProgress(bool visible)
            {
                if (isProgressVisible != visible)
                {
                    reportProgress?.Invoke(visible);
                    isProgressVisible = visible;
                }
            }

            registerWindow = new MailAccountRegisterWindow();
            registerWindow.ShowDialog(owner);

            // DialogResult is a nullable bool, so both false and null count as a cancel, and no
            // background task starts.
            if (registerWindow.DialogResult == true)
            {
                bgTaskControl = BackgroundTaskUtility.StartMailTest(MainWindow.Instance.Form);

                try
                {
                    setProgress(visible: true);

                    // Reflect the appearance of the progress control
                    await Dispatcher.Yield(DispatcherPriority.Background);

                    var account = await addAccountAndApplyMma(registerWindow.MailAccount, setProgress);
                    cMain.WinForm.WBackgroundTask.SetMailAccounts(bgTaskControl, new() { account });
                    // This runs only if adding the account succeeds. If it throws, the finally
                    // block hides progress and the exception propagates.
                    BackgroundTaskUtility.EndMailTest(MainWindow.Instance.Form);
                }
                finally
                {
                    setProgress(visible: false);
                }
            }
        }

        public static MailAccount ShowMailAccountReauthentication(this Window owner, MailAccount account)
        {
            var registerWindow = new MailAccountRegisterWindow(account);
            registerWindow.ShowDialog(owner);

            if (registerWindow.DialogResult == true)
            {
                // If the dialog is confirmed but has no account, the user sees the cancel message
                // and the method returns null, as it does on a cancel.
                if (registerWindow.MailAccount != null)
                {
                    return registerWindow.MailAccount;
                }

                owner.ShowMessage(Resources.String.MessageMmaCancelReauthentication);
            }

            return null;
        }
    }
}
