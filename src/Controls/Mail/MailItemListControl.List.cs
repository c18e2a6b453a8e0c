using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using LanvaNo.Converters.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;
using LanvaNo.ViewModel.Mail;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// The mail list's members that its pieces call and no piece holds: the shown folder's messages,
    /// the wide layout, the current-item report and the menu's star jobs.
    /// </summary>
    public partial class MailItemListControl
    {
        // The control's properties that the list's XAML binds its cells to (the other cells bind the row's
        // mail): how the user was addressed (TargetFolder: To, Cc or Bcc) and the distribution restriction,
        // which nothing keeps; the command of a cell's expander and the row last focused (written by the grid).
        public static readonly DependencyProperty TargetFolderProperty =
            DependencyProperty.Register(nameof(TargetFolder), typeof(object), typeof(MailItemListControl));

        public object TargetFolder
        {
            get => (object)GetValue(TargetFolderProperty);
            set => SetValue(TargetFolderProperty, value);
        }

        public static readonly DependencyProperty TargetDcRestrictYnProperty =
            DependencyProperty.Register(nameof(TargetDcRestrictYn), typeof(bool), typeof(MailItemListControl));

        public bool TargetDcRestrictYn
        {
            get => (bool)GetValue(TargetDcRestrictYnProperty);
            set => SetValue(TargetDcRestrictYnProperty, value);
        }

        public static readonly DependencyProperty CellExpandClickCommandProperty =
            DependencyProperty.Register(nameof(CellExpandClickCommand), typeof(ICommand), typeof(MailItemListControl));

        public ICommand CellExpandClickCommand
        {
            get => (ICommand)GetValue(CellExpandClickCommandProperty);
            set => SetValue(CellExpandClickCommandProperty, value);
        }

        public static readonly DependencyProperty LastSelectedRowProperty =
            DependencyProperty.Register(nameof(LastSelectedRow), typeof(object), typeof(MailItemListControl));

        public object LastSelectedRow
        {
            get => (object)GetValue(LastSelectedRowProperty);
            set => SetValue(LastSelectedRowProperty, value);
        }

        /// <summary>Reads the folder's first page (picking a folder); a failure is shown, naming the folder.</summary>
        private async void LoadFirstPage(MailFolderVM folderVM)
        {
            try
            {
                await folderVM.LoadMessagesAsync();
            }
            catch (Exception exception)
            {
                LanvaNo.Utility.MsgBox.Warning(exception, Code.Header.PopProcessFailed, folderVM.Name);
            }
        }

        /// <summary>The shown folder's messages (the list's rows).</summary>
        private IEnumerable<MailMessageVM> ThreadMessages => FolderVM?.ThreadMessages.OfType<MailMessageVM>();

        /// <summary>Whether this list is the main window's (only that one follows the date change).</summary>
        private bool IsCurrentControl => Window.GetWindow(this) == Application.Current?.MainWindow;

        private bool IsWideMode
        {
            get => isWideMode;
            set => SetWideMode(value);
        }

        /// <summary>
        /// Switches between the compact layout (gcColumn alone, no headers) and the wide multi-column layout.
        /// </summary>
        private void SetWideMode(bool wideMode)
        {
            isWideMode = wideMode;
            this.gcColumn.Visible = !wideMode;
            this.gcStarred.Visible = wideMode;
            this.gcFrom.Visible = wideMode;
            this.gcSubject.Visible = wideMode;
            this.gcSchedule.Visible = wideMode;
            this.gcMemo.Visible = wideMode;
            this.gcHighPriority.Visible = wideMode;
            this.gcCard.Visible = wideMode;
            this.gcDate.Visible = wideMode;
            this.gcAttachment.Visible = wideMode;
            this.TvTableView.ShowColumnHeaders = wideMode;
        }

        private async void DiStarred_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!ReadOnly && (sender as FrameworkElement)?.DataContext is EditGridCellData { Row: MailMessageVM message })
            {
                e.Handled = true;
                await message.SetFlaggedAsync(!message.Flagged);
            }
        }

        private async void StarredButtonItem_ItemClick(object sender, ItemClickEventArgs e) => await SetFlaggedAsync(true);

        private async void UnstarredButtonItem_ItemClick(object sender, ItemClickEventArgs e) => await SetFlaggedAsync(false);

        private async Task SetFlaggedAsync(bool flagged)
        {
            foreach (var message in SelectedItems)
            {
                await message.SetFlaggedAsync(flagged);
            }
        }

        /// <summary>Opens the focused message as a double-click does.</summary>
        private void BbiOpenWindow_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (GcGridControl.CurrentItem is MailMessageVM message)
            {
                MailItemDoubleClickHandler?.Invoke(this, message);
            }
        }

        /// <summary>A row's menu acts on the selected messages: with none selected, the current one is selected.</summary>
        private void TvTableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            if (e.MenuType == GridMenuType.RowCell && !SelectedItems.Any() && GcGridControl.CurrentItem != null)
            {
                GcGridControl.SelectedItem = GcGridControl.CurrentItem;
            }
            // The user's custom mail menus go after their separator, for the selected messages.
            TvTableView.UpdateCustomMailMenuItems(e, customMailMenuSeparator, bbiCustomizeMenu);
            MenuInformation.Instance.CurrentMail = new MailMenuInformation { Mail = DataContext as MailVM };
            UpdateLabelMenus();
        }

        /// <summary>The label submenus again: every mail label to apply, the selected messages' labels to take off.</summary>
        private void UpdateLabelMenus()
        {
            foreach (var parent in new[] { bsiApplyLabel, bsiRemoveFromLabel })
                foreach (var item in parent.Items.OfType<BarItem>().Where(item => item.Tag is MailLabel).ToList())
                    parent.Items.Remove(item);
            CreateLabelMenuItems(bsiApplyLabel, MailStore.Active.Labels.ToList(), (sender, e) => ApplyLabelButtonItemClick?.Invoke(this, e));
            CreateLabelMenuItems(bsiRemoveFromLabel, SelectedItems.SelectMany(m => m.Labels).GroupBy(l => l.Id).Select(g => g.First()).ToList(), BbiRemoveFromLabel_ItemClick);
        }

        /// <summary>
        /// Builds one menu entry per label, in list order, each tagged with its MailLabel so the shared
        /// click handler can tell which label was chosen. An empty list adds nothing.
        /// </summary>
        internal static void CreateLabelMenuItems(BarSubItem parent, List<MailLabel> labels, ItemClickEventHandler subItemClickEvent)
        {
            // A single converter instance serves every label's glyph.
            var converter = new LabelImageConverter();

            foreach (var label in labels)
            {
                var item = new BarButtonItem()
                {
                    Glyph = (System.Windows.Media.ImageSource)converter.Convert(label, typeof(System.Windows.Media.ImageSource), null, null),
                    Content = label.Name,
                    Tag = label
                };

                // Each entry forwards to the same handler, so the caller's handler receives the clicked item
                // as sender.
                item.ItemClick += (sender, e) => subItemClickEvent(sender, e);

                parent.Items.Add(item);
            }
        }

        /// <summary>The selected messages, for a menu job; false when none is selected.</summary>
        public bool ValidateGetCurrentItems(out List<MailMessageVM> items)
        {
            items = SelectedItems;
            return items.Count > 0;
        }

        /// <summary>The current message, for a job on one message; false when there is none.</summary>
        public bool ValidateGetCurrentItem(out MailMessageVM item)
        {
            item = GcGridControl.CurrentItem as MailMessageVM;
            return item != null;
        }

        /// <summary>A change of the grid's current item, reported as the selected message.</summary>
        private class CurrentItemState
        {
            public MailItemListControl Owner { get; set; }

            public CurrentItemChangedEventArgs EventArgs { get; set; }

            /// <summary>A group row is no message: the current item goes back to the one before.</summary>
            public void HandleGroupRow() => Owner.GcGridControl.CurrentItem = EventArgs.OldItem;

            public void CompleteGroupRow() => Owner.GcGridControl.SelectedItem = EventArgs.OldItem;

            public void RaiseSelectionChanged() => Owner.MailItemSelectedHandler?.Invoke(Owner, EventArgs.NewItem as MailMessageVM);
        }
    }
}
