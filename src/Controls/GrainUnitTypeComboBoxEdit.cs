/*
 * Combo box editor whose items are fixed to the two strings "µm" and "μin", assigned once in the
 * constructor.
 */
using DevExpress.Xpf.Editors;
using System.Collections.Generic;

namespace LanvaNo.Controls
{
    public class GrainUnitTypeComboBoxEdit : ComboBoxEdit
    {
        public GrainUnitTypeComboBoxEdit()
        {
            this.ItemsSource = new List<string>
            {
                "µm", "μin",
            };
        }
    }
}
