// Stand-in for DevExpress WPF: the table view (rows and columns) and the card view (one card
// per row, from CardTemplate) of a GridControl.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Both views pass their options on to the underlying WPF DataGrid through ApplyOptions, so a
    /// changed option shows only after ApplyOptions runs again; CardView reruns it whenever
    /// CardTemplate changes. TableView answers hit tests, visible rows and selected rows by reading
    /// the DataGrid's row containers and selection. It fills in row appearance by raising
    /// CustomCellAppearance.
    /// </summary>
    public enum ColumnMenuButtonShowMode { None, InEveryColumn }

    public enum ScrollBarTrackDragBehavior { Deferred, Immediate }

    public class TableView : GridViewBase
    {
        public static readonly DependencyProperty ReadOnlyProperty = Option(nameof(ReadOnly), false, typeof(TableView));
        public static readonly DependencyProperty NavigationStyleProperty = Option(nameof(NavigationStyle), GridViewNavigationStyle.Cell, typeof(TableView));
        public static readonly DependencyProperty HorizontalScrollbarVisibilityProperty = Option(nameof(HorizontalScrollbarVisibility), ScrollBarVisibility.Auto, typeof(TableView));
        public static readonly DependencyProperty ShowTotalSummaryProperty = Option(nameof(ShowTotalSummary), false, typeof(TableView));
        public static readonly DependencyProperty AutoUpdateTotalSummaryProperty = Option(nameof(AutoUpdateTotalSummary), true, typeof(TableView));
        public static readonly DependencyProperty ShowSearchControllerButtonProperty = Option(nameof(ShowSearchControllerButton), true, typeof(TableView));
        public static readonly DependencyProperty ColumnMenuButtonShowModeProperty = Option(nameof(ColumnMenuButtonShowMode), ColumnMenuButtonShowMode.None, typeof(TableView));
        public static readonly DependencyProperty ScrollBarTrackDragBehaviorProperty = Option(nameof(ScrollBarTrackDragBehavior), ScrollBarTrackDragBehavior.Deferred, typeof(TableView));
        public static readonly DependencyProperty AutoMoveFocusedRowOnScrollingProperty = Option(nameof(AutoMoveFocusedRowOnScrolling), false, typeof(TableView));
        public static readonly DependencyProperty UseLightDragAndDropProperty = Option(nameof(UseLightDragAndDrop), false, typeof(TableView));
        public static readonly DependencyProperty ShowCheckBoxSelectorColumnProperty = Option(nameof(ShowCheckBoxSelectorColumn), false, typeof(TableView));

        /// <summary>Shows the rows without editing.</summary>
        public bool ReadOnly { get => (bool)GetValue(ReadOnlyProperty); set => SetValue(ReadOnlyProperty, value); }

        /// <summary>None keeps the keyboard focus out of the grid; rows are selected whole either way.</summary>
        public GridViewNavigationStyle NavigationStyle { get => (GridViewNavigationStyle)GetValue(NavigationStyleProperty); set => SetValue(NavigationStyleProperty, value); }

        public ScrollBarVisibility HorizontalScrollbarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollbarVisibilityProperty); set => SetValue(HorizontalScrollbarVisibilityProperty, value); }

        // The options below are kept for the program's XAML; the stand-in draws no summary row,
        // search button, column menu buttons or selector column and scrolls and drags one way.
        public bool ShowTotalSummary { get => (bool)GetValue(ShowTotalSummaryProperty); set => SetValue(ShowTotalSummaryProperty, value); }
        public bool AutoUpdateTotalSummary { get => (bool)GetValue(AutoUpdateTotalSummaryProperty); set => SetValue(AutoUpdateTotalSummaryProperty, value); }
        public bool ShowSearchControllerButton { get => (bool)GetValue(ShowSearchControllerButtonProperty); set => SetValue(ShowSearchControllerButtonProperty, value); }
        public ColumnMenuButtonShowMode ColumnMenuButtonShowMode { get => (ColumnMenuButtonShowMode)GetValue(ColumnMenuButtonShowModeProperty); set => SetValue(ColumnMenuButtonShowModeProperty, value); }
        public ScrollBarTrackDragBehavior ScrollBarTrackDragBehavior { get => (ScrollBarTrackDragBehavior)GetValue(ScrollBarTrackDragBehaviorProperty); set => SetValue(ScrollBarTrackDragBehaviorProperty, value); }
        public bool AutoMoveFocusedRowOnScrolling { get => (bool)GetValue(AutoMoveFocusedRowOnScrollingProperty); set => SetValue(AutoMoveFocusedRowOnScrollingProperty, value); }
        public bool UseLightDragAndDrop { get => (bool)GetValue(UseLightDragAndDropProperty); set => SetValue(UseLightDragAndDropProperty, value); }
        public bool ShowCheckBoxSelectorColumn { get => (bool)GetValue(ShowCheckBoxSelectorColumnProperty); set => SetValue(ShowCheckBoxSelectorColumnProperty, value); }

        /// <summary>Whether arrow keys may move between columns; kept for callers that switch it around focus moves.</summary>
        public bool NavigationByColumn { get; set; } = true;

        /// <summary>Whether merged row updates are allowed while data changes; the stand-in updates rows one by one.</summary>
        public bool AllowMergingUpdate { get; set; } = true;

        /// <summary>The data items of the selected rows.</summary>
        public IList SelectedRows => DataControl?.SelectedItems ?? new ArrayList();

        public event CanSelectRowEventHandler CanSelectRow;

        public event CustomCellAppearanceEventHandler CustomCellAppearance;

        public event GridMenuEventHandler ShowGridMenu;

        public void BestFitColumns()
        {
            foreach (var column in DataControl?.Columns ?? Enumerable.Empty<DataGridColumn>())
                column.Width = DataGridLength.SizeToCells;
        }

        public void ScrollVertically(double delta)
        {
            var viewer = LayoutTreeHelper.GetVisualChildren(this).OfType<ScrollViewer>().FirstOrDefault();
            viewer?.ScrollToVerticalOffset(viewer.VerticalOffset + delta);
        }

        /// <summary>Focuses again the row of FocusedRow after its data was replaced.</summary>
        public void SyncFocusAfterUpdateBinding()
        {
            int handle = DataControl?.FindRow(FocusedRow ?? DataControl.CurrentItem) ?? DataControlBase.InvalidRowHandle;
            if (handle != DataControlBase.InvalidRowHandle)
                FocusedRowHandle = handle;
        }

        /// <summary>The rows on screen, top to bottom.</summary>
        public IEnumerable<GridRowInfo> GetVisibleRows()
        {
            var grid = DataControl;
            if (grid == null)
                yield break;
            for (int i = 0; i < grid.Items.Count; i++)
                if (grid.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row && row.IsVisible)
                    yield return new GridRowInfo(i, row.Item);
        }

        public IEnumerable<GridRowInfo> GetSelectedRows() =>
            (DataControl?.GetSelectedRowHandles() ?? Array.Empty<int>()).OrderBy(h => h).Select(h => new GridRowInfo(h, DataControl.GetRow(h)));

        public int GetRowHandleByMouseEventArgs(MouseEventArgs e) => HitAt(e).RowHandle;

        public ColumnBase GetColumnByMouseEventArgs(MouseEventArgs e) => HitAt(e).ColumnCore;

        private TableViewHitInfo HitAt(MouseEventArgs e)
        {
            var grid = DataControl;
            return CalcHitInfo(grid?.InputHitTest(e.GetPosition(grid)) as DependencyObject);
        }

        private protected override bool IsEditable => base.IsEditable && !ReadOnly;

        internal override void ApplyOptions()
        {
            base.ApplyOptions();
            if (DataControl == null)
                return;
            DataControl.HorizontalScrollBarVisibility = HorizontalScrollbarVisibility;
            DataControl.Focusable = NavigationStyle != GridViewNavigationStyle.None;
        }

        internal override bool AllowsSelection(int rowHandle)
        {
            var args = new CanSelectRowEventArgs(rowHandle);
            CanSelectRow?.Invoke(this, args);
            return args.Allow;
        }

        internal override void ApplyRowAppearance(DataGridRow row)
        {
            // The event is raised once per row, first for the background and then for the
            // foreground, and the brush a handler returns colours the whole row, unlike
            // DevExpress, which raises CustomCellAppearance for each cell.
            var handler = CustomCellAppearance;
            if (handler == null || DataControl == null)
                return;
            int handle = DataControl.FindRow(row.Item);
            // A row that is both selected and current gets Selected, so this stub never passes
            // FocusedAndSelected, unlike DevExpress.
            var state = row.IsSelected ? SelectionState.Selected : ReferenceEquals(row.Item, DataControl.CurrentItem) ? SelectionState.Focused : SelectionState.None;
            foreach (var (property, target) in new[] { (TextElement.BackgroundProperty, Control.BackgroundProperty), (TextElement.ForegroundProperty, Control.ForegroundProperty) })
            {
                var args = new CustomCellAppearanceEventArgs(handle, property, state);
                handler(this, args);
                if (args.Handled && args.Result is Brush brush)
                    row.SetValue(target, brush);
                else
                    row.ClearValue(target);
            }
        }

        private protected override void OnShowGridMenu(GridMenuEventArgs e) => ShowGridMenu?.Invoke(this, e);
    }

    public class CardView : GridViewBase
    {
        public static readonly DependencyProperty CardTemplateProperty = DependencyProperty.Register(
            nameof(CardTemplate), typeof(DataTemplate), typeof(CardView),
            new PropertyMetadata(null, (d, e) => ((CardView)d).ApplyOptions()));

        /// <summary>The look of a card; its DataContext is the row's CardData.</summary>
        public DataTemplate CardTemplate
        {
            get => (DataTemplate)GetValue(CardTemplateProperty);
            set => SetValue(CardTemplateProperty, value);
        }

        internal override void ApplyOptions()
        {
            base.ApplyOptions();
            var grid = DataControl;
            if (grid == null)
                return;
            grid.HeadersVisibility = DataGridHeadersVisibility.None;
            grid.GridLinesVisibility = DataGridGridLinesVisibility.None;
            // Cards here are the rows of a single star-width column, one under another, unlike
            // DevExpress's CardView, which lays several cards side by side.
            if (CardTemplate != null && grid.Columns.Count == 0)
                grid.Columns.Add(new GridColumn { Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        }
    }
}
