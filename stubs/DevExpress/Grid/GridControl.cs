// Stand-in for DevExpress WPF: the data grid, on a WPF DataGrid. It shows ItemsSource in its
// columns, reports focused and selected rows by handle (a row's index among the visible rows)
// and raises the grid events (CurrentItemChanged, SelectionChanged by row handle, ...).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Imitates the DevExpress grid on a WPF DataGrid. Its dependency properties pass the border,
    /// scroll-bar and loading settings on to the WPF control. Row handles are turned into items
    /// through GetRow and FindRow. WPF selection changes and property changes are raised again as
    /// the grid's own events.
    /// </summary>
    public class GridControl : DataControlBase, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register(
            nameof(ShowBorder), typeof(bool), typeof(GridControl),
            new PropertyMetadata(true, (d, e) => ((Control)d).BorderThickness = new Thickness((bool)e.NewValue ? 1 : 0)));

        public static readonly DependencyProperty AllowScrollAnimationProperty = DependencyProperty.Register(
            nameof(AllowScrollAnimation), typeof(bool), typeof(GridControl), new PropertyMetadata(true));

        public static readonly DependencyProperty EnableSmartColumnsGenerationProperty = DependencyProperty.Register(
            nameof(EnableSmartColumnsGeneration), typeof(bool), typeof(GridControl));

        public static readonly DependencyProperty HorizontalScrollbarVisibilityProperty = DependencyProperty.Register(
            nameof(HorizontalScrollbarVisibility), typeof(ScrollBarVisibility), typeof(GridControl),
            new PropertyMetadata(ScrollBarVisibility.Auto, (d, e) => ((DataGrid)d).HorizontalScrollBarVisibility = (ScrollBarVisibility)e.NewValue));

        public static readonly DependencyProperty VerticalScrollbarVisibilityProperty = DependencyProperty.Register(
            nameof(VerticalScrollbarVisibility), typeof(ScrollBarVisibility), typeof(GridControl),
            new PropertyMetadata(ScrollBarVisibility.Auto, (d, e) => ((DataGrid)d).VerticalScrollBarVisibility = (ScrollBarVisibility)e.NewValue));

        public static readonly DependencyProperty ShowLoadingPanelProperty = DependencyProperty.Register(
            nameof(ShowLoadingPanel), typeof(bool), typeof(GridControl),
            new PropertyMetadata(false, (d, e) =>
            {
                var grid = (GridControl)d;
                // The DevExpress grid shows a loading indicator over its rows. This stub draws no
                // indicator; it only blocks input and changes the cursor.
                grid.IsHitTestVisible = !(bool)e.NewValue;
                grid.Cursor = (bool)e.NewValue ? Cursors.Wait : null;
            }));

        private readonly Stack<IDisposable> deferredRefreshes = new Stack<IDisposable>();
        private bool notifying;

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        /// <summary>Smooth scrolling; the stand-in always scrolls directly.</summary>
        public bool AllowScrollAnimation
        {
            get => (bool)GetValue(AllowScrollAnimationProperty);
            set => SetValue(AllowScrollAnimationProperty, value);
        }

        /// <summary>Column generation from data annotations; generated columns here just follow the item's properties.</summary>
        public bool EnableSmartColumnsGeneration
        {
            get => (bool)GetValue(EnableSmartColumnsGenerationProperty);
            set => SetValue(EnableSmartColumnsGenerationProperty, value);
        }

        public ScrollBarVisibility HorizontalScrollbarVisibility
        {
            get => (ScrollBarVisibility)GetValue(HorizontalScrollbarVisibilityProperty);
            set => SetValue(HorizontalScrollbarVisibilityProperty, value);
        }

        public ScrollBarVisibility VerticalScrollbarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollbarVisibilityProperty);
            set => SetValue(VerticalScrollbarVisibilityProperty, value);
        }

        /// <summary>While true the grid shows a wait cursor and takes no input.</summary>
        public bool ShowLoadingPanel
        {
            get => (bool)GetValue(ShowLoadingPanelProperty);
            set => SetValue(ShowLoadingPanelProperty, value);
        }

        /// <summary>Raised per row that joins (Add) or leaves (Remove) the selection.</summary>
        public new event GridSelectionChangedEventHandler SelectionChanged;

        /// <summary>Raised before a group row collapses; the stand-in shows no group rows.</summary>
        public event RowAllowEventHandler GroupRowCollapsing;

        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

        /// <summary>Raised for every property of the grid that changes (not again for changes its handlers make).</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public object GetFocusedRow() => CurrentItem;

        public object GetCellValue(int rowHandle, ColumnBase column) => FieldValue.Get(GetRow(rowHandle), column?.FieldName);

        public void SelectItem(int rowHandle)
        {
            object row = GetRow(rowHandle);
            if (row == null)
                return;
            if (SelectionMode == MultiSelectMode.MultipleRow)
            {
                if (!SelectedItems.Contains(row))
                    SelectedItems.Add(row);
            }
            else
                SelectedItem = row;
        }

        /// <summary>Redraws the rows from the current data.</summary>
        public void RefreshRows() => Items.Refresh();

        /// <summary>Holds back row updates until the matching EndDataUpdate.</summary>
        public void BeginDataUpdate() => deferredRefreshes.Push(Items.DeferRefresh());

        public void EndDataUpdate()
        {
            if (deferredRefreshes.Count > 0)
                deferredRefreshes.Pop().Dispose();
        }

        public void RefreshScrollBarInfo()
        {
            InvalidateMeasure();
            UpdateLayout();
        }

        internal override string GetDisplayText(ColumnBase column, object row, object value)
        {
            var args = new CustomColumnDisplayTextEventArgs(column, row, value, Convert.ToString(value));
            CustomColumnDisplayText?.Invoke(this, args);
            return args.DisplayText;
        }

        private protected override void OnRowsSelectionChanged(SelectionChangedEventArgs e)
        {
            var handler = SelectionChanged;
            if (handler == null)
                return;
            foreach (var item in e.RemovedItems)
                handler(this, new GridSelectionChangedEventArgs(CollectionChangeAction.Remove, FindRow(item)));
            foreach (var item in e.AddedItems)
                handler(this, new GridSelectionChangedEventArgs(CollectionChangeAction.Add, FindRow(item)));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (notifying || PropertyChanged == null)
                return;
            notifying = true;
            try
            {
                PropertyChanged(this, new PropertyChangedEventArgs(e.Property.Name));
            }
            finally
            {
                notifying = false;
            }
        }
    }
}
