/*
 * Combo box editor whose items pair a display label with a UnitType value, fixed when the control
 * is built.
 */
using DevExpress.Xpf.Editors;
using LanvaNo.Types;
using System.Collections.Generic;

namespace LanvaNo.Controls
{
    public class QuantityUnitTypeComboBoxEdit : ComboBoxEdit
    {
        public QuantityUnitTypeComboBoxEdit()
        {
            // Items are key/value pairs rather than strings, so the Key text and its UnitType
            // travel together; a label such as "kPa | psi" holds two unit texts in one entry, and
            // "(None)" maps to UnitType.None.
            this.ItemsSource = new List<KeyValuePair<string, UnitType>>
            {
                new KeyValuePair<string, UnitType>("(None)", UnitType.None),
                new KeyValuePair<string, UnitType>("m³", UnitType.Metric),
                new KeyValuePair<string, UnitType>("ft³", UnitType.Imperial),
                new KeyValuePair<string, UnitType>("m³/m³", UnitType.MeterRation),
                new KeyValuePair<string, UnitType>("ft³/ft³", UnitType.FeetRatio),
                new KeyValuePair<string, UnitType>("deg API", UnitType.API),
                new KeyValuePair<string, UnitType>("°C | K", UnitType.Temperature),
                new KeyValuePair<string, UnitType>("% | %", UnitType.Percent),
                new KeyValuePair<string, UnitType>("kPa | psi", UnitType.Pressure),
            };
        }
    }
}
