/*
 * Builds the project view's element tree in code and changes its arrangement. The mail grid is
 * rebuilt for each layout option, and the comment list is switched between project comments and
 * search results. Most elements are bound to ProjectItemVM paths with this control as the binding
 * source. ProjectOption saves the chosen layout and tells every subscriber about it through a
 * static event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// The project's elements (the control has no XAML): its information above the Mails and
    /// Comments tabs. The mail tab holds the project's mails and the mail viewer, placed as the
    /// project layout option says; the comment tab the comment list over the picked comment's view
    /// with the quick comment below them, and beside it the comment search.
    /// </summary>
    public partial class ProjectItemControl
    {
        /// <summary>
        /// This is the name under which the comment area's width is stored.
        /// </summary>
        private const string CommentGridLength = "CommentGridLength";

        /// <summary>
        /// These fields are all created in InitializeComponent and stay null until it runs.
        /// </summary>
        internal ProjectInfoControl picProjectInfo;
        internal SimpleButton sbMail, sbComment, sbSimpleComment, sbNewComment, sbSearch;
        internal Grid gMail;
        internal ProjectMailListControl pmlcList;
        internal GridSplitter gsMail, gsComment;
        internal MailItemViewControl mivcViewer;
        internal ColumnDefinition ProjectItemListColumnDefinition;
        internal ProjectCommentListControl pclcCommentList;
        internal ProjectCommentViewControl pcpcCommentPreview;
        internal TextBox gteSimpleComment, gteSearchComment;
        internal CommentMentionPopup cmpSimpleComment;
        internal MailFilterListEdit mfleMailFilter;

        /// <summary>Where the control keeps its sizes: one place for each host (RegistrySuffix).</summary>
        private string RegistryPath => nameof(ProjectItemControl) + RegistrySuffix + ".";

        /// <summary>
        /// Order matters. Every handler and tag is set before the final sbMail.IsChecked = true, so
        /// SbMail_Checked runs with the whole tree built. The two tab panels share the last row of
        /// a grid whose rows are Auto, Auto and star. Each panel is visible only while its tab is
        /// checked. The comment side has three columns: a star-sized comment column, an Auto
        /// splitter and a fixed 250-wide search column. The preview follows the list's
        /// SelectedCommentVM. Calling ReviewProjectMailCommentView(SimpleEditor) makes the list
        /// start on the project's comments.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += UcProjectItem_Loaded;
            Loaded += (s, e) => LoadCommentGridLength();
            PreviewMouseUp += UcProjectItem_PreviewMouseUp;

            picProjectInfo = new ProjectInfoControl();
            Bind(picProjectInfo, ProjectInfoControl.ProjectItemVMProperty, nameof(ProjectItemVM));
            picProjectInfo.NameChanged += PicProjectInfo_NameChanged;
            picProjectInfo.RemarkChanged += PicProjectInfo_RemarkChanged;

            sbMail = Button("Mails", SimpleButton_Click);
            sbMail.Checked += SbMail_Checked;
            sbMail.Tag = ProjectItemCommentViewVM.SimpleEditor;
            sbComment = Button("Comments", SimpleButton_Click);
            sbComment.Checked += SbComment_Checked;
            var tabs = new StackPanel { Orientation = Orientation.Horizontal };
            tabs.Children.Add(sbMail);
            tabs.Children.Add(sbComment);

            pmlcList = new ProjectMailListControl();
            Bind(pmlcList, ProjectMailListControl.ProjectVMProperty, "ProjectItemVM.ProjectVM");
            Bind(pmlcList, ProjectMailListControl.ProjectItemVMProperty, nameof(ProjectItemVM));
            Bind(pmlcList, ProjectMailListControl.MessageListProperty, "ProjectItemVM.MessageList");
            pmlcList.MailItemSelected += (s, messageVM) => ShowMessage(messageVM);
            pmlcList.LayoutOptionSelected += PmlcList_LayoutOptionSelected;
            pmlcList.CopyToProjectButtonItemClick += PmlcList_CopyToProjectButtonItemClick;
            pmlcList.CopyToNewProjectButtonItemClick += PmlcList_CopyToNewProjectButtonItemClick;
            pmlcList.RemoveFromAllLabelsButtonItemClick += PmlcList_RemoveFromAllLabelsButtonItemClick;
            pmlcList.NewLabelButtonItemClick += PmlcList_NewLabelButtonItemClick;
            pmlcList.ApplyLabelButtonItemClick += PmlcList_ApplyLabelButtonItemClick;
            pmlcList.RemoveFromLabelButtonItemClick += PmlcList_RemoveFromLabelButtonItemClick;
            pmlcList.DeleteButtonItemClick += PmlcList_DeleteButtonItemClick;
            pmlcList.MarkAsReadButtonItemClick += PmlcList_MarkAsReadButtonItemClick;
            pmlcList.MarkAsUnreadButtonItemClick += PmlcList_MarkAsUnreadButtonItemClick;
            pmlcList.ReplyButtonItemClick += PmlcList_ReplyButtonItemClick;
            pmlcList.ReplyAllButtonItemClick += PmlcList_ReplyAllButtonItemClick;
            pmlcList.ForwardButtonItemClick += PmlcList_ForwardButtonItemClick;
            pmlcList.ViewSourceButtonItemClick += PmlcList_ViewSourceButtonItemClick;
            pmlcList.AddCommentButtonItemClick += PmlcList_AddCommentButtonItemClick;
            pmlcList.MailItemDoubleClick += PmlcList_MailItemDoubleClick;
            gsMail = new GridSplitter { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            gsMail.DragCompleted += GsMail_DragCompleted;
            mivcViewer = new MailItemViewControl { Visibility = Visibility.Collapsed };
            mivcViewer.BackwardButtonClick += MivcViewer_BackwardButtonClick;
            gMail = new Grid();
            gMail.Children.Add(pmlcList);
            gMail.Children.Add(gsMail);
            gMail.Children.Add(mivcViewer);
            ShowWhenChecked(gMail, sbMail);

            pclcCommentList = new ProjectCommentListControl();
            pclcCommentList.RowDoubleClick += PclcCommentList_RowDoubleClick;
            pclcCommentList.DeleteButtonClick += Comment_DeleteButtonClick;
            pclcCommentList.CommentListScrollChanged += PclcCommentList_CommentListScrollChanged;
            // The comment picked in the list, with its related mails, below the list.
            pcpcCommentPreview = new ProjectCommentViewControl();
            pcpcCommentPreview.SetBinding(ProjectCommentViewControl.CommentVMProperty, new Binding(nameof(ProjectCommentListControl.SelectedCommentVM)) { Source = pclcCommentList });
            pcpcCommentPreview.CommentSaved += PcpcCommentPreview_CommentSaved;
            pcpcCommentPreview.DeleteButtonClick += Comment_DeleteButtonClick;
            var listAndPreview = new Grid();
            listAndPreview.RowDefinitions.Add(new RowDefinition());
            listAndPreview.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(pcpcCommentPreview, 1);
            listAndPreview.Children.Add(pclcCommentList);
            listAndPreview.Children.Add(pcpcCommentPreview);
            gteSimpleComment = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            Bind(gteSimpleComment, TextBox.TextProperty, "ProjectItemVM.ProjectWorkCommentVM.SimpleContent");
            gteSimpleComment.GotKeyboardFocus += GteSimpleComment_GotKeyboardFocus;
            gteSimpleComment.PreviewKeyDown += GteSimpleComment_PreviewKeyDown;
            cmpSimpleComment = new CommentMentionPopup();
            cmpSimpleComment.Attach(gteSimpleComment);
            sbSimpleComment = Button("Comment", SbSimpleComment_Click);
            sbSimpleComment.Checked += (s, e) => ReviewProjectMailCommentView(ProjectItemCommentViewVM.SimpleEditor);
            sbNewComment = Button("New comment", SbNewComment_Click);
            var simpleComment = new DockPanel();
            DockPanel.SetDock(sbNewComment, Dock.Right);
            DockPanel.SetDock(sbSimpleComment, Dock.Right);
            simpleComment.Children.Add(sbNewComment);
            simpleComment.Children.Add(sbSimpleComment);
            simpleComment.Children.Add(cmpSimpleComment);
            simpleComment.Children.Add(gteSimpleComment);
            var comments = new DockPanel();
            DockPanel.SetDock(simpleComment, Dock.Bottom);
            comments.Children.Add(simpleComment);
            comments.Children.Add(listAndPreview);

            mfleMailFilter = new MailFilterListEdit();
            mfleMailFilter.SetBinding(MailFilterListEdit.EditingKeywordProperty, new Binding("ProjectItemVM.ProjectWorkCommentVM.SearchKeyword") { Source = this, Mode = BindingMode.TwoWay });
            mfleMailFilter.Search += MsseMailSearch_Search;
            gteSearchComment = new TextBox();
            Bind(gteSearchComment, TextBox.TextProperty, "ProjectItemVM.ProjectWorkCommentVM.SearchKeyword");
            gteSearchComment.GotKeyboardFocus += (s, e) => ReviewProjectMailCommentView(ProjectItemCommentViewVM.SearchEditor);
            gteSearchComment.PreviewKeyDown += GteSearchComment_PreviewKeyDown;
            sbSearch = Button("Search", SbSearch_Click);
            var search = new StackPanel();
            search.Children.Add(mfleMailFilter);
            search.Children.Add(gteSearchComment);
            search.Children.Add(sbSearch);

            ProjectItemListColumnDefinition = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            gsComment = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Stretch };
            gsComment.DragCompleted += GsComment_DragCompleted;
            var gComment = new Grid();
            gComment.ColumnDefinitions.Add(ProjectItemListColumnDefinition);
            gComment.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gComment.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
            Grid.SetColumn(gsComment, 1);
            Grid.SetColumn(search, 2);
            gComment.Children.Add(comments);
            gComment.Children.Add(gsComment);
            gComment.Children.Add(search);
            ShowWhenChecked(gComment, sbComment);
            ReviewProjectMailCommentView(ProjectItemCommentViewVM.SimpleEditor);

            var grid = new Grid();
            grid.SizeChanged += Grid_SizeChanged;
            foreach (var height in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star) })
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = height });
            }
            Grid.SetRow(tabs, 1);
            Grid.SetRow(gMail, 2);
            Grid.SetRow(gComment, 2);
            grid.Children.Add(picProjectInfo);
            grid.Children.Add(tabs);
            grid.Children.Add(gMail);
            grid.Children.Add(gComment);
            Content = grid;
            sbMail.IsChecked = true;
        }

        /// <summary>
        /// Binds with this control as the source and writes edits back on every change rather than
        /// when focus leaves. For example, each keystroke in the quick comment updates
        /// SimpleContent.
        /// </summary>
        private void Bind(FrameworkElement element, DependencyProperty property, string path) =>
            element.SetBinding(property, new Binding(path) { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>A button that its handlers check and uncheck: a click alone doesn't toggle it.</summary>
        private static SimpleButton Button(string content, RoutedEventHandler click)
        {
            var button = new SimpleButton { Content = content, Margin = new Thickness(2) };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Only true shows the element; false or null collapses it.
        /// </summary>
        private static void ShowWhenChecked(FrameworkElement element, SimpleButton tab) =>
            element.SetBinding(VisibilityProperty, new Binding(nameof(SimpleButton.IsChecked)) { Source = tab, Converter = new BooleanToVisibilityConverter() });

        /// <summary>
        /// This only ever checks a tab; it never unchecks one.
        /// </summary>
        private void ToggleTab(SimpleButton tab)
        {
            tab.IsChecked = true;
        }

        /// <summary>The selected mail opens in the viewer, which in the Single layout covers the list until its back button.</summary>
        private void ShowMessage(ProjectMessageVM messageVM)
        {
            // A null selection leaves the viewer as it is.
            if (messageVM == null)
            {
                return;
            }
            mivcViewer.Show(messageVM);
            mivcViewer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Places the viewer beside the mail list (Split_Vertical), below it (Split_Horizontal), or
        /// over it while a mail is open (Single, OFF).
        /// </summary>
        private void UpdateLayout(LayoutOption option)
        {
            // The option is recorded and passed to the list before the grid is rebuilt.
            currentMessageLayoutOption = option;
            pmlcList.MessageLayoutOption = option;
            gMail.RowDefinitions.Clear();
            gMail.ColumnDefinitions.Clear();
            // OFF is treated the same as Single.
            bool single = option == LayoutOption.Single || option == LayoutOption.OFF;
            bool below = option == LayoutOption.Split_Horizontal;
            gsMail.Visibility = single ? Visibility.Collapsed : Visibility.Visible;
            mivcViewer.VisibleBackwardButton = single;
            // Split layouts get three tracks: star, Auto for the splitter, and star. Single gets
            // none, so all children share one cell, and the viewer, added last, covers the list
            // while it is visible. Example: Split_Vertical gives the columns star, Auto and star,
            // with the splitter in column 1 and the viewer in column 2.
            for (int i = 0; i < 3 && !single; i++)
            {
                var length = i == 1 ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
                if (below)
                    gMail.RowDefinitions.Add(new RowDefinition { Height = length });
                else
                    gMail.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
            }
            // NaN restores automatic sizing along the stretched axis, and the splitter is 5 pixels
            // thick across the other.
            gsMail.Width = below ? double.NaN : 5;
            gsMail.Height = below ? 5 : double.NaN;
            gsMail.ResizeDirection = below ? GridResizeDirection.Rows : GridResizeDirection.Columns;
            Grid.SetRow(gsMail, below ? 1 : 0);
            Grid.SetColumn(gsMail, below || single ? 0 : 1);
            Grid.SetRow(mivcViewer, below ? 2 : 0);
            Grid.SetColumn(mivcViewer, below || single ? 0 : 2);
        }

        private void UpdateMailLayout() => pmlcList.BindingColumns(pmlcList.ActualWidth);

        private void UpdateCommentLayout() => LoadCommentGridLength();

        /// <summary>The comment list shows the project's comments (the quick comment editor) or the comments the search found (the search editor).</summary>
        private void ReviewProjectMailCommentView(ProjectItemCommentViewVM view)
        {
            // The current view is kept in sbMail.Tag.
            sbMail.Tag = view;
            sbSimpleComment.IsChecked = view == ProjectItemCommentViewVM.SimpleEditor;
            var list = view == ProjectItemCommentViewVM.SearchEditor ? nameof(ProjectItemVM.SearchedCommentVMs) : nameof(ProjectItemVM.CommentList);
            // Setting the binding again replaces the earlier one, so the list follows one source
            // at a time.
            Bind(pclcCommentList, ProjectCommentListControl.CommentVMListProperty, "ProjectItemVM." + list);
        }

        /// <summary>A project is shown, the user may change it (it is his own) unless only its mails count, and the given mails are its own.</summary>
        private Task<bool> IsEditPossible(bool ownProjectOnly = true, List<ProjectMessageVM> messages = null) =>
            Task.FromResult(ProjectItemVM != null && (!ownProjectOnly || ProjectItemVM.CanEdit)
                && (messages == null || messages.Count > 0 && messages.All(m => m.ProjectItemVM == ProjectItemVM)));

        /// <summary>Labels are kept by the mail account: each selected mail must be in one of the user's accounts.</summary>
        private Task<bool> IsLabelEditPossible(List<ProjectMessageVM> messages) =>
            Task.FromResult(messages.Count > 0 && messages.All(m => MailStore.Active.Accounts.Any(a => a.Sid == m.Model.AccountId)));
    }

    /// <summary>What the project's comment list shows: the project's comments, or those the search found.</summary>
    public enum ProjectItemCommentViewVM
    {
        SimpleEditor,
        SearchEditor
    }

    /// <summary>The project tab's layout of its mail list and viewer (the mail display option's ProjectLayoutOption), told to the project controls when the user picks another.</summary>
    public class ProjectOption
    {
        /// <summary>
        /// This is the single shared instance. The event is static, so handlers stay subscribed
        /// until they are removed, independent of the instance.
        /// </summary>
        public static ProjectOption Instance { get; } = new ProjectOption();

        public static event EventHandler<LayoutOption> OptionChanged;

        /// <summary>
        /// The layout is read from UIOption on each access, so it reflects the last SetLayout.
        /// </summary>
        public LayoutOption Layout => UIOption.Instance.ProjectLayoutOption;

        /// <summary>
        /// Stores the option, saves the whole UIOption under "MailDisplay", and only then raises
        /// OptionChanged, so handlers already find the new value in UIOption.
        /// </summary>
        public void SetLayout(LayoutOption option)
        {
            UIOption.Instance.ProjectLayoutOption = option;
            OptionStore.Save("MailDisplay", UIOption.Instance);
            OptionChanged?.Invoke(this, option);
        }
    }

}
