using System.Windows;
using Jaldevo.App;
using Jaldevo.App.Windows;
using Jaldevo.App.Business;

namespace LanvaNo.Windows
{
    /// <summary>
    /// HelpWindow.xaml etkileşim mantığı
    /// </summary>
    public partial class HelpWindow : BaseWindow
    {
        /// <summary>
        /// The caller supplies where the dialog is placed on screen, and it is applied after the
        /// XAML has loaded.
        /// </summary>
        public HelpWindow(WindowPosition windowPosition)
        {
            InitializeComponent();
            WindowPosition = windowPosition;
        }

        private void BwHelp_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape dismisses the dialog. No other key is handled.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        }

        private void SbOpenSourceLibraries_Click(object sender, RoutedEventArgs e)
        {
            // Every button closes this dialog before opening its target, so the help menu never
            // stays open behind it; the target opens over this dialog's owner.
            Close();
            var window = new OpenSourceWindow();
            window.Owner = Owner;
            window.ShowDialog();
        }

        private void SbEndUserLicenseAgreement_Click(object sender, RoutedEventArgs e)
        {
            Close();
            AppBusiness.OpenUri(AppSettings.EndUserLicenseAgreement, this);
        }

        private void SbEndUserLicenseAgreementMma_Click(object sender, RoutedEventArgs e)
        {
            Close();
            AppBusiness.OpenUri(AppSettings.EndUserLicenseAgreementMma, this);
        }

        private void SbHelp_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Business.MessageBusiness.OpenHelpFile();
        }
    }
}
