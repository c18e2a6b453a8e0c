/*
 * Combo box editor whose items are fixed to the two strings "m" and "ft", assigned once when it is
 * constructed.
 */
using DevExpress.Xpf.Editors;
using System.Collections.Generic;

namespace LanvaNo.Controls
{
    public class MeterFeetUnitTypeComboBoxEdit : ComboBoxEdit
    {
        public MeterFeetUnitTypeComboBoxEdit()
        {
            this.ItemsSource = new List<string>
            {
                "m", "ft",
            };
        }
    }
}
