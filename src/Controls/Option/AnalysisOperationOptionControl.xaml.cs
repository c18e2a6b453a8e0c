using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Option
{
    /// <summary>
    /// AnalysisOperationOptionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AnalysisOperationOptionControl : UserControl
    {
        /// <summary>
        /// Holds only the three combo boxes; the saving periods are picked in months.
        /// </summary>
        public AnalysisOperationOptionControl()
        {
            InitializeComponent();
            cbeCardSavingPeriod.ItemsSource = cbeCardHistorySavingPeriod.ItemsSource = new[] { 3, 6, 12, 24, 36 };
        }
    }
}
