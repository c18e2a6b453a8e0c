// Stand-in for DevExpress WPF: what the grid and the tree list share, on a WPF DataGrid. The
// rows are the visible data items; a row handle is a row's index among them. The View (a
// TableView, CardView or TreeListView) is put into the DataGrid's visual tree around its rows.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Grid
{
    [ContentProperty(nameof(Columns))]
    public abstract class DataControlBase : DataGrid
    {
        internal const int InvalidRowHandle = int.MinValue + 1;

        /// <summary>The selected rows; setting it selects the given items instead.</summary>
        public new IList SelectedItems
        {
            get => base.SelectedItems;
            set
            {
                base.SelectedItems.Clear();
                foreach (object item in value ?? Array.Empty<object>())
                    base.SelectedItems.Add(item);
            }
        }

        public static new readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(object), typeof(DataControlBase),
            new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            nameof(View), typeof(DataViewBase), typeof(DataControlBase),
            new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnViewChanged((DataViewBase)e.OldValue, (DataViewBase)e.NewValue)));

        /// <summary>
        /// Any mode other than None becomes extended whole-row selection, so unlike DevExpress
        /// there is never cell selection.
        /// </summary>
        public static new readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            nameof(SelectionMode), typeof(MultiSelectMode), typeof(DataControlBase),
            new PropertyMetadata(MultiSelectMode.None, (d, e) =>
                ((DataGrid)d).SelectionMode = (MultiSelectMode)e.NewValue == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended));

        /// <summary>
        /// Only AddNew turns on column generation here. DevExpress also generates columns for its
        /// KeepOld and RemoveOld modes, but in this stub those leave AutoGenerateColumns off.
        /// </summary>
        public static new readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(
            nameof(AutoGenerateColumns), typeof(AutoGenerateColumnsMode), typeof(DataControlBase),
            new PropertyMetadata(AutoGenerateColumnsMode.None, (d, e) =>
                ((DataGrid)d).AutoGenerateColumns = (AutoGenerateColumnsMode)e.NewValue == AutoGenerateColumnsMode.AddNew));

        private Border templateRoot;
        private bool filteringSelection;

        protected DataControlBase()
        {
            base.AutoGenerateColumns = false;
            base.SelectionMode = DataGridSelectionMode.Single;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            SelectionUnit = DataGridSelectionUnit.FullRow;
            HeadersVisibility = DataGridHeadersVisibility.Column;
            MouseDoubleClick += OnMouseDoubleClick;
            LoadingRow += (s, e) => View?.ApplyRowAppearance(e.Row);
            BeginningEdit += (s, e) => e.Cancel |= View != null && !View.CanShowEditor(e.Column as ColumnBase, e.Row.Item);
            // As in the grid it stands for, an edit is written to the row before HiddenEditor.
            CellEditEnding += (s, e) =>
            {
                if (e.EditAction == DataGridEditAction.Commit)
                    (e.EditingElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                View?.OnEditorHidden(e.Column as ColumnBase, e.Row.Item, e.EditingElement);
            };
        }

        public new object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataViewBase View
        {
            get => (DataViewBase)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public new MultiSelectMode SelectionMode
        {
            get => (MultiSelectMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public new AutoGenerateColumnsMode AutoGenerateColumns
        {
            get => (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty);
            set => SetValue(AutoGenerateColumnsProperty, value);
        }

        public event CurrentItemChangedEventHandler CurrentItemChanged;

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        public event ItemsSourceChangedEventHandler ItemsSourceChanged;

        public int VisibleRowCount => Items.Count;

        /// <summary>The handle of the focused (current) row.</summary>
        public int FocusedRowHandle
        {
            get => FindRow(CurrentItem);
            set
            {
                object row = GetRow(value);
                if (row == null)
                    return;
                if (Columns.Count > 0)
                    CurrentCell = new DataGridCellInfo(row, CurrentColumn ?? Columns.FirstOrDefault(c => c.Visibility == Visibility.Visible) ?? Columns[0]);
                else
                    CurrentItem = row;
                if (SelectionMode != MultiSelectMode.MultipleRow)
                    SelectedItem = row;
            }
        }

        /// <summary>
        /// Here a row handle is just the row's position among the shown, sorted and filtered items,
        /// so handle and visible index are always equal. In DevExpress, a data row's handle is its
        /// index in the data source, so the two differ once rows are sorted or filtered.
        /// </summary>
        public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < Items.Count ? Items[rowHandle] : null;

        /// <summary>The handle of the row showing <paramref name="row"/>, or an invalid handle.</summary>
        public int FindRow(object row)
        {
            int index = row == null ? -1 : Items.IndexOf(row);
            return index < 0 ? InvalidRowHandle : index;
        }

        public int GetRowHandleByVisibleIndex(int visibleIndex) => visibleIndex >= 0 && visibleIndex < Items.Count ? visibleIndex : InvalidRowHandle;

        public int GetRowVisibleIndexByHandle(int rowHandle) => rowHandle >= 0 && rowHandle < Items.Count ? rowHandle : -1;

        /// <summary>The stand-in does not group rows, so no handle is a group row's.</summary>
        public bool IsGroupRowHandle(int rowHandle) => false;

        public int[] GetSelectedRowHandles() =>
            SelectedItems.Cast<object>().Select(FindRow).Where(h => h != InvalidRowHandle).ToArray();

        /// <summary>Reads the data source again.</summary>
        public virtual void RefreshData() => Items.Refresh();

        /// <summary>Gives the grid the rows to show for a new ItemsSource.</summary>
        private protected virtual void SetRows(object source) => ShowRows(source as IEnumerable);

        /// <summary>The rows the DataGrid shows (its own ItemsSource, not the control's).</summary>
        private protected void ShowRows(IEnumerable rows) => ((ItemsControl)this).ItemsSource = rows;

        private protected virtual void OnViewAttached() { }

        internal virtual RowData CreateRowData(object row) => new RowData(this, row);

        internal virtual UIElement DecorateCell(ColumnBase column, object row, UIElement content) => content;

        internal virtual string GetDisplayText(ColumnBase column, object row, object value) => Convert.ToString(value);

        /// <summary>The row and column under an element of the grid.</summary>
        internal TableViewHitInfo HitTest(DependencyObject element)
        {
            DataGridRow row = null;
            DataGridCell cell = null;
            for (var current = element; current != null && current != this; current = ParentOf(current))
            {
                cell = cell ?? current as DataGridCell;
                if (current is DataGridRow found)
                {
                    row = found;
                    break;
                }
            }
            int handle = row == null ? InvalidRowHandle : FindRow(row.Item);
            return new TableViewHitInfo(handle, handle == InvalidRowHandle ? null : cell?.Column as ColumnBase);
        }

        internal void ApplyRowFilter(Predicate<object> filter)
        {
            if (Items.CanFilter)
                Items.Filter = filter;
        }

        private static DependencyObject ParentOf(DependencyObject element) =>
            element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            SetRows(newValue);
            View?.ApplySearch();
            ItemsSourceChanged?.Invoke(this, new ItemsSourceChangedEventArgs(oldValue, newValue));
        }

        private void OnViewChanged(DataViewBase oldView, DataViewBase newView)
        {
            if (oldView != null)
            {
                if (templateRoot != null && templateRoot.Child == oldView)
                {
                    var inner = oldView.Child;
                    oldView.Child = null;
                    templateRoot.Child = inner;
                }
                oldView.DataControl = null;
            }
            if (newView != null)
            {
                newView.DataControl = this;
                newView.ApplyOptions();
            }
            OnViewAttached();
            PlaceView();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            templateRoot = VisualTreeHelper.GetChildrenCount(this) > 0 ? VisualTreeHelper.GetChild(this, 0) as Border : null;
            PlaceView();
        }

        /// <summary>Moves the template's content into the view so the view sits between the grid and its rows.</summary>
        private void PlaceView()
        {
            if (templateRoot == null || View == null || templateRoot.Child == View)
                return;
            var inner = templateRoot.Child;
            templateRoot.Child = null;
            View.Child = inner;
            templateRoot.Child = View;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == CurrentItemProperty)
            {
                CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(e.OldValue, e.NewValue));
                View?.OnFocusedRowChanged(e.NewValue);
            }
            else if (e.Property == SelectedItemProperty)
                SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(e.OldValue, e.NewValue));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!filteringSelection && View != null)
            {
                var refused = e.AddedItems.Cast<object>().Where(item => !View.AllowsSelection(FindRow(item))).ToList();
                if (refused.Count > 0)
                {
                    filteringSelection = true;
                    try
                    {
                        foreach (var item in refused)
                            SelectedItems.Remove(item);
                    }
                    finally
                    {
                        filteringSelection = false;
                    }
                }
            }
            base.OnSelectionChanged(e);
            foreach (var item in e.AddedItems.Cast<object>().Concat(e.RemovedItems.Cast<object>()))
                if (ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                    View?.ApplyRowAppearance(row);
            OnRowsSelectionChanged(e);
        }

        private protected virtual void OnRowsSelectionChanged(SelectionChangedEventArgs e) { }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            var hit = HitTest(e.OriginalSource as DependencyObject);
            if (View != null && hit.InRow && View.ShowRowMenu(hit))
            {
                e.Handled = true;
                return;
            }
            base.OnContextMenuOpening(e);
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(e);
            e.Column = new GridColumn { FieldName = e.PropertyName, Header = e.Column.Header };
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var hit = HitTest(e.OriginalSource as DependencyObject);
            if (hit.InRow)
                View?.RaiseRowDoubleClick(hit);
        }
    }
}
