/*
 * Builds the mail list and message viewer in code, hooks each list and viewer event to handlers
 * kept in the other parts of this partial class, and gives those handlers shared accessors. The
 * filter box docks above the list in one bordered panel, the viewer sits in another, and both join
 * a splitter in a single grid that becomes the content. Deleting sends each message either to
 * deletion or into its account's archive folder, and move or copy goes through the window's folder
 * commands.
 */
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// The control's elements (it has no XAML): the search box over the mail list on the one side,
    /// the message view on the other, a splitter between them, in the grid that
    /// ApplyMessageLayoutOption lays out; and the members its pieces call.
    /// </summary>
    public partial class MailListAndViewerControl
    {
        /// <summary>
        /// The three children join the grid with no row or column set, so all start in cell 0,0
        /// until placed.
        /// </summary>
        internal Grid grid;
        internal Border bMailList;
        internal MailFilterListEdit mfleFilter;
        internal MailItemListControl milcList;
        internal GridSplitter gSplitter;
        internal Border bMailViewer;
        internal MailItemViewControl mivcViewer;

        /// <summary>The list's width (or height) that the splitter was left at.</summary>
        GridLength? savedListLength;

        /// <summary>
        /// Every field above stays null until this runs; the bindings resolve against whatever
        /// DataContext later holds.
        /// </summary>
        private void InitializeComponent()
        {
            mfleFilter = new MailFilterListEdit { Filters = new System.Collections.ObjectModel.ObservableCollection<MailFilter>() };
            mfleFilter.Search += MfleFilter_Search;
            DockPanel.SetDock(mfleFilter, Dock.Top);

            milcList = new MailItemListControl();
            milcList.SetBinding(MailItemListControl.FolderVMProperty, new System.Windows.Data.Binding("SelectedAccount.SelectedFolder"));
            milcList.SetBinding(MailItemListControl.TotalMessageCountProperty, new System.Windows.Data.Binding("SelectedAccount.SelectedFolder.TotalMessageCount"));
            milcList.MailItemSelected += MilcList_MailItemSelected;
            milcList.CurrentMailItemReplaced += MilcList_CurrentMailItemReplaced;
            milcList.MailItemDoubleClick += MilcList_MailItemDoubleClick;
            milcList.MessageLayoutOptionSelected += MilcList_MessageLayoutOptionSelected;
            milcList.MarkAsReadButtonItemClick += MilcList_MarkAsReadButtonItemClick;
            milcList.MarkAsUnreadButtonItemClick += MilcList_MarkAsUnreadButtonItemClick;
            milcList.DeleteButtonItemClick += MilcList_DeleteButtonItemClick;
            milcList.DeleteGroupButtonItemClick += MilcList_DeleteGroupButtonItemClick;
            milcList.SpamButtonItemClick += MilcList_SpamButtonItemClick;
            milcList.ReplyButtonItemClick += MilcList_ReplyButtonItemClick;
            milcList.ReplyAllButtonItemClick += MilcList_ReplyAllButtonItemClick;
            milcList.ForwardButtonItemClick += MilcList_ForwardButtonItemClick;
            milcList.CirculateButtonItemClick += MilcList_CirculateButtonItemClick;
            milcList.ViewSourceButtonItemClick += MilcList_ViewSourceButtonItemClick;
            milcList.MoveToFolderButtonItemClick += MilcList_MoveToFolderButtonItemClick;
            milcList.CopyToFolderButtonItemClick += MilcList_CopyToFolderButtonItemClick;
            milcList.ApplyLabelButtonItemClick += ApplyLabelButtonClick;
            milcList.NewLabelButtonItemClick += MilcList_NewLabelButtonItemClick;
            milcList.RemoveFromLabelButtonItemClick += MilcList_RemoveFromLabelButtonItemClick;
            milcList.RemoveFromAllLabelsButtonItemClick += MilcList_RemoveFromAllLabelsButtonItemClick;
            milcList.CopyToNewProjectButtonItemClick += MilcList_CopyToNewProjectButtonItemClick;
            milcList.CopyToProjectButtonItemClick += MilcList_CopyToProjectButtonItemClick;
            milcList.CreateRuleButtonItemClick += MilcList_CreateRuleButtonItemClick;

            var listPanel = new DockPanel();
            listPanel.Children.Add(mfleFilter);
            listPanel.Children.Add(milcList);
            bMailList = new Border { Child = listPanel };

            gSplitter = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            gSplitter.DragCompleted += GSplitter_DragCompleted;

            mivcViewer = new MailItemViewControl();
            mivcViewer.BackwardButtonClick += MivcViewer_BackwardButtonClick;
            bMailViewer = new Border { Child = mivcViewer };

            grid = new Grid();
            grid.Children.Add(bMailList);
            grid.Children.Add(gSplitter);
            grid.Children.Add(bMailViewer);
            Content = grid;

            Loaded += UserControl_Loaded;
            PreviewMouseUp += UserControl_PreviewMouseUp;
            SizeChanged += UserControl_SizeChanged;
        }

        MailVM MailVM => viewModel;

        MailItemListControl MilcList => milcList;

        /// <summary>
        /// Returns object, so callers cast; a null viewModel gives null, which the delete path
        /// treats like any non-inbox folder.
        /// </summary>
        object SelectedAccount() => viewModel?.SelectedAccount;

        Window MailWindow() => Window.GetWindow(this);

        /// <summary>Reads the shown folder's first page again.</summary>
        void Refresh() => _ = RefreshMail();

        /// <summary>
        /// With no folder bound, this yields a completed task and nothing reloads.
        /// </summary>
        Task RefreshMail() => milcList.FolderVM?.LoadMessagesAsync() ?? Task.CompletedTask;

        void RefreshLayoutOption(LanvaNo.Types.Option.LayoutOption option) => ApplyMessageLayoutOption(option);

        /// <summary>Moves the messages to Trash (moveToTrash), else out of Trash for good, or into the Archive folder.</summary>
        async Task DeleteMessages(List<MailMessageVM> items, bool moveToTrash)
        {
            foreach (var item in items)
            {
                // The archive is looked up per item, since selected messages may belong to
                // different accounts.
                var archive = item.Folder.Account.GetFolder(MailFolderType.Archive);
                // Example: inbox message, moveToTrash false, archive present, so it moves to
                // Archive; from Trash, or with no archive, it is deleted.
                if (moveToTrash || item.Folder.FolderType == MailFolderType.Trash || archive == null)
                    await item.DeleteAsync();
                else
                    await item.MoveToAsync(archive);
            }
        }

        /// <summary>Moves or copies the selected messages (with their threads) into a folder chosen in the folder window.</summary>
        async Task MoveOrCopyMessage(bool copy)
        {
            // Failed validation returns before any folder window opens.
            if (!milcList.ValidateGetCurrentItems(out var items))
                return;
            var window = Window.GetWindow(this);
            if (copy)
                await window.CopyToFolderAsync(MailVM, items);
            else
                await window.MoveToFolderAsync(MailVM, items);
        }

        /// <summary>Opens the message in its own window.</summary>
        void TryCreateView(MessageBaseVM messageVM) => MailWindow().OpenMessage(messageVM);
    }

    public static class MailListAndViewerWindowExtensions
    {
        /// <summary>Opens the message: a draft in the send window to be edited again, any other in its own window.</summary>
        public static Task OpenMessage(this Window owner, MessageBaseVM messageVM) => messageVM.DoModal_CreateSaveMailSend(owner);
    }
}
