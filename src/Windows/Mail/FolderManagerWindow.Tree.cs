using LanvaNo.ViewModel.Mail;

namespace LanvaNo.Windows.Mail
{
    /// <summary>The way the account tree's menu opens the window: made first, then given its account.</summary>
    public partial class FolderManagerWindow
    {
        public FolderManagerWindow()
        {
            InitializeComponent();
        }

        public FolderManagerWindow SetVM(MailAccountVM mailAccountVM)
        {
            DataContext = new FolderManagerVM(mailAccountVM);
            return this;
        }
    }
}
