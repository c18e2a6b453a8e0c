using LanvaNo.ViewModel.Mail;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows
{
    /// <summary>
    /// The names under which the other windows and tabs open the options screen; each opens
    /// <see cref="OptionWindow.ShowDialog"/> on the given account and page.
    /// </summary>
    public static class OptionWindowCallers
    {
        public static Task OpenAccountOptionsAsync(this MailVM mailVM, MailAccountVM accountVM, Window owner, OptionPage page)
            => OptionWindow.ShowDialog(mailVM, accountVM, owner, page);
    }

    /// <summary>The account tree's way to the options screen.</summary>
    public static class AccountOptionsService
    {
        public static Task ShowAccountOptionsAsync(MailVM mailVM, MailAccountVM accountVM, Window owner, OptionPage page)
            => OptionWindow.ShowDialog(mailVM, accountVM, owner, page);
    }
}
