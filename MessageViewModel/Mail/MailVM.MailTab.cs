using System.Collections.ObjectModel;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The mail view model's members that the mail tab's jobs call.</summary>
    public partial class MailVM
    {
        public ObservableCollection<MailAccountVM> Accounts => MailAccounts;

        public MailAutoCompleteOptions AutoCompleteOptions { get; } = new MailAutoCompleteOptions();

        /// <summary>The account whose folder the mail tab shows.</summary>
        public MailAccountVM MailAccountVM => SelectedAccount;

        public MailController Controller { get; } = new MailController();
    }

    /// <summary>Whether a label that completes a mail's task asks first.</summary>
    public class MailAutoCompleteOptions
    {
        public bool ShowUnfinishedTaskWarning { get; set; } = true;
    }
}
