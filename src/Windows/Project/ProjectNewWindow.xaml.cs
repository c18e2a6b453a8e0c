/*
 * Creates a new project item in a folder picked from a folder tree and can move or copy a list of
 * messages into it. The constructor loads the tree, keeps the project's root folder as a fallback
 * target, and hides the message options when no messages are passed. On OK, the name is checked,
 * the target folder is resolved, the item is created asynchronously and exposed through
 * ProjectItemVM, and then the messages go to the save helper that matches their type. A name check
 * failure shows a message box and leaves the dialog open.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LanvaNo.Windows.Project;

public partial class ProjectNewWindow : BaseWindow
{
    private readonly List<MessageBaseVM> messageVMList;

    private ProjectFolderVM rootFolder;
    private ProjectVM projectVM;

    public ProjectItemVM ProjectItemVM { get; private set; }

    public ProjectNewWindow(ProjectVM projectVM, ProjectTreeBaseVM projectTreeBaseVM, List<MessageBaseVM> messageVMList, WindowPosition windowPosition)
    {
        InitializeComponent();
        windowPosition?.ApplyTo(this);

        // A null list becomes empty, so the later Any and First calls work without null checks.
        this.messageVMList = messageVMList ?? [];

        // The root folder is the target when neither an item nor the root is selected in the tree.
        rootFolder = projectVM.ProjectFolderVM;
        ptcFolders.ReloadTreeListByRootFolder(projectTreeBaseVM);

        this.projectVM = projectVM;

        ptcFolders.SetTreeDragDropManager(projectVM);

        if (!this.messageVMList.Any())
        {
            pmaocAddOption.Visibility = Visibility.Collapsed;
        }

        gteName.Focus();
    }

    private async void SbOK_Click(object sender, RoutedEventArgs e)
    {
        // The loading splash covers the whole handler, and the finally block hides it again even
        // when validation throws.
        manualLoadingDecorator.IsSplashScreenShown = true;

        try
        {
            // Refuses an empty or whitespace-only name (shown to the user), which skips creating the
            // item and leaves the dialog open.
            CheckProjectValidity();

            ProjectFolderVM projectFolderVM = GetSelectedFolderVM();

            string name = gteName.Text;
            ProjectFolder projectFolder = projectFolderVM.ProjectFolder;
            // When the chosen folder VM has no ProjectFolder, the new item gets a null folder id.
            ProjectItem projectItem = new ProjectItem(name, projectFolder?.ProjectFolderId);
            projectItem.CreatedDate = DateTime.Now;

            ProjectItemVM = await projectFolderVM.CreateNewItem(projectItem);

            if (messageVMList.Any())
            {
                bool moveMails = pmaocAddOption.IsMoveChecked;
                bool includeAttachments = pmaocAddOption.IsIncludeAttachmentsChecked;

                // The first message's type picks the helper, and Cast then converts every entry in
                // the list to that type.
                if (messageVMList.First() is ProjectMessageVM)
                {
                    await ProjectMessageSaveHelper.MoveOrCopyToProject(projectVM, ProjectItemVM,
                        messageVMList.Cast<ProjectMessageVM>().ToList(), moveMails, includeAttachments);
                }
                else if (messageVMList.First() is MailMessageVM)
                {
                    MailMessageSaveHelper.MoveOrCopyToProject(Application.Current.MainWindow, ProjectItemVM,
                        messageVMList.Cast<MailMessageVM>(), moveMails, includeAttachments);
                }

                pmaocAddOption.ResetCheck();
            }

            DialogResult = true;
        }
        catch (InputInvalidException ex)
        {
            ex.MsgBox();
        }
        finally
        {
            manualLoadingDecorator.IsSplashScreenShown = false;
        }
    }

    private void CheckProjectValidity()
    {
        if (string.IsNullOrWhiteSpace(gteName.Text))
        {
            throw new InputInvalidException(Resource.Warning_InvalidProjectName);
        }
    }

    private ProjectFolderVM GetSelectedFolderVM()
    {
        // A selected item places the new item beside it in its parent folder, while a selected
        // root is used directly.
        if (ptcFolders.IsItemSelected())
        {
            return ptcFolders.GetSelectedItem().ParentFolder;
        }
        else if (ptcFolders.IsRootSelected())
        {
            return ptcFolders.GetSelectedItem() as ProjectFolderVM;
        }
        return rootFolder;
    }

    private void SbCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
