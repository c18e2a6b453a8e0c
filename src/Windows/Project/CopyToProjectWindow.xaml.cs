/*
 * Lets the user pick a project folder from a tree and copies or moves a list of messages into it.
 * The constructor binds the tree to the given project's items and positions the window. The OK
 * handler sets a busy flag, shows a loading indicator and awaits SaveMessagesAsync, which picks
 * one of three copy operations by the type of the first message. While the flag is set, closing
 * the window is cancelled and Cancel does nothing. A newly created project is expanded to in the
 * tree, with an alert if that fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LanvaNo.Controls;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;

namespace LanvaNo.Windows.Project
{
    public partial class CopyToProjectWindow
    {
        private readonly List<ViewModel.MessageBaseVM> messageVMList;

        private readonly ProjectVM projectVM;

        /// <summary>
        /// Set and cleared only in SbOK_Click; it blocks a second OK click and blocks closing or
        /// cancelling while a save runs.
        /// </summary>
        private bool isAddingMails;

        public CopyToProjectWindow(ProjectVM projectVM, List<ViewModel.MessageBaseVM> messageVMList,
            Jaldevo.App.Windows.WindowPosition windowPosition)
        {
            this.projectVM = projectVM ?? throw new ArgumentNullException(nameof(projectVM));
            this.messageVMList = messageVMList;

            InitializeComponent();
            ptcFolders.DataContext = projectVM;
            ptcFolders.ItemsSource = projectVM.ProjectItemVMs;
            windowPosition.ApplyTo(this);
        }

        private async void SbOK_Click(object sender, RoutedEventArgs e)
        {
            if (isAddingMails)
            {
                return;
            }

            isAddingMails = true;
            manualLoadingDecorator.IsSplashLoadingIndicatorVisible = true;

            bool result;
            try
            {
                result = await SaveMessagesAsync();
            }
            catch (InputInvalidException ex)
            {
                // Nothing picked (or a project the user may not change): told, and the window stays.
                ex.MsgBox();
                return;
            }
            finally
            {
                // Runs after success, after the caught exception and after any other exception, so
                // the window never stays locked.
                isAddingMails = false;
                manualLoadingDecorator.IsSplashLoadingIndicatorVisible = false;
            }

            // Reached only when no InputInvalidException was thrown; false here comes from a list
            // whose first element matched no branch, which closes the dialog without copying.
            DialogResult = result;
        }

        private async Task<bool> SaveMessagesAsync()
        {
            ProjectItemVM projectFolderVM = GetSelectedProjectItemVM();
            // A missing selection throws from GetSelectedProjectItemVM and a non-editable folder
            // throws here; both end in the same message shown by SbOK_Click.
            if (!projectFolderVM.CanEdit)
            {
                throw new InputInvalidException("선택된 항목이 없습니다.");
            }

            // Checking the move option turns off subproject copying, since copyChildProject is its
            // negation.
            bool copyChildProject = !pmaocAddOption.IsMoveChecked;
            bool copyAttachmentFile = pmaocAddOption.IsIncludeAttachmentsChecked;

            // The first element decides the kind for the whole list; an empty list gives null, so
            // every type test fails and the method returns false.
            if (messageVMList.FirstOrDefault() is ProjectMessageVM)
            {
                await projectVM.MoveMessagesToFolderAsync(projectFolderVM,
                    messageVMList.Cast<ProjectMessageVM>().ToList(), copyChildProject,
                    copyAttachmentFile);
            }
            else if (messageVMList.FirstOrDefault() is MailMessageVM)
            {
                await App.GlobalVM.MailVM.CopyMessageToProjectFolderAsync(projectFolderVM,
                    messageVMList.Cast<MailMessageVM>(), copyChildProject, copyAttachmentFile);
            }
            else if ((object)messageVMList.FirstOrDefault() is CirculationMessageVM)
            {
                // Circulation messages are kept from the circulation's own data (they are in no
                // mail account), and the subproject option is not passed.
                await projectVM.AddCirculationMessagesAsync(projectFolderVM,
                    messageVMList.Cast<CirculationMessageVM>().ToList(), copyAttachmentFile);
            }
            else
            {
                return false;
            }

            // Option settings are stored only after one of the three operations finished without
            // throwing.
            pmaocAddOption.SaveSettings();
            return true;
        }

        private void BwCopyToProject_Closing(object sender, CancelEventArgs e)
        {
            if (isAddingMails)
            {
                // Cancelling the Closing event keeps the window open until the finally block
                // clears the flag.
                e.Cancel = true;
            }
        }

        private ProjectItemVM GetSelectedProjectItemVM()
        {
            if (ptcFolders.SelectedItem is not null)
            {
                return (ProjectItemVM)ptcFolders.SelectedItem;
            }

            throw new InputInvalidException("선택된 항목이 없습니다.");
        }

        private void SbCancel_Click(object sender, RoutedEventArgs e)
        {
            if (!isAddingMails)
            {
                DialogResult = false;
            }
        }

        private void SbNewProject_Click(object sender, RoutedEventArgs e)
        {
            ptcFolders.CreateNewProject();
        }

        private async void PtcFolders_NewProjectCreated(object sender, ProjectItemVM projectItemVM)
        {
            // Returns when the tree could expand down the new item's path list; otherwise the user
            // is alerted.
            if (await ptcFolders.ExpandProjectItemVMToPath(projectItemVM.GetPathList()))
            {
                return;
            }

            Alert("선택한 폴더로 이동할 수 없습니다.");
        }
    }
}
