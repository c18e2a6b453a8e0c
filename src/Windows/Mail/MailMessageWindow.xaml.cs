/*
 * Shows one message view-model in its own owned window and offers toolbar actions on it. The
 * constructor binds the message as DataContext and sets which toolbar items are visible from the
 * message's runtime type: mail message, EML file or circulation message. The Shown event sends an
 * open notice and hands the message to mivcView, and Closed sends the matching close notice. Most
 * actions go to MailVM, MailWindowExtensions or the parent window, and several close this window
 * when that call returns true. The label and encoding menus are built from lists, and each item's
 * Tag holds the label or EncodingInfo that its click handler reads back.
 */
using DevExpress.Xpf.Bars;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Controls.Mail;
using LanvaNo.Converters.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.EmlFile;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LanvaNo.Windows.Mail
{
    public partial class MailMessageWindow : BaseWindow
    {
        /// <summary>
        /// The message this window shows; it is set once in the constructor and passed to every
        /// action.
        /// </summary>
        private readonly MessageBaseVM messageVM;
        /// <summary>
        /// Read from MainWindow.MailVM at construction and used for spam, reply, read state and
        /// folder operations; only the read and unread handlers check it for null.
        /// </summary>
        private readonly MailVM mailVM;
        /// <summary>
        /// Read from MainWindow.Project at construction and used as the parent project by the
        /// copy-to-project dialogs.
        /// </summary>
        private readonly ProjectVM projectVM;

        /// <summary>
        /// If windowPosition is null, the window keeps the size and location it gets from its
        /// markup.
        /// </summary>
        public MailMessageWindow(MessageBaseVM messageVM, WindowPosition windowPosition)
        {
            var mainWindow = App.MainWindowInstance;
            bool isMailMessage, isEmlMessage, isCirculationMessage;

            // Must run before the named toolbar items below are used, because it creates them.
            InitializeComponent();

            isMailMessage = messageVM is MailMessageVM;

            this.messageVM = messageVM;
            this.DataContext = messageVM;

            mailVM = MainWindow.MailVM;

            isEmlMessage = messageVM is EmlFileVM;
            isCirculationMessage = messageVM is CirculationMessageVM;

            projectVM = MainWindow.Project;

            this.Owner = Window.GetWindow(mainWindow);

            // The memo button is shown only for approved messages.
            sbMemo.Visibility = messageVM.IsApproved ? Visibility.Visible : Visibility.Collapsed;

            // Delete is hidden for EML files and for circulation messages whose DrafterState is
            // Proceeding. For example, a circulation message in state Drafted would still show it.
            bbiDelete.IsVisible = !isEmlMessage && (!isCirculationMessage || ((CirculationMessageVM)messageVM).DrafterState != CirculationState.Proceeding);
            // Copy, move and spam apply only to MailMessageVM, and their handlers check the type
            // again before acting.
            bbiCopyToFolder.IsVisible = bbiMoveToFolder.IsVisible = bbiSpam.IsVisible = isMailMessage;
            // The project and label submenus are hidden for circulation messages and EML files.
            bsiProject.IsVisible = !isCirculationMessage && !isEmlMessage;
            sbExtra.Visibility = Visibility.Visible;
            bsiApplyLabel.IsVisible = (!isCirculationMessage && !isEmlMessage);

            // A null subject gives an empty title.
            this.Title = messageVM.Subject ?? "";

            if (windowPosition != null)
            {
                windowPosition.ApplyTo(this);
            }

            // The minimum size is taken after the saved position is applied, so the window cannot
            // shrink below the size it opened at.
            this.MinSize = new Size(this.Width, this.Height);
        }

        /// <summary>
        /// The open notice is sent before the content is shown; BaseWindow_Closed sends the
        /// matching close notice.
        /// </summary>
        private void BaseWindow_Shown(object sender, EventArgs e)
        {
            MessageSenderByInstance.Instance.SendMessageBaseOpenCommand(messageVM);
            this.Activate();
            mivcView.Show(this.messageVM);
        }

        private void BaseWindow_Closed(object sender, EventArgs e)
        {
            MessageSenderByInstance.Instance.SendMessageBaseCloseCommand(messageVM);
        }

        private async void BbiDelete_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The window closes only when DeleteAsync returns true, so a cancelled or failed
            // delete leaves it open.
            if (await GetParentWindow().DeleteAsync(messageVM))
                this.Close();
        }

        /// <summary>
        /// Marks the message as spam and closes on success; exceptions are shown in a message box
        /// instead of escaping the async void handler.
        /// </summary>
        private async void BbiSpam_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (messageVM is MailMessageVM mailMessageVM && await mailVM.SetSpamAsync(this, mailMessageVM, true))
                {
                    this.Close();
                }
            }
            catch (Exception exception)
            {
                exception.MsgBox();
            }
        }

        /// <summary>
        /// Does nothing for messages that are not MailMessageVM; the window closes only when
        /// ReplyAsync returns true.
        /// </summary>
        private async void ReplyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (messageVM is MailMessageVM mailMessageVM)
                {
                    if (await mailVM.ReplyAsync(this, mailMessageVM))
                    {
                        this.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                exception.MsgBox();
            }
        }

        private async void ReplyAllButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (messageVM is MailMessageVM mailMessageVM)
                {
                    if (await mailVM.ReplyAllAsync(this, mailMessageVM))
                    {
                        this.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                exception.MsgBox();
            }
        }

        /// <summary>
        /// Brings the owner back to the front as this window closes; a window with no owner skips
        /// this.
        /// </summary>
        private void BaseWindow_Closing(object sender, CancelEventArgs e)
        {
            var parent = this.Owner;
            if (parent == null) return;

            parent.Activate();
        }

        private void BaseWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        /// <summary>
        /// The window closes after the awaited forward call whatever its result, and unlike reply
        /// there is no catch, so an exception escapes this async void handler.
        /// </summary>
        private async void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            await GetParentWindow().ForwardAsync(messageVM);
            this.Close();
        }

        private async void ViewSource_ItemClick(object sender, ItemClickEventArgs e)
        {
            await MailWindowExtensions.ViewSource(this, messageVM);
        }

        /// <summary>
        /// The customize dialog is modal and owned by this window.
        /// </summary>
        private void BbiCustomizeMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            WindowHelper.ShowModalDialog(new PopupMenuPreviewWindow { Owner = this });
        }

        private async void BbiRemoveFromAllLabels_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.messageVM is not null)
            {
                // The single message is wrapped in a list because the label helpers take a list of
                // messages.
                await MailWindowExtensions.RemoveFromAllLabels(this, new List<MessageBaseVM>() { messageVM });
            }
        }

        private async void BbiNewLabel_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.messageVM is not null)
            {
                await MailWindowExtensions.ApplyNewLabel(this, new List<MessageBaseVM>() { messageVM });
            }
        }

        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on every resize, passing the current size to SetWindowFormSize.
            this.SetWindowFormSize();
        }

        private Window GetParentWindow()
        {
            // Falls back to the main window when this window has no owner.
            return this.Owner ?? App.MainWindowInstance;
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            PrintHelper.PrintMessage(messageVM);
        }

        private async void BbiCopyToFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (messageVM is MailMessageVM mailMessageVM)
                {
                    await MailWindowExtensions.CopyToFolderAsync(this, mailVM, mailMessageVM, true);
                }
            }
            catch (Exception exception)
            {
                exception.MsgBox();
            }
        }

        private async void BbiMoveToFolder_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (messageVM is MailMessageVM mailMessageVM)
                {
                        await MailWindowExtensions.MoveToFolderAsync(this, mailVM, mailMessageVM, true);
                }
            }
            catch (Exception exception)
            {
                exception.MsgBox();
            }
        }

        private void BbiCopyToNewProject_ItemClick(object sender, ItemClickEventArgs e)
        {
            var parentProject = this.projectVM;
            // The current project's folder is passed as the parent folder, and the dialog is
            // centred on this window.
            var parentProjectFolder = this.projectVM.ProjectFolderVM;
            var messages = new List<MessageBaseVM>();
            messages.Add(this.messageVM);

            WindowHelper.ShowModalDialog(new ProjectNewWindow(parentProject, parentProjectFolder, messages, this.ToWindowPosition(WindowStartupLocation.CenterOwner)));
        }

        private void BbiCopyToProject_ItemClick(object sender, ItemClickEventArgs e)
        {
            var parentProject = this.projectVM;
            var messages = new List<MessageBaseVM>();
            messages.Add(this.messageVM);

            WindowHelper.ShowModalDialog(new CopyToProjectWindow(parentProject, messages, this.ToWindowPosition(WindowStartupLocation.CenterOwner)));
        }

        private async void BbiMarkAsRead_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (mailVM != null && messageVM is MailMessageVM mailMessageVM)
                {
                    // The third argument true marks the message read; the unread handler passes
                    // false there.
                    await mailVM.SetReadAsync(this, mailMessageVM, true, true);
                }
            }
            catch (Exception exception)
            {
                exception.MsgBox();
            }
        }

        private async void BbiMarkAsUnread_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                if (mailVM != null && messageVM is MailMessageVM mailMessageVM)
                {
                    await mailVM.SetReadAsync(this, mailMessageVM, false, true);
                }
            }
            catch (Exception exception)
            {
                exception.MsgBox();
            }
        }

        private void ToolBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left mouse button is not pressed, so the error is caught
            // and shown instead of crashing the handler.
            try
            {
                this.DragMove();
            }
            catch (Exception exception)
            {
                exception.MsgBox("Error Message", "LoadMailMessageWindow");
            }
        }

        private void MivcView_ZoomChanged(object sender, double zoom)
        {
            // Scales the toolbar by the same factor as the content view so both stay the same
            // size.
            SetToolBarZoom(zoom);
        }

        private void SetToolBarZoom(double zoom)
        {
            stToolBar.ScaleX = zoom;
            stToolBar.ScaleY = zoom;
        }

        private async void SbMemo_Click(object sender, RoutedEventArgs e)
        {
            await mivcView.EditMemoAsync();
        }

        /// <summary>
        /// Returns false only for the fixed New Label item, so a filter using it keeps every other
        /// item.
        /// </summary>
        private bool IsNotNewLabel(IBarItem item)
        {
            return item != bbiNewLabel;
        }

        private bool IsNotRemoveFromAllLabels(IBarItem item)
        {
            // Returns false only for the fixed Remove From All Labels item.
            return item != bbiRemoveFromAllLabels;
        }

        /// <summary>
        /// Appends one button per label to parent without clearing existing items; a null list adds
        /// nothing. Each button gets its glyph from LabelImageConverter and keeps the label in Tag
        /// for the click callback.
        /// </summary>
        internal static void PopulateLabelMenu(BarSubItem parent, List<MailLabel> labels, Func<BarButtonItem, Task> subItemClickEvent)
        {
            if (labels != null)
            {
                var b = new LabelImageConverter();
                foreach (var label in labels)
                {
                    var item = new BarButtonItem();
                    item.Glyph = (System.Windows.Media.ImageSource)b.Convert(label, typeof(System.Windows.Media.ImageSource), null, null);
                    item.Content = label.Name;
                    item.Tag = label;
                    item.ItemClick += SubItem_ItemClick;
                    parent.Items.Add(item);
                }
            }

            // The local handler captures subItemClickEvent and forwards the clicked item; a
            // non-BarButtonItem becomes null, which ApplyLabelAsync and RemoveFromLabelAsync
            // ignore through their null-conditional Tag check.
            async void SubItem_ItemClick(object s, ItemClickEventArgs args)
            {
                await subItemClickEvent(args.Item as BarButtonItem);
            }
        }

        /// <summary>
        /// Reads the label from the button's Tag, applies it to this message, then rebuilds the
        /// label menu so it shows the new state.
        /// </summary>
        private async Task ApplyLabelAsync(BarButtonItem barButtonItem)
        {
            if (barButtonItem?.Tag is MailLabel label)
            {
                await MailWindowExtensions.ApplyLabel(this, new List<MessageBaseVM>() { messageVM }, label);
                UpdateLabelMenu();
            }
        }

        /// <summary>
        /// Works like ApplyLabelAsync but removes this message from the label before the menu is
        /// rebuilt.
        /// </summary>
        private async Task RemoveFromLabelAsync(BarButtonItem barButtonItem)
        {
            if (barButtonItem?.Tag is MailLabel label)
            {
                await MailWindowExtensions.RemoveFromLabel(this, label, new List<MessageBaseVM>() { messageVM });
                UpdateLabelMenu();
            }
        }

        /// <summary>
        /// Rebuilds the encoding submenu from scratch. When MailBody is null the menu is left
        /// empty.
        /// </summary>
        private void SetEncodingMenu()
        {
            var coll = bsiEncoding.Items;
            coll.Clear();

            var mbo = messageVM.MailBody;
            var mbd = mbo;

            if (mbd is not null)
            {
                var biSameAsMail = new BarCheckItem();

                biSameAsMail.Content = "Same as Mail Body";
                biSameAsMail.Tag = null;
                // The first entry has a null Tag and is checked when the body has no charset.
                biSameAsMail.IsChecked = string.IsNullOrEmpty(mbd.Charset);

                biSameAsMail.ItemClick += BbiEncoding_ItemClick;

                coll.Add(biSameAsMail);
                coll.Add(new BarItemSeparator());

                List<EncodingInfo> encodings = new(Encoding.GetEncodings());

                foreach (EncodingInfo encoding in encodings)
                {
                    BarCheckItem item = new();

                    item.Content = encoding.DisplayName;
                    item.Tag = encoding;
                    // The comparison is exact and case-sensitive, so a Charset of "utf-8" checks
                    // only the encoding whose Name is exactly "utf-8".
                    item.IsChecked = mbd.Charset == encoding.Name;

                    item.ItemClick += BbiEncoding_ItemClick;

                    coll.Add(item);
                }
            }
        }

        /// <summary>
        /// The "Same as Mail Body" item has a null Tag, so it passes a null encoding to
        /// ChangeContentEncoding.
        /// </summary>
        private async void BbiEncoding_ItemClick(object s, ItemClickEventArgs ev)
        {
            BarCheckItem? item = s as BarCheckItem;
            if (item == null) return;

            EncodingInfo? encoding = item.Tag as EncodingInfo;

            var task = mivcView.ChangeContentEncoding(encoding);
            await task;

            // Runs only after the encoding change finishes, so if it throws the check marks stay
            // unchanged. Separators are skipped by OfType, and only the clicked item ends up
            // checked.
            foreach (var tmp in bsiEncoding.Items.OfType<BarCheckItem>())
            {
                tmp.IsChecked = (tmp == item);
            }
        }
    }
}
