/*
 * Runs the mail list's bulk-action menu items and manages the list and viewer panes. Each menu
 * handler reads the current items from milcList. It then either runs a dialog or action and calls
 * Refresh when that succeeds, or passes the items to a public event for the host to handle. Back
 * navigation, from the viewer button or the mouse's XButton1, only re-shows the list in single
 * layout. Splitter drags and resizes store the list pane's size in savedListLength for the active
 * split layout.
 */
using LanvaNo.Converters.Project;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// Interaction logic for MailListAndViewerControl.xaml
    /// </summary>
    public partial class MailListAndViewerControl
    {
        /// <summary>
        /// Deletion goes through MoveMessagesAsync, which asks for confirmation before deleting
        /// anything.
        /// </summary>
        private async void MilcList_DeleteGroupButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var messageVMList = milcList.GetItems();
            await MoveMessagesAsync(messageVMList);
        }

        private async void MilcList_CirculateButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Messages are circulated one at a time, and each call is awaited before the next
            // starts.
            foreach (var messageVM in milcList.GetItems())
                await LanvaNo.Windows.Mail.MailWindowExtensions.CirculateMail(window, messageVM);
        }

        private async void MilcList_NewLabelButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var messageVMList = milcList.GetItems();
            // The true flag is the only difference from the apply-label handler below, which
            // passes false.
            if (await GroupLabelModule.ShowLabelDialog(this, messageVMList, true))
            {
                // The view is reloaded only when the dialog reports a change.
                Refresh();
            }
        }

        private async void MilcList_ApplyLabelButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var messageVMList = milcList.GetItems();
            if (await GroupLabelModule.ShowLabelDialog(this, messageVMList, false))
            {
                Refresh();
            }
        }

        private async void MilcList_RemoveFromAllLabelsButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var messageVMList = milcList.GetItems();
            if (await GroupLabelModule.RemoveAllLabelsDialog(this, messageVMList))
            {
                Refresh();
            }
        }

        private async void MilcList_RemoveFromLabelButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var messageVMList = milcList.GetItems();
            // The label to remove comes from the clicked item's Tag; a Tag that is not a MailLabel
            // passes null.
            if (await GroupLabelModule.RemoveLabelsDialog(this, messageVMList, e.Item?.Tag as LanvaNo.Types.Mail.MailLabel))
            {
                Refresh();
            }
        }

        private void MilcList_CopyToNewProjectButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Copying the delegate into a local keeps an unsubscribe between the null check and
            // the call from leaving it null. Unlike copy-to-project, this handler forwards even an
            // empty or null list.
            var handler = CopyToNewProjectButtonItemClick;

            if (handler == null) return;

            handler(this, milcList.GetItems());
        }

        private void MilcList_CopyToProjectButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            var messageVMList = milcList.GetItems();

            // Comparing with "!= true" returns both for a null list and for an empty one, and also
            // when nothing is subscribed.
            if (messageVMList?.Any() != true || CopyToProjectButtonItemClick == null) return;

            CopyToProjectButtonItemClick(this, messageVMList);
        }

        private void MivcViewer_BackwardButtonClick(object sender, EventArgs e) => HandleBackButton();

        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.XButton1)
            {
                HandleBackButton();
            }
        }

        public void HandleBackButton()
        {
            // In the split layouts both panes stay visible, so back has nothing to do there.
            if(currentLayoutOption == LayoutOption.Single)
            {
                // List
                bMailList.Visibility = Visibility.Visible;
                // Viewer
                bMailViewer.Visibility = Visibility.Collapsed;
            }
        }

        private void GSplitter_DragCompleted(object sender, DragCompletedEventArgs e) => SaveGridLength();

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) => SaveGridLength();

        private void SaveGridLength()
        {
            var layout = currentLayoutOption;

            // Single layout has no splitter, so savedListLength keeps its previous value.
            if(layout == LayoutOption.Split_Vertical)
            {
                var width = grid.ColumnDefinitions.FirstOrDefault();
                if (width is not null)
                {
                    // Replacing the definition with its rendered size turns star or auto sizing
                    // into fixed pixels. For example, a star column drawn at 320 becomes exactly
                    // 320, and that value is stored.
                    width.Width = new GridLength(width.ActualWidth);
                    savedListLength = width.Width;
                }
            }
            else if(layout == LayoutOption.Split_Horizontal)
            {
                var height = grid.RowDefinitions.FirstOrDefault();
                if(height is not null)
                {
                    height.Height = new GridLength(height.ActualHeight);
                    savedListLength = height.Height;
                }
            }
        }

        private void MilcList_MessageLayoutOptionSelected(object sender, LayoutOption option)
        {
            ((MainWindow)Application.Current.MainWindow).MenuControl.UpdateMessageLayoutOption(option);
        }

        private void MilcList_CreateRuleButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Only the first message is used; with a null or empty list the event still fires, but
            // with null.
            var messageVM = milcList.GetItems()?.FirstOrDefault();

            CreateRuleButtonItemClick?.Invoke(this, messageVM);
        }

        public void RefreshSelectedMessage()
        {
            // Nothing is refreshed when the viewer has no data context.
            if (!mivcViewer.IsDataContextNull)
            {
                mivcViewer.Refresh();
            }
        }

        /// <summary>
        /// Makes the element visible as well as positioning it, so collapsed panes reappear when
        /// moved into a cell.
        /// </summary>
        internal static void PlaceInGrid(UIElement element, int row, int column)
        {
            element.Visibility = Visibility.Visible;
            element.SetValue(Grid.ColumnProperty, column);
            element.SetValue(Grid.RowProperty, row);
        }

        private async Task MoveMessagesAsync(List<MailMessageVM> messageVMList, bool moveToTrashIfExists = false)
        {
            var selectedMenu = MenuInformation.Instance.CurrentMail;

            // The confirmation gets the message count and the current menu's mail, which is null
            // when no mail menu is selected.
            var confirm = await MailMessageCommands.ConfirmDeleteMessagesAsync(this, messageVMList.Count, selectedMenu?.Mail, false, moveToTrashIfExists);

            if (confirm)
            {
                // Deletes run in sequence; if one throws, later messages are not deleted and
                // Refresh is skipped.
                foreach (var messageVM in messageVMList)
                    await messageVM.DeleteAsync();
                Refresh();
            }
        }

        /// <summary>
        /// Adapts RefreshLayoutOption to the event-handler signature.
        /// </summary>
        private void ApplyLayoutOption(object s, LayoutOption e) => RefreshLayoutOption(e);
    }
}
