/*
 * Combo box editor whose items are fixed to the two strings "Tpc" and "Tpi", assigned once when it
 * is constructed.
 */
using DevExpress.Xpf.Editors;
using System.Collections.Generic;

namespace LanvaNo.Controls
{
    public class TpcTpiComboBoxEdit : ComboBoxEdit
    {
        public TpcTpiComboBoxEdit()
        {
            this.ItemsSource = new List<string>
            {
                "Tpc", "Tpi",
            };
        }
    }
}
