/*
 * Hosts a project's details with two tabs, mail and comments, switched by the sbMail and sbComment
 * toggle buttons. Button clicks and ResetView work to keep only one of the two checked, and
 * lastSelectedTab remembers the last clicked button so ResetTab can restore it. SelectMessage and
 * SelectComment switch to the matching tab before passing an id to its list. Size changes re-run
 * the layout of whichever tab is checked. Name and remark changes from the info panel are raised
 * again as this control's own events.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LanvaNo.Controls.Project {
    /// <summary>
    /// Interaction logic for ProjectItemControl.xaml
    /// </summary>
    public partial class ProjectItemControl {
        #region Properties

        /// <summary>
        /// Null whenever ProjectItemVM is not set.
        /// </summary>
        private ProjectVM ProjectVM => ProjectItemVM?.ProjectVM;

        /// <summary>
        /// Reads the selection from the mail list, whichever tab is showing.
        /// </summary>
        public List<ProjectMessageVM> SelectedItems => pmlcList.SelectedItems;

        #endregion


        #region Dependency Properties

        public ProjectItemVM ProjectItemVM {
            get => (ProjectItemVM)GetValue(ProjectItemVMProperty);
            set => SetValue(ProjectItemVMProperty, value);
        }


        public ProjectSearchVM SearchVM {
            get => (ProjectSearchVM)GetValue(SearchVMProperty);
            set => SetValue(SearchVMProperty, value);
        }
        /// <summary>
        /// Property-changed callback: every new SearchVM resets the mail filter list.
        /// </summary>
        private static void SearchVMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is ProjectItemControl control) {
                control.UpdateFilter();
            }
        }


        public SignInVM SignInVM {
            get => (SignInVM)GetValue(SignInVMProperty);
            set => SetValue(SignInVMProperty, value);
        }

        public string RegistrySuffix {
            get => (string)GetValue(RegistrySuffixProperty);
            set => SetValue(RegistrySuffixProperty, value);
        }

        #endregion


        #region Events

        /// <summary>
        /// Add and remove go straight to projectItemChangedHandler, which
        /// PicProjectInfo_NameChanged invokes.
        /// </summary>
        public event EventHandler<ProjectItem> ProjectNameChanged {
            add => projectItemChangedHandler += value;
            remove => projectItemChangedHandler -= value;
        }
        /// <summary>
        /// Backed by projectItemSelectedHandler, which PicProjectInfo_RemarkChanged invokes.
        /// </summary>
        public event EventHandler<ProjectItem> ProjectRemarkChanged {
            add => projectItemSelectedHandler += value;
            remove => projectItemSelectedHandler -= value;
        }

        #endregion


        #region Constructors

        public ProjectItemControl() {
            InitializeComponent();
            // The option event is static, so this layout refresh runs for every instance that has
            // been constructed.
            ProjectOption.OptionChanged += (_, e) => UpdateLayout(e);
        }

        #endregion


        #region Overridden Members


        #endregion


        #region UI Event Handlers

        private void UcProjectItem_Loaded(object sender, RoutedEventArgs e) {
            // Skipped in the designer, where ProjectOption.Instance is not read.
            if (!DesignerProperties.GetIsInDesignMode(this)) {
                UpdateLayout(ProjectOption.Instance.Layout);
            }
        }

        private void UcProjectItem_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            // XButton1 is the first extra mouse button, usually the back button.
            if (e.ChangedButton == MouseButton.XButton1) {
                CancelEditMode();
            }
        }


        #endregion


        #region Other Control Event Handlers

        private void PicProjectInfo_NameChanged(object sender, ProjectItem projectItem) {
            projectItemChangedHandler?.Invoke(sender, projectItem);
        }

        private void PicProjectInfo_RemarkChanged(object sender, ProjectItem projectItem) {
            projectItemSelectedHandler?.Invoke(sender, projectItem);
        }


        private void SimpleButton_Click(object sender, RoutedEventArgs e) {
            // Sender is null here if it is not a SimpleButton, and ResetTab then falls back to the
            // mail tab.
            lastSelectedTab = sender as SimpleButton;

            // Both flags are set in one pass, so exactly one button ends up checked.
            sbComment.IsChecked = sender == sbComment;
            sbMail.IsChecked = sender == sbMail;
        }

        private async void SbMail_Checked(object sender, RoutedEventArgs e) {
            await ResetView(sender);
        }

        private async void SbComment_Checked(object sender, RoutedEventArgs e) {
            await ResetView(sender);
        }
        #endregion


        #region Methods

        private void UpdateFilter() {
            // The project search holds no mail filters (it named a SearchVM.mail.filter that no
            // file holds), so the filter list gets an empty collection, never null.
            mfleMailFilter.Filters = new System.Collections.ObjectModel.ObservableCollection<MailFilter>();
        }

        /// <summary>
        /// Returns to the tab last chosen by a click, or to mail if none has been clicked.
        /// </summary>
        public void ResetTab() {
            ToggleTab(lastSelectedTab ?? sbMail);
        }

        private async Task ResetView(object sender) {
            // Waits 10 ms before reading IsChecked. If sbMail is found unchecked, sbComment is
            // checked and the method returns; sbComment's own Checked handler then runs ResetView
            // again and clears sbMail.
            await Task.Delay(10);
            if (sender == sbMail && sbMail.IsChecked == false) {
                sbComment.IsChecked = true;
                return;
            }
            if (sender == sbComment && sbComment.IsChecked == false) {
                sbMail.IsChecked = true;
                return;
            }


            // In this branch the sender is checked, so its partner is cleared to leave a single
            // tab.
            if (sender == sbComment && sbComment.IsChecked == true) {
                sbMail.IsChecked = false;
            }

            if (sender == sbMail && sbMail.IsChecked == true) {
                sbComment.IsChecked = false;
            }
        }

        public void CancelEditMode() {
            picProjectInfo.CancelEditMode();
        }

        public bool SelectMessage(int? projectMailId) {
            // Only an explicit false switches tabs; a null IsChecked leaves the tab as it is.
            if (sbMail.IsChecked == false) {
                ToggleTab(sbMail);
            }
            // A null id still switches to the mail tab but selects nothing and returns false.
            if (projectMailId == null) {
                return false;
            }
            return pmlcList.SelectMessage((int)projectMailId);
        }
        /// <summary>
        /// Works like SelectMessage, but for the comment tab and list.
        /// </summary>
        public bool SelectComment(int? projectCommentId) {
            if (sbComment.IsChecked == false) {
                ToggleTab(sbComment);
            }
            if (projectCommentId == null) {
                return false;
            }
            return pclcCommentList.SelectComment((int)projectCommentId);
        }
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e) {

            if (DesignerProperties.GetIsInDesignMode(this)) {
                return;
            }

            // Both tests are separate, so if both buttons are briefly checked, both layouts are
            // updated.
            if (sbMail.IsChecked == true) {
                UpdateMailLayout();
            }

            if (sbComment.IsChecked == true) {
                UpdateCommentLayout();
            }
        }


        #endregion
    }
}
