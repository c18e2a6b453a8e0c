/*
 * Extension methods let a window or user control start mail account migration after the user
 * confirms a prompt. The UserControl overloads find the owning window with GetOwner and hand off
 * to the Window overloads. For an ordinary account, a copy of the account is given CBMail
 * authentication and shown in a registration dialog, and the mail service migrates only if that
 * dialog returns true. Shared mailbox migration skips the dialog and calls the service straight
 * after confirmation.
 */
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Types.Mail;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows.Mail
{
    public static class MailAccountMigrationExtensions
    {
        /// <summary>
        /// 이메일 계정 마이그레이션 창을 표시합니다.
        /// </summary>
        public static Task LaunchMigration(this UserControl control, MailAccountVM accountVM)
        {
            Window owner = control.GetOwner();
            return owner.LaunchMigration(accountVM);
        }

        /// <summary>
        /// 이메일 계정 마이그레이션 창을 표시합니다.
        /// </summary>
        public static async Task LaunchMigration(this Window owner, MailAccountVM accountVM)
        {
            // Comparing with true means a null answer counts as a decline, so nothing runs.
            if (owner.ShowQuestionMessage(Message.Properties.Resources.MSG_CONFIRM_MAILMIGRATION) == true)
            {
                // The CBMail authentication is set on a clone, not on the account that accountVM
                // returns.
                MailAccount mailAccount = (MailAccount)accountVM.GetMailAccount().Clone();

                // 1. CB메일 인증 정보로 마이그레이션 창을 띄운다.
                mailAccount.SetAuth(MailServerType.CBMail);
                MailAccountRegisterWindow registerWindow = MailAccountVM.CreateMailAccountRegisterWindow(mailAccount);
                registerWindow.Owner = owner;
                bool? registerResult = registerWindow.ShowDialog();
                // A false or null result ends the method without calling the mail service.
                if (registerResult == true)
                {
                    await accountVM.GetMailService()
                        .MigrateAsync(accountVM, registerWindow.MailAccountVM.GetMailAccount());
                }
            }
        }

        /// <summary>
        /// 기본 도메인 계정을 마이그레이션합니다.
        /// </summary>
        public static Task LaunchSharedMailboxMigration(this UserControl control, MailAccountVM sharedMailboxVM)
        {
            Window owner = control.GetOwner();
            return owner.LaunchSharedMailboxMigration(sharedMailboxVM);
        }

        /// <summary>
        /// 기본 도메인 계정을 마이그레이션합니다.
        /// </summary>
        public static async Task LaunchSharedMailboxMigration(this Window owner, MailAccountVM sharedMailboxVM)
        {
            if (owner.ShowQuestionMessage(Message.Properties.Resources.MSG_CONFIRM_SHAREDMAILBOXMIGRATION) == true)
            {
                await sharedMailboxVM.GetMailService()
                    .MigrateSharedMailboxAsync(sharedMailboxVM);
            }
        }
    }
}
