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
        /// Holds only the three combo boxes; this class adds no logic of its own.
        /// </summary>
        public AnalysisOperationOptionControl()
        {
            InitializeComponent();
        }
    }
}
