/*
 * Validation handlers for spin editors keep an entered integer inside a fixed range by writing the
 * nearer bound back to the editor's EditValue. Values that are not int, and senders that are not
 * GeneralSpinEdit, are left as they are.
 */
using System.Windows;
using System.Windows.Controls;
using Jaldevo.App.Controls;

namespace LanvaNo.Controls.Option
{
    /// <summary>
    /// AnalysisMatchingOptionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AnalysisMatchingOptionControl : UserControl
    {
        public AnalysisMatchingOptionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The range is 1 to 12, so an entry of 0 becomes 1 and an entry of 15 becomes 12.
        /// </summary>
        private void DwtOrQuantityRange_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            if (sender is GeneralSpinEdit generalSpinEditControl)
                if (e.Value is int value)
                {
                    if (value < 1)
                        generalSpinEditControl.EditValue = 1;

                    if (value > 12)
                        generalSpinEditControl.EditValue = 12;
                }
        }

        /// <summary>
        /// This is the same clamp with an upper bound of 13, so an entry of 20 becomes 13.
        /// </summary>
        private void DateRange_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            if (sender is GeneralSpinEdit generalSpinEditControl)
                if (e.Value is int value)
                {
                    if (value < 1)
                        generalSpinEditControl.EditValue = 1;

                    if (value > 13)
                        generalSpinEditControl.EditValue = 13;
                }
        }
    }
}
