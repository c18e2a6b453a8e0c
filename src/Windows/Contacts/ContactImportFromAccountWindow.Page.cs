using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Web.API;

namespace LanvaNo.Windows.Contacts
{
    /// <summary>The import window's construction: the account whose addresses it offers, the group they go into, and how it closes.</summary>
    public partial class ContactImportFromAccountWindow
    {
        private readonly int? contactGroupId;
        private bool isDialog;

        public ContactImportFromAccountWindow(MailAccountVM account, int? contactGroupId, WindowPosition position)
        {
            DataContext = MessageLauncher.ViewModelFactory.GetInstance().AddressBookVM;
            this.contactGroupId = contactGroupId;
            MessageAPI = new MessageAPI(account.MailAccount, AddressBookVM);
            WindowPosition = position;
            SizeChanged += ContactImportFromAccountWindow_SizeChanged;
        }

        protected override string PageUrl => BuildPageUrl();

        private MessageAPI MessageAPI { get; }

        public new bool? ShowDialog()
        {
            isDialog = true;
            try
            {
                return base.ShowDialog();
            }
            finally
            {
                isDialog = false;
            }
        }

        /// <summary>Whether the window is shown as a WPF dialog, which ends with its dialog result.</summary>
        private bool IsWpfWindow() => isDialog;

        private void SetWpfDialogResult(bool dialogResult) => DialogResult = dialogResult;

        private void CloseWindowAsWebDialog() => Close();
    }
}
