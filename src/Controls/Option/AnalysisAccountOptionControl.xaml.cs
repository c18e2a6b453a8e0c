using DevExpress.Xpf.Editors;
using LanvaNo.Types;
using LanvaNo.ViewModel;
using LanvaNo.Windows.Mail;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Option
{
    /// <summary>
    /// AnalysisAccountOptionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AnalysisAccountOptionControl : UserControl
    {
        /// <summary>
        /// Casts DataContext on each read, so the control must be given an MmaOptionVM before any
        /// checkbox is clicked.
        /// </summary>
        private MmaOptionVM viewModel
        {
            get { return (MmaOptionVM)DataContext; }
        }

        public AnalysisAccountOptionControl()
        {
            InitializeComponent();
        }

        private async void AccountListCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBoxControl = sender as CheckBox;
            // Only clicks on a checkbox whose row is an AnalyzerSettingAccountViewItem reach the
            // view model; other senders are ignored.
            if (checkBoxControl?.DataContext is AnalyzerSettingAccountViewItem dataControl)
            {
                viewModel.SelectionChecked_Click(dataControl);
                // A checked account is applied to the analysis with the folders that the user
                // chooses (the licence server decides whether the analysis starts).
                if (dataControl.IsChecked)
                    await this.AskAndApplyToMmaIfLicensed(dataControl.AccountVM, busy => IsEnabled = !busy);
            }
        }
    }
}
