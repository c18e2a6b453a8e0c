/*
 * Extension helpers for DevExpress grids and menus: one works out how many more rows to fetch as a
 * list is scrolled, one scrolls a table view back to its first row, and two build the custom mail
 * context-menu entries. Both menu overloads read the custom menus from
 * SettingService.CurrentOption and create their buttons through CreateCustomMailMenuButton, so a
 * click always sends the captured messages through SettingService.SendContextMenu.
 */
namespace LanvaNo.Controls
{
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Grid;
    using LanvaNo.Types.Option;
    using LanvaNo.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public static class ControlExtensions
    {
        /// <summary>
        /// Returns how many rows the scroll position has gone past the start of the last loaded
        /// batch, or null when no fetch is needed. For example, with ExtentHeight 1000,
        /// VerticalOffset 700, ViewportHeight 300, currentCount 100 and initialCount 50, the scroll
        /// index is 100 and the batch start is 50, so the result is 50 if totalCount is above 100.
        /// </summary>
        public static int? TryGetFetchCount(this System.Windows.Controls.ScrollChangedEventArgs e, int initialCount, int currentCount, int totalCount)
        {
            // A tiny or empty extent gives no usable ratio, and this check also keeps the division
            // below away from zero.
            if (e.ExtentHeight > 21)
            {
                int currentScrollIndex = (int)((e.VerticalOffset + e.ViewportHeight) / e.ExtentHeight * currentCount);
                var initialLoadIndex = currentCount - initialCount;
                var diffPosition = currentScrollIndex - initialLoadIndex;

                // Nothing is fetched until the user is at least 12 rows in, or once every row is
                // already loaded.
                if (diffPosition >= 12 && currentCount < totalCount)
                    return diffPosition;
            }

            return null;
        }

        /// <summary>
        /// Any exception is handed to DoDebug.Assert and not rethrown, so a failed reset never
        /// breaks the caller.
        /// </summary>
        public static void ResetScrollAndFocusedRow(this TableView tableView)
        {
            try
            {
                bool navigationByColumnPreviousState = tableView.NavigationByColumn;

                tableView.NavigationByColumn = false;
                try
                {
                    int visibleRowCount = tableView.Grid.VisibleRowCount;

                    // Focus moves one row at a time from the last visible row down to row 1 before
                    // landing on row 0; with one row or none the loop is skipped.
                    for (int i = visibleRowCount - 1; i > 0; i--)
                        tableView.FocusedRowHandle = i;

                    tableView.FocusedRowHandle = 0;
                }
                finally
                {
                    // Runs even if focusing throws, so column navigation is always returned to the
                    // value it had before.
                    tableView.NavigationByColumn = navigationByColumnPreviousState;
                }
            }
            catch (Exception ex)
            {
                DoDebug.Assert(ex, "ui_component.metase.grid_control.ResetScroll", "ignore");
            }
        }

        public static void UpdateCustomMailMenuItems(this TableView view, GridMenuEventArgs e, BarItemSeparator separator, BarButtonItem customizeButton)
        {
            BarItem currentSeparator = separator;
            var gridCellMenuInfo = e.MenuInfo as GridCellMenuInfo;

            // Only a click on a message row counts; the selected rows are then taken in on-screen
            // order, and any row that is not a message is dropped.
            var messages = gridCellMenuInfo?.Row?.Row is MessageBaseVM
                ? view.Grid.GetSelectedRowHandles()
                    .OrderBy(rowHandle => view.Grid.GetRowVisibleIndexByHandle(rowHandle))
                    .Select(rowHandle => view.Grid.GetRow(rowHandle))
                    .OfType<MessageBaseVM>()
                    .ToList()
                : new List<MessageBaseVM>();
            bool isSeparatorVisibility = messages.Count > 0;

            DialogManager.BarItemVisible(separator, isSeparatorVisibility);
            DialogManager.BarItemVisible(customizeButton, isSeparatorVisibility);

            // With nothing selected, the separator and the customize button stay hidden and no
            // custom items are added.
            if (!isSeparatorVisibility)
                return;

            foreach (var mailMenu in SettingService.CurrentOption.MailMenu.CustomMailMenus)
            {
                var barItem = CreateCustomMailMenuButton(view.Grid, messages, mailMenu);

                e.Customizations.Add(new InsertAction { NewItem = barItem, TargetItem = currentSeparator });

                // Each new item becomes the insert target for the next, so the items follow the
                // separator in settings order.
                currentSeparator = barItem;
            }
        }

        public static void UpdateCustomMailMenuItems(this PopupMenu popupMenu, System.Windows.FrameworkElement ownerElement, MessageBaseVM messageVM, BarButtonItem customizeButton)
        {
            // Items from an earlier call are found by their CustomMailMenu tag and removed, so
            // opening the menu again does not add duplicates.
            var removeTargets = popupMenu.Items.OfType<BarButtonItem>().Where(item => item.Tag is CustomMailMenu).ToList();
            foreach (var removeTarget in removeTargets)
                popupMenu.Items.Remove(removeTarget);

            var index = popupMenu.Items.IndexOf(customizeButton);
            foreach (var mailMenu in SettingService.CurrentOption.MailMenu.CustomMailMenus)
                popupMenu.Items.Insert(index++, CreateCustomMailMenuButton(ownerElement, new[] { messageVM }, mailMenu));
        }

        private static BarButtonItem CreateCustomMailMenuButton(System.Windows.FrameworkElement ownerElement, IReadOnlyList<MessageBaseVM> messages, CustomMailMenu menu)
        {
            var button = new BarButtonItem
            {
                Tag = menu,
                Content = menu.ToString()
            };

            // The message list is captured when the button is created; if the owner element has no
            // window, the click does nothing.
            button.ItemClick += async (object sender, ItemClickEventArgs args) =>
            {
                var window = ownerElement.TryFindWindow();
                if (window is null)
                    return;

                await SettingService.SendContextMenu(window, messages, menu);
            };

            return button;
        }
    }
}
