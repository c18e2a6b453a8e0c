// Stand-in for DevExpress WPF: grid views. A view holds the display options of its grid and
// stands in the grid's visual tree around the rows, so its mouse, size and scroll events come
// from the rows. It moves the focus by row handle, raises RowDoubleClick, filters the rows by
// SearchString and opens RowCellMenuCustomizations, with what ShowGridMenu adds, as the row context menu.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Grid
{
    public abstract class DataViewBase : Decorator
    {
        public static readonly DependencyProperty ShowColumnHeadersProperty = Option(nameof(ShowColumnHeaders), true);
        /// <summary>
        /// ShowIndicator defaults to false here, while DevExpress's TableView shows the row
        /// indicator column unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty ShowIndicatorProperty = Option(nameof(ShowIndicator), false);
        public static readonly DependencyProperty ShowHorizontalLinesProperty = Option(nameof(ShowHorizontalLines), true);
        public static readonly DependencyProperty ShowVerticalLinesProperty = Option(nameof(ShowVerticalLines), true);
        public static readonly DependencyProperty AllowEditingProperty = Option(nameof(AllowEditing), true);
        public static readonly DependencyProperty AutoWidthProperty = Option(nameof(AutoWidth), false);
        public static readonly DependencyProperty AllowPerPixelScrollingProperty = Option(nameof(AllowPerPixelScrolling), false);
        public static readonly DependencyProperty EnableImmediatePostingProperty = Option(nameof(EnableImmediatePosting), false);
        public static readonly DependencyProperty AllowDragDropProperty = Option(nameof(AllowDragDrop), false);

        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(
            nameof(SearchString), typeof(string), typeof(DataViewBase),
            new PropertyMetadata(null, (d, e) => ((DataViewBase)d).ApplySearch()));

        public static readonly DependencyProperty FocusedRowProperty = DependencyProperty.Register(
            nameof(FocusedRow), typeof(object), typeof(DataViewBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DataViewBase)d).OnFocusedRowPropertyChanged(e.NewValue)));

        private DataControlBase dataControl;
        private PopupMenu rowMenu;
        private readonly List<BarItem> insertedItems = new List<BarItem>();
        private bool updatingFocusedRow;

        /// <summary>Registers a display option; changing it applies the options to the grid again.</summary>
        private protected static DependencyProperty Option<T>(string name, T defaultValue, Type owner = null) =>
            DependencyProperty.Register(name, typeof(T), owner ?? typeof(DataViewBase),
                new PropertyMetadata(defaultValue, (d, e) => ((DataViewBase)d).ApplyOptions()));

        public DataControlBase DataControl
        {
            get => dataControl;
            internal set => dataControl = value;
        }

        public GridControl Grid => dataControl as GridControl;

        public bool ShowColumnHeaders { get => (bool)GetValue(ShowColumnHeadersProperty); set => SetValue(ShowColumnHeadersProperty, value); }
        public bool ShowIndicator { get => (bool)GetValue(ShowIndicatorProperty); set => SetValue(ShowIndicatorProperty, value); }
        public bool ShowHorizontalLines { get => (bool)GetValue(ShowHorizontalLinesProperty); set => SetValue(ShowHorizontalLinesProperty, value); }
        public bool ShowVerticalLines { get => (bool)GetValue(ShowVerticalLinesProperty); set => SetValue(ShowVerticalLinesProperty, value); }
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }

        /// <summary>Columns share the grid's width.</summary>
        public bool AutoWidth { get => (bool)GetValue(AutoWidthProperty); set => SetValue(AutoWidthProperty, value); }

        public bool AllowPerPixelScrolling { get => (bool)GetValue(AllowPerPixelScrollingProperty); set => SetValue(AllowPerPixelScrollingProperty, value); }

        /// <summary>Edited values go to the row at once; the stand-in's editors write when they lose focus.</summary>
        public bool EnableImmediatePosting { get => (bool)GetValue(EnableImmediatePostingProperty); set => SetValue(EnableImmediatePostingProperty, value); }

        /// <summary>Rows may be dragged (with a drag-drop manager behavior on the grid).</summary>
        public bool AllowDragDrop { get => (bool)GetValue(AllowDragDropProperty); set => SetValue(AllowDragDropProperty, value); }

        /// <summary>Shows only rows where some column's text contains this text (case-insensitive).</summary>
        public string SearchString { get => (string)GetValue(SearchStringProperty); set => SetValue(SearchStringProperty, value); }

        public FilterCondition SearchPanelFindFilter { get; set; } = FilterCondition.Contains;

        /// <summary>The data item of the focused row.</summary>
        public object FocusedRow { get => GetValue(FocusedRowProperty); set => SetValue(FocusedRowProperty, value); }

        public int FocusedRowHandle
        {
            get => dataControl?.FocusedRowHandle ?? DataControlBase.InvalidRowHandle;
            set
            {
                if (dataControl == null)
                    return;
                dataControl.FocusedRowHandle = value;
                ScrollIntoView(value);
            }
        }

        public ObservableCollection<BarItem> RowCellMenuCustomizations { get; } = new ObservableCollection<BarItem>();

        public event FocusedRowHandleChangedEventHandler FocusedRowHandleChanged;

        public event RowDoubleClickEventHandler RowDoubleClick;

        public void SetFocusedRowHandle(int rowHandle) => FocusedRowHandle = rowHandle;

        public void MoveNextRow() => MoveFocusedRow(FocusedRowHandle == DataControlBase.InvalidRowHandle ? 0 : FocusedRowHandle + 1);

        public void MovePrevRow() => MoveFocusedRow(FocusedRowHandle == DataControlBase.InvalidRowHandle ? 0 : FocusedRowHandle - 1);

        public void MoveLastRow() => MoveFocusedRow((dataControl?.VisibleRowCount ?? 0) - 1);

        /// <summary>Focuses the row at a visible index, kept within the rows.</summary>
        public void MoveFocusedRow(int visibleIndex)
        {
            int count = dataControl?.VisibleRowCount ?? 0;
            if (count > 0)
                FocusedRowHandle = Math.Max(0, Math.Min(count - 1, visibleIndex));
        }

        public void ScrollIntoView(int rowHandle)
        {
            object row = dataControl?.GetRow(rowHandle);
            if (row != null)
                dataControl.ScrollIntoView(row);
        }

        /// <summary>Ends the edit of the current cell and writes it to the row.</summary>
        public void CommitEditing() => dataControl?.CommitEdit(DataGridEditingUnit.Row, true);

        public TableViewHitInfo CalcHitInfo(DependencyObject element) =>
            dataControl?.HitTest(element) ?? new TableViewHitInfo(DataControlBase.InvalidRowHandle, null);

        internal virtual void ApplyOptions()
        {
            var grid = dataControl;
            if (grid == null)
                return;
            grid.HeadersVisibility = (ShowColumnHeaders ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.None)
                | (ShowIndicator ? DataGridHeadersVisibility.Row : DataGridHeadersVisibility.None);
            grid.GridLinesVisibility = ShowHorizontalLines
                ? (ShowVerticalLines ? DataGridGridLinesVisibility.All : DataGridGridLinesVisibility.Horizontal)
                : (ShowVerticalLines ? DataGridGridLinesVisibility.Vertical : DataGridGridLinesVisibility.None);
            grid.IsReadOnly = !IsEditable;
            grid.ColumnWidth = AutoWidth ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto;
            ScrollViewer.SetCanContentScroll(grid, !AllowPerPixelScrolling);
        }

        private protected virtual bool IsEditable => AllowEditing;

        internal void ApplySearch()
        {
            string search = SearchString;
            var grid = dataControl;
            if (grid == null)
                return;
            if (string.IsNullOrEmpty(search))
            {
                grid.ApplyRowFilter(null);
                return;
            }
            var columns = grid.Columns.OfType<ColumnBase>().ToList();
            // The whole search text is looked for as one piece in each column's value here, while
            // DevExpress's search panel splits the text into words and matches them separately.
            grid.ApplyRowFilter(row => columns.Any(c => Matches(Convert.ToString(FieldValue.Get(row, c.FieldName)), search)));
        }

        private bool Matches(string text, string search)
        {
            if (text == null)
                return false;
            // Only StartsWith gets its own test in this stub, and every other condition, Equals
            // included, falls back to a substring test, whereas DevExpress compares by each
            // condition.
            switch (SearchPanelFindFilter)
            {
                case FilterCondition.StartsWith:
                    return text.StartsWith(search, StringComparison.CurrentCultureIgnoreCase);
                default:
                    return text.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }

        internal void OnFocusedRowChanged(object row)
        {
            updatingFocusedRow = true;
            try
            {
                FocusedRow = row;
            }
            finally
            {
                updatingFocusedRow = false;
            }
            int handle = dataControl?.FindRow(row) ?? DataControlBase.InvalidRowHandle;
            FocusedRowHandleChanged?.Invoke(this, new FocusedRowHandleChangedEventArgs(dataControl?.CreateRowData(row), handle));
        }

        private void OnFocusedRowPropertyChanged(object row)
        {
            if (!updatingFocusedRow && dataControl != null && row != null)
                FocusedRowHandle = dataControl.FindRow(row);
        }

        internal void RaiseRowDoubleClick(TableViewHitInfo hit) => RowDoubleClick?.Invoke(this, new RowDoubleClickEventArgs(this, hit));

        internal virtual bool AllowsSelection(int rowHandle) => true;

        internal virtual void ApplyRowAppearance(DataGridRow row) { }

        internal virtual bool CanShowEditor(ColumnBase column, object row) => IsEditable && column?.AllowEditing != false;

        internal virtual void OnEditorHidden(ColumnBase column, object row, FrameworkElement editor) { }

        private protected virtual void OnShowGridMenu(GridMenuEventArgs e) { }

        /// <summary>Opens RowCellMenuCustomizations and what ShowGridMenu adds for the row under the mouse; false when the menu is empty.</summary>
        internal bool ShowRowMenu(TableViewHitInfo hit)
        {
            if (rowMenu == null)
            {
                rowMenu = new PopupMenu();
                foreach (var item in RowCellMenuCustomizations)
                    rowMenu.Items.Add(item);
            }
            foreach (var item in insertedItems)
                rowMenu.Items.Remove(item);
            insertedItems.Clear();
            var info = new GridCellMenuInfo(this, dataControl.CreateRowData(dataControl.GetRow(hit.RowHandle)), hit.ColumnCore);
            var args = new GridMenuEventArgs(GridMenuType.RowCell, info);
            OnShowGridMenu(args);
            foreach (var action in args.Customizations)
                if (action.Apply(rowMenu.Items))
                    insertedItems.Add(action.NewItem);
            if (rowMenu.Items.Count == 0)
                return false;
            rowMenu.DataContext = info;
            rowMenu.PlacementTarget = dataControl;
            rowMenu.Placement = PlacementMode.MousePoint;
            rowMenu.IsOpen = true;
            return true;
        }
    }

    public abstract class GridViewBase : DataViewBase
    {
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register(
            nameof(ShowGroupPanel), typeof(bool), typeof(GridViewBase), new PropertyMetadata(true));

        /// <summary>The panel for grouping by drag; the stand-in does not group.</summary>
        public bool ShowGroupPanel
        {
            get => (bool)GetValue(ShowGroupPanelProperty);
            set => SetValue(ShowGroupPanelProperty, value);
        }

        /// <summary>Removes the row from the grid's source list.</summary>
        public void DeleteRow(int rowHandle)
        {
            object row = DataControl?.GetRow(rowHandle);
            if (row != null && DataControl.ItemsSource is System.Collections.IList list && !list.IsReadOnly && !list.IsFixedSize)
                list.Remove(row);
        }
    }
}
