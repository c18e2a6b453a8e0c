/*
 * Lets the user edit the sender, From and Reply-To of a mail being composed. The constructor takes
 * all three from the mail view model and binds the dialog to itself. OK passes them back through
 * SetFromInfo and ends the dialog with a true result, while Cancel only sets false.
 */
using DevExpress.Xpf.Editors;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Types.Mail;
using Jaldevo.App.Windows;
using LanvaNo.Types;
using LanvaNo.ViewModel;

namespace LanvaNo.Dialogs
{
    public partial class FromOptionDialog : BaseWindow
    {
        private readonly MailSendVM mailSendVM = null;
        public MailSenderViewItem Sender { get; private set; }
        public MailAddress From { get; private set; }
        public MailAddress ReplyTo { get; private set; }

        public FromOptionDialog(System.Windows.Window owner, MailSendVM mailSendVM)
        {
            InitializeComponent();
            Sender = mailSendVM.Sender;
            From = (MailAddress)mailSendVM.From;
            ReplyTo = (MailAddress)mailSendVM.ReplyTo;
            this.mailSendVM = mailSendVM;
            // Bindings in the dialog's markup resolve against Sender, From and ReplyTo on this
            // window.
            DataContext = this;
            teFromName.Focus();
            Owner = owner;
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mailSendVM.SetFromInfo(this.Sender, this.From, this.ReplyTo);
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
