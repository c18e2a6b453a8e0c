// Stand-in for DevExpress WPF: a tab control on the WPF TabControl that reports the newly
// selected tab in its own SelectionChanged event.
using System;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class TabControlSelectionChangedEventArgs : EventArgs
    {
        public TabControlSelectionChangedEventArgs(object oldSelectedItem, object newSelectedItem)
        {
            OldSelectedItem = oldSelectedItem;
            NewSelectedItem = newSelectedItem;
        }

        public object OldSelectedItem { get; }
        public object NewSelectedItem { get; }
    }

    public delegate void TabControlSelectionChangedEventHandler(object sender, TabControlSelectionChangedEventArgs e);

    public class DXTabControl : TabControl
    {
        public new event TabControlSelectionChangedEventHandler SelectionChanged;

        /// <summary>Selects the given tab (an item of Items).</summary>
        public void ChangeSelectedItem(object item) => SelectedItem = item;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            object oldItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            SelectionChanged?.Invoke(this, new TabControlSelectionChangedEventArgs(oldItem, SelectedItem));
        }
    }

    public class DXTabItem : TabItem { }
}
