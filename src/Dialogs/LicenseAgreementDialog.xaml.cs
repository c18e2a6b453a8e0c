using Jaldevo.App.Windows;
using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace LanvaNo.Dialogs
{
    public partial class LicenseAgreementDialog : BaseWindow
    {
        public LicenseAgreementDialog(string title, string eulaFilePath, WindowPosition position)
        {
            InitializeComponent();
            Title = title;
            SetLicenseAgreement(eulaFilePath);

            WindowHelper.ResetWindowPosition(position, this);
        }

        /// <summary>
        /// The file must exist and hold RTF; a missing file or bad content throws from the
        /// constructor.
        /// </summary>
        private void SetLicenseAgreement(string eulaFilePath)
        {
            TextRange range = new TextRange(rtbEula.Document.ContentStart, rtbEula.Document.ContentEnd);
            // FileShare.Read lets other readers keep the file open while it loads.
            using (FileStream fStream = new FileStream(eulaFilePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read))
            {
                range.Load(fStream, DataFormats.Rtf);
            }
        }

        /// <summary>
        /// Moving past the page closes the dialog as accepted, but only once the licence is
        /// accepted in the checkbox; until then the page stays.
        /// </summary>
        private void Wizard_Next(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = ceAcceptLicense.IsChecked != true;
            if (!e.Cancel)
                DialogResult = true;
        }
    }
}
