/*
 * Connects a ProjectSearchVM to a search view made of a mail filter, a message list (pmlcList), a
 * message viewer (mivcViewer) and a list of comments. Running a filter search calls
 * SearchVM.SearchAsync and may then reset the selected tab through sbSearch_Click. The message
 * layout option is remembered in currentLayoutOption and applied on Loaded or when the option
 * changes. Selecting a message in the Single layout switches between the list and the viewer, and
 * double-clicking opens a window once the viewer is visible. Edits and deletes of comments are
 * written back into SearchVM.SearchCommentList so the search results stay current.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using Jaldevo.App.Windows;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// Interaction logic for ProjectSearchControl.xaml
    /// </summary>
    public partial class ProjectSearchControl : System.Windows.Controls.UserControl
    {
        #region Attribute
        /// <summary>
        /// The last layout applied, or null before any has been applied. ApplyMessageLayoutOption
        /// compares against it to skip repeat work, Loaded treats null as "nothing applied yet",
        /// and selection handling reads it to decide whether the list and viewer swap.
        /// </summary>
        private LayoutOption? currentLayoutOption = null;

        /// <summary>
        /// When this is non-null, a finished search clears it and runs sbSearch_Click once more
        /// with sbSearch as the sender.
        /// </summary>
        private SimpleButton lastSelectedTab;
        #endregion

        #region Public Properties        
        /// <summary>
        /// This is null while SearchVM is unset. It supplies the project when a replaced comment
        /// view model is rebuilt.
        /// </summary>
        private ProjectVM ProjectVM => this.SearchVM?.ProjectVM;

        /// <summary>
        /// The selection is read live from the list control on each access, so nothing is cached
        /// here.
        /// </summary>
        public List<ProjectMessageVM> SelectedItems => this.pmlcList.SelectedItems;
        #endregion

        #region Dependency Properties
        /// <summary>
        /// The change callback sets the new view model as ucProjectSearch's DataContext, so
        /// bindings inside that element follow SearchVM. Setting SearchVM to null also clears that
        /// DataContext.
        /// </summary>
        public static readonly DependencyProperty SearchVMProperty =
            DependencyProperty.Register("SearchVM", typeof(ProjectSearchVM), typeof(ProjectSearchControl),
                new PropertyMetadata((d, e) =>
                {
                    ProjectSearchControl psc = d as ProjectSearchControl;
                    psc.ucProjectSearch.DataContext = e.NewValue;
                }));
        public ProjectSearchVM SearchVM
        {
            get { return (ProjectSearchVM)GetValue(SearchVMProperty); }
            set { SetValue(SearchVMProperty, value); }
        }

        /// <summary>
        /// This is registered without a change callback, so setting it starts no action in this
        /// control.
        /// </summary>
        public static readonly DependencyProperty SignInVMProperty =
            DependencyProperty.Register("SignInVM", typeof(SignInVM), typeof(ProjectSearchControl));
        public SignInVM SignInVM
        {
            get { return (SignInVM)GetValue(SignInVMProperty); }
            set { SetValue(SignInVMProperty, value); }
        }
        #endregion

        #region Events
        /// <summary>
        /// The backing delegate for NewProjectCreated. It is only replaced through the
        /// CompareExchange loops below.
        /// </summary>
        private EventHandler<ProjectItemVM> newProjectCreatedHandler;

        public event EventHandler<ProjectItemVM> NewProjectCreated
        {
            // A lock-free subscribe. Delegates are immutable, so Combine builds a new one.
            // CompareExchange stores it only if the field still holds previous; otherwise it
            // returns the newer value and the loop retries with that value.
            add
            {
                EventHandler<ProjectItemVM> current = this.newProjectCreatedHandler;
                EventHandler<ProjectItemVM> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<ProjectItemVM>)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.newProjectCreatedHandler, combined, previous);
                }
                while (current != previous);
            }
            // A lock-free unsubscribe. Delegate.Remove returns the list unchanged when value isn't
            // subscribed, and returns null once the last handler is removed.
            remove
            {
                EventHandler<ProjectItemVM> current = this.newProjectCreatedHandler;
                EventHandler<ProjectItemVM> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<ProjectItemVM>)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.newProjectCreatedHandler, reduced, previous);
                }
                while (current != previous);
            }
        }
        #endregion

        #region Constructor
        public ProjectSearchControl()
        {
            InitializeComponent();

            // Layout changes made while the view is alive are applied immediately through the
            // layout option's subscription; the initial layout is applied on Loaded instead.
            MessageData.LayoutOption.Subscribe((s, e) => this.ApplyMessageLayoutOption(e));
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// This only acts when no layout has been applied yet. A change received through the
        /// subscription before loading is therefore kept, and a later Loaded (for example after the
        /// control is re-parented) does not reapply the layout.
        /// </summary>
        private void UcProjectSearch_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.currentLayoutOption == null)
            {
                this.ApplyMessageLayoutOption(MessageData.LayoutOption.Value);
            }
        }

        /// <summary>
        /// Example: the current layout is Split_Vertical and option is Single. Both panes become
        /// visible, the column comes from gMailSinglePage, and Single is recorded. The same option
        /// again returns at once. A value matching none of the three branches changes no
        /// visibility, but it is still recorded and passed to pmlcList.
        /// </summary>
        private void ApplyMessageLayoutOption(LayoutOption option)
        {
            if (this.currentLayoutOption == option)
                return;

            // Single shows both panes here. PmlcList_MailItemSelected then hides one of them
            // depending on whether a message is selected.
            if (option == LayoutOption.Single)
            {
                this.pmlcList.Visibility = System.Windows.Visibility.Visible;
                this.SetValueColumn(this.gMailSinglePage);
                this.mivcViewer.Visibility = System.Windows.Visibility.Visible;
            }
            else if (option == LayoutOption.Split_Horizontal)
            {
                this.pmlcList.Visibility = System.Windows.Visibility.Visible;
                this.mivcViewer.Visibility = System.Windows.Visibility.Visible;
                this.SetValueColumn(this.gMailHorizontalSplit);
            }
            else if (option == LayoutOption.Split_Vertical)
            {
                this.pmlcList.Visibility = System.Windows.Visibility.Visible;
                this.mivcViewer.Visibility = System.Windows.Visibility.Visible;
                this.SetValueColumn(this.gMailVerticalSplit);
            }

            this.currentLayoutOption = option;
            this.pmlcList.MessageLayoutOption = option;
        }

        /// <summary>
        /// Preview makes this run during tunnelling, before child elements see the click, so the
        /// mouse's XButton1 (back) button triggers HandleBackButton anywhere in the control.
        /// </summary>
        private void UcProjectSearch_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.XButton1)
                this.HandleBackButton();
        }

        private void PclcCommentList_RowDoubleClick(object sender, ProjectCommentVM commentVM)
            => this.ShowCommentEditWindow(commentVM);

        /// <summary>
        /// The dialog is centred on the owning window. Only a true result replaces the comment;
        /// false, or null from closing the dialog, leaves the list untouched.
        /// </summary>
        private void ShowCommentEditWindow(ProjectCommentVM commentVM)
        {
            var ucResult = new ProjectCommentEditWindow(Window.GetWindow(this).ToWindowPosition(WindowStartupLocation.CenterOwner), commentVM, null);
            var dialogResult = ucResult.ShowDialog();
            if (dialogResult == true)
                this.ReplaceSearchedCommentVM(ucResult.Comment);
        }

        /// <summary>
        /// This only acts while SearchVM.IsSearch is set. The match is found by ID and replaced at
        /// the same index by a new view model that keeps the old ItemVM, so the list raises a
        /// replace. No match means no change.
        /// </summary>
        private void ReplaceSearchedCommentVM(Types.Project.ProjectComment comment)
        {
            if (this.SearchVM.IsSearch)
            {
                var commentList = this.SearchVM.SearchCommentList;

                var commentVM = commentList.FirstOrDefault(i => i.Id == comment.ID);
                if (commentVM != null)
                    commentList[commentList.IndexOf(commentVM)] = new ProjectCommentVM(this.ProjectVM, commentVM.ItemVM, comment);
            }
        }

        /// <summary>
        /// In the Single layout, selecting a message hides the list and shows the viewer; a null
        /// selection does the reverse. Hidden keeps the pane's layout space. Other layouts leave
        /// visibility alone. Show is called every time, including with null.
        /// </summary>
        private void PmlcList_MailItemSelected(object sender, ProjectMessageVM messageVM)
        {
            var option = this.currentLayoutOption;
            if (option == LayoutOption.Single)
            {
                this.pmlcList.Visibility = messageVM == null ?
                    System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                this.mivcViewer.Visibility = messageVM == null ?
                    System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            }

            this.mivcViewer.Show(messageVM);
        }

        /// <summary>
        /// In the Single layout with the list showing, the viewer is hidden, so a double-click
        /// behaves like a selection and swaps the panes. A second double-click on the visible
        /// viewer opens a separate window.
        /// </summary>
        private async void PmlcList_MailItemDoubleClick(object sender, ProjectMessageVM messageVM)
        {
            var viewer = this.mivcViewer;
            // The double-clicked message is opened, not the viewer's, which may show none yet.
            if (viewer != null && viewer.Visibility == System.Windows.Visibility.Visible)
                await MailWindowExtensions.OpenNewWindow(Window.GetWindow(this), messageVM);
            else
                this.PmlcList_MailItemSelected(sender, messageVM);
        }

        private async void Comment_DeleteButtonClick(object sender, ProjectCommentVM commentVM)
        {
            // SearchVM is captured before the dialog and the await, so the list that gets updated
            // is the one present at click time.
            var searchVM = this.SearchVM;
            // Nothing is deleted unless the user explicitly answers yes; a closed dialog answers
            // no.
            bool? dialogResult = MessageUtils.Confirm(Window.GetWindow(this), "UIText.WarnMessageDelete".T());
            if (dialogResult == true)
            {
                await ProjectAPIHelper.DeleteProjectCommentAsync(commentVM.ItemVM, commentVM);
                    {
                        if (searchVM != null)
                        {
                            searchVM.SearchCommentList.Remove(searchVM.SearchCommentList.FirstOrDefault(i => i.Id == commentVM.Id));
                            searchVM.RaiseSearchCommentsChanged();
                        }
                    }
            }

            // The viewer reloads whatever the dialog answer was.
            if (this.mivcViewer != null)
            {
                this.mivcViewer.Reload();
            }
        }
        #endregion

        #region Search mails/comments
        /// <summary>
        /// The search uses the filter control's current Filters. The tab reset only runs after the
        /// awaited search completes.
        /// </summary>
        private async void MfleMailFilter_Search(object sender, EventArgs e)
        {
            await this.SearchVM.SearchAsync(this.mfleMailFilter.Filters);

            if (this.lastSelectedTab != null)
            {
                this.lastSelectedTab = null;
                this.sbSearch_Click(this.sbSearch, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Performs only the tab-reset half of the filter search.
        /// </summary>
        private async Task SearchComments()
        {
            if (this.lastSelectedTab != null)
            {
                this.lastSelectedTab = null;
                this.sbSearch_Click(this.sbSearch, new RoutedEventArgs());
            }
        }

        private async void TeSearchComment_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Marks the selected mails read (.Workbox's MenuMarkAsRead); an empty selection does nothing.
        /// </summary>
        private async void PmlcList_MarkAsReadButtonItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Task.WhenAll starts SetSeenAsync for every selected message at once and awaits them
            // all. If any of them fails, the await rethrows after the rest have finished.
            await Task.WhenAll(this.pmlcList.SelectedItems.Select(m => m.SetSeenAsync(true)));
        }
        #endregion
    }
}
