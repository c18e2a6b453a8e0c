using DevExpress.Xpf.Editors;
using System;
using System.Collections;
using System.Linq;

namespace LanvaNo.Input
{
    /// <summary>
    /// Reads what a list editor offers for the text typed into it.
    /// </summary>
    public static class DataProviderBase
    {
        /// <summary>
        /// The items of the editor (its ItemsSource, else its Items) whose display text contains
        /// the editor's text, ignoring case; every item while the text is empty. The display text
        /// is the DisplayMember property of the item, else the item's own text.
        /// </summary>
        public static IEnumerable GetItemsSource(ComboBoxEdit edit)
        {
            var items = edit.ItemsSource as IEnumerable ?? edit.Items;
            var text = edit.Text;
            if (string.IsNullOrEmpty(text))
                return items;

            return items.Cast<object>()
                .Where(item => GetDisplayText(edit, item).Contains(text, StringComparison.CurrentCultureIgnoreCase))
                .ToList();
        }

        private static string GetDisplayText(ComboBoxEdit edit, object item)
        {
            if (item != null && !string.IsNullOrEmpty(edit.DisplayMember))
                return item.GetType().GetProperty(edit.DisplayMember)?.GetValue(item)?.ToString() ?? string.Empty;
            return item?.ToString() ?? string.Empty;
        }
    }
}
