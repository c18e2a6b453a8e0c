/*
 * Drives a separate WPF ScrollBar that stands for the whole item list while the DevExpress grid
 * holds only the rows fetched so far. Grid resizes set the scrollbar's range from the model's
 * total count and the row height. Scrollbar moves ask the model for more rows once the thumb
 * passes the fetched count, and releasing the mouse also scrolls the grid by the same distance.
 * Grid extent changes write the grid's offset back into the scrollbar.
 */
using System;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LanvaNo.Utility;

namespace LanvaNo.Controls
{
    public class ScrollBarGridControlHandler
    {
        private readonly ScrollBar scrollBar;
        private readonly GridControl gridControl;
        private readonly TableView tableView;
        private readonly double itemHeight;
        private readonly WaitIndicator waitIndicator;
        private readonly IDataItemModel itemModel;

        /// <summary>
        /// Thumb position captured on mouse down, so mouse up can turn the drag into a row delta
        /// for the grid.
        /// </summary>
        private double scrollBarValueOnMouseDown;
        
        public ScrollBarGridControlHandler(ScrollBar scrollBar, GridControl gridControl, double itemHeight,
            WaitIndicator waitIndicator, IDataItemModel itemModel)
        {
            this.scrollBar = scrollBar;
            this.gridControl = gridControl;
            this.gridControl.SizeChanged += GridControl_SizeChanged;

            this.itemHeight = itemHeight;

            scrollBar.PreviewMouseDown += ScrollBar_PreviewMouseDown;
            gridControl.ItemsSourceChanged += GridControl_ItemsSourceChanged;

            this.waitIndicator = waitIndicator;
            scrollBar.ValueChanged += ScrollBar_ValueChanged;

            this.itemModel = itemModel;

            // The cast throws unless the grid's View is a TableView.
            tableView = (TableView)this.gridControl.View;

            scrollBar.PreviewMouseUp += ScrollBar_PreviewMouseUp;

            tableView.AddHandler(
                ScrollViewer.ScrollChangedEvent,
                new ScrollChangedEventHandler(TableView_ScrollChanged));
        }

        #region Event Handlers

        private void GridControl_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            // A new source moves to the last row while the scrollbar resets to 0; a reset from
            // elsewhere raises ValueChanged and can start a fetch (the first page is the list's own
            // load, MailItemListControl.FolderVMChanged).
            this.tableView.MoveLastRow();

            scrollBar.Value = 0;
        }

        #endregion Event Handlers

        private void GridControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                this.UpdateScrollBar();
            }
        }

        /// <summary>
        /// Ranges are in rows, not pixels: a 520-pixel grid with 20-pixel rows shows 26 rows, so
        /// with 1000 items in total the Maximum becomes 974.
        /// </summary>
        public void UpdateScrollBar()
        {
            // The grid's rendered height: its Height is unset (NaN), which a RangeBase refuses.
            double visibleItems = gridControl.ActualHeight / itemHeight;

            // Track exists only once the scrollbar's template is applied, so before that only
            // Maximum is set.
            if (scrollBar.Track is not null)
            {
                scrollBar.Track.ViewportSize = visibleItems;
            }

            // Clamped to 0 so a list shorter than the viewport gives no negative range.
            scrollBar.Maximum = Math.Max(0, itemModel.GetTotalItemCount() - visibleItems);
        }

        private void TableView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Acts only when rows were added or removed, not on plain scrolling; setting Value
                // raises ValueChanged and so may start another fetch.
                if (e.ExtentHeightChange != 0)
                {
                    scrollBar.Value = e.VerticalOffset;
                }
            }
            catch (Exception ex)
            {
                MsgBox.Warning(ex, Utility.Resources.Message.MsgScrollBarChanged, Utility.Resources.Message.MsgSystemScrollViewerScrollChanged);
            }
        }

        /// <summary>
        /// Runs on every value change and does not wait for a fetch already in progress; only the
        /// mouse-up path waits.
        /// </summary>
        private async void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            await FetchMoreItems();
        }

        private void ScrollBar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            scrollBarValueOnMouseDown = scrollBar.Value;
        }

        private async void ScrollBar_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The grid is disabled and the wait indicator shown while rows load, and the finally
            // block restores all three settings even if the fetch or scroll throws.
            waitIndicator.DeferedVisibility = true;
            gridControl.IsEnabled = false;
            tableView.AllowMergingUpdate = false;

            try
            {
                await FetchMoreItems(waitOnFetching: true);

                // At Maximum the last visible row is brought into view; otherwise the grid scrolls
                // by the drag's distance in rows.
                if (scrollBar.Value == scrollBar.Maximum)
                {
                    // NOTE: 최하단으로 이동
                    tableView.ScrollIntoView(gridControl.GetRowHandleByVisibleIndex(gridControl.VisibleRowCount - 1));
                }
                else
                {
                    // NOTE: 스크롤 문제 (1)
                    // 참조: https://supportcenter.devexpress.com/ticket/details/T599456/very-strange-behavior-from-vericalscrollbar-of-datagrid
                    tableView.ScrollVertically(scrollBar.Value - scrollBarValueOnMouseDown);
                }
            }
            catch (Exception ex)
            {
                MsgBox.Warning(ex, Utility.Resources.Message.MsgScrollBarChanged, Utility.Resources.Message.MsgSystemScrollBarValueChanged);
            }
            finally
            {
                tableView.AllowMergingUpdate = true;
                gridControl.IsEnabled = true;
                waitIndicator.DeferedVisibility = false;
            }
        }

        private async Task FetchMoreItems(bool waitOnFetching = false)
        {
            int? fetchIndex = itemModel.GetFetchedItemCount();

            // Stops when the model reports no fetched count or when GetFetchCount finds enough
            // rows already loaded.
            if (fetchIndex is null || GetFetchCount(fetchIndex.Value) is not int fetchCount)
            {
                return;
            }

            // Polls every 100 ms until the model's current fetch ends, so a second request does
            // not overlap it.
            while (waitOnFetching && itemModel.IsFetchingItems())
            {
                await Task.Delay(100);
            }

            await itemModel.FetchMoreItems(fetchCount);
        }

        private int? GetFetchCount(int fetchedCount)
        {
            // For example, Value 100 with 50 fetched gives 113, so 63 rows are requested. Value 40
            // with 50 fetched gives 53, so 26 are requested. Value 30 with 50 fetched gives 43, so
            // the result is null.
            double value = scrollBar.Value + 13;
            if (fetchedCount < value)
                return Math.Max(26, (int)Math.Abs(value - fetchedCount));

            return null;
        }
    }
}
