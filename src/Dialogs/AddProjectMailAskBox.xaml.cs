/*
 * Asks the user a yes/no question about adding mail to a project, and shows thread-mail options in
 * the embedded pmaocOption control. The caller reads WithThreads and AutoReceiveThreadMails after
 * the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using Jaldevo.App.Windows;
using LanvaNo.Controls.Project;

namespace LanvaNo.Dialogs
{
    /// <summary>
    ///     AddProjectMailAskBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AddProjectMailAskBox : BaseWindow
    {
        /// <summary>
        /// Reads the control's current state, so it reflects the user's choice whether they pressed
        /// Yes or No.
        /// </summary>
        public bool WithThreads
        {
            get
            {
                return this.pmaocOption.WithThreadMails;
            }
        }

        public bool AutoReceiveThreadMails
        {
            get
            {
                return this.pmaocOption.AutoReceiveThreadMails;
            }
        }

        public AddProjectMailAskBox(string message, Window owner)
        {
            this.InitializeComponent();

            this.Owner = owner;
            this.tbMessage.Text = message;

        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            // Settings are persisted only on Yes. Saving happens before DialogResult is set,
            // because setting it ends a dialog opened with ShowDialog.
            this.pmaocOption.SaveSettings();
            this.DialogResult = true;
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
