/*
 * Combo box editor that lists whatever TimeZoneInfoUnit.List() returns at construction, with null
 * input turned off.
 */
using DevExpress.Xpf.Editors;
using LanvaNo.Types;

namespace LanvaNo.Controls
{
    public class TimeZoneInfoComboBox : ComboBoxEdit
    {
        public TimeZoneInfoComboBox()
        {
            this.AllowNullInput = false;
            this.ItemsSource = TimeZoneInfoUnit.List();
        }
    }
}
