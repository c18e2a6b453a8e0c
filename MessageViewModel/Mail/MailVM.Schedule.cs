using System;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>What the schedule tab calls of the mail view model.</summary>
    public partial class MailVM
    {
        /// <summary>The account that the options window opens with.</summary>
        public MailAccountVM ActiveAccount => SelectedAccount;

        /// <summary>
        /// Opens the options window (mail view model, account, owner window, page); the program
        /// sets it when the main window opens.
        /// </summary>
        public static Func<MailVM, MailAccountVM, object, Enum, Task> OptionWindowOpener { get; set; }

        public Task OpenOptionWindow(MailAccountVM account, object owner, Enum page)
            => OptionWindowOpener?.Invoke(this, account, owner, page) ?? Task.CompletedTask;
    }
}
