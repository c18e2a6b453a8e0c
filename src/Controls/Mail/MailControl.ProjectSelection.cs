using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.RichEdit;
using DevExpress.Xpf.Scheduling;
using Microsoft.Win32;
using LanvaNo.Controls.Project;
using LanvaNo.Converters.Mail;
using LanvaNo.Converters.Project;
using LanvaNo.Converters.Social_Chat;
using LanvaNo.DataServices;
using LanvaNo.DataServices.Mail;
using LanvaNo.Network;
using LanvaNo.Resources;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using LanvaNo.Types.Social_Chat;
using LanvaNo.Uc;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using LanvaNo.ViewModel.Social_Chat;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Project;
using LanvaNo.Windows.Social_Chat;
using JaldevoApp.Controls;
using JaldevoApp.Dialogs;
using JaldevoCore;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Timer = System.Timers.Timer;
#nullable disable

namespace LanvaNo.Controls.Mail
{
  /// <summary>
  /// MailControl.xaml에 대한 상호 작용 논리
  /// </summary>
  public partial class MailControl : UserControl
  {
    #region event handler (메일 트리)

    /// <summary>
    /// 메일 폴더에 프로젝트 아이템 드롭하므로 메일 및 첨부파일 메일보관함으로 이동
    /// </summary>
    /// <param name="projectId"></param>
    /// <param name="mailGuid"></param>
    /// <param name="mailSubject"></param>
    private async Task projectTreeControl_onItemDroppedToMailFolder(
      int projectId,
      string mailGuid,
      string mailSubject)
    {
      // If the project is already current, only scrolling is needed; otherwise wait for the tree
      // to load and select it.
      ProjectItemVM? project = this.DataContext as ProjectItemVM;
      if (project != null && project.projectId == projectId)
        this.projectTreeControl.ScrollToSelectedItem();
      else if (!await this.projectTreeControl.WaitDone(projectId, null))
      {
        this.OnAsyncError(NResource.MailControl_ProjectItemNotFound);
        return;
      }
      // DataContext is read again because the await above may have switched the selected project;
      // the attachment is converted only when the requested project is the one now shown.
      ProjectItemVM? projectItemVm = this.DataContext as ProjectItemVM;
      if (projectItemVm != null && projectItemVm.projectId == projectId)
        await this.pcProjectControl.ConvertMessageToProjectAttachFile(mailGuid, mailSubject);
    }

    /// <summary>
    /// 프로젝트 아이템을 드래그 앤 드롭으로 메일 폴더로 이동해회 작업 폴더에 이동된 메일 및 첨부파일 전달
    /// </summary>
    /// <param name="folderVM"></param>
    /// <param name="messageId"></param>
    private async Task projectTreeControl_onItemDroppedToMailFolder(MailFolderVM folderVM, string messageId)
    {
      // The folder must be selected and its mail list loaded before the message can be found in
      // it.
      await this.mailAccountTreeControl.SelectedMailFolder(folderVM);
      this.mvcMailListAndViewerControl.SelectedMail(messageId);
    }

    /// <summary>
    /// 다른 컨텍스트에서 프로젝트 단일 댓글 선택 이벤트(프로젝트 목록의 댓글 등)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="comment"></param>
    /// <param name="projectId"></param>
    private async Task ProjectItemCommentTable_SomeSelected(
      ProjectCommentTable sender,
      ProjectComment? comment,
      int projectId)
    {
      ProjectItemVM? project = this.DataContext as ProjectItemVM;
      if (project != null && project.projectId == projectId)
      {
        this.projectTreeControl.ScrollToSelectedItem();
        // A null comment clears the selection instead of choosing a message.
        this.pcProjectControl.picItem.SelectComment(comment == null ? new int?() : new int?(comment.messageId));
        return;
      }
      // When the project is not yet current, the comment can only be selected after the tree has
      // loaded it, so the selection is deferred to this callback. It checks the DataContext again
      // because another project may have been selected by the time it runs.
      EventHandler<string?> newDialogCallback = (dialogSender, message) =>
      {
        if (this.DataContext is ProjectItemVM dataContext && dataContext.projectId == projectId)
          this.pcProjectControl.picItem.SelectComment(comment == null ? new int?() : new int?(comment.messageId));
      };
      // A false result means the project was not found in the tree, so the callback's selection
      // does not happen and an error is reported instead.
      if (!await this.projectTreeControl.WaitDone(projectId, newDialogCallback))
        this.OnAsyncError(NResource.MailControl_ProjectItemNotFound);
    }

    /// <summary>
    /// 다른 컨텍스트에서 프로젝트 단일 업무 선택 이벤트(프로젝트 목록의 업무 등)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="header"></param>
    /// <param name="projectId"></param>
    private async Task ProjectItemReportTable_SomeSelected(
      ProjectReportTable sender,
      ProjectMessageHeader? header,
      int projectId)
    {
      ProjectItemVM? project = this.DataContext as ProjectItemVM;
      if (project != null && project.projectId == projectId)
      {
        this.projectTreeControl.ScrollToSelectedItem();
        this.pcProjectControl.picItem.SelectMessageReport(header == null ? new int?() : new int?(header.messageId));
        return;
      }
      // Same deferral as for comments: the report is selected only once the tree has loaded the
      // project, and only if that project is still the DataContext when the callback runs.
      EventHandler<string?> newDialogCallback = (dialogSender, message) =>
      {
        if (this.DataContext is ProjectItemVM dataContext && dataContext.projectId == projectId)
          this.pcProjectControl.picItem.SelectMessageReport(header == null ? new int?() : new int?(header.messageId));
      };
      if (!await this.projectTreeControl.WaitDone(projectId, newDialogCallback))
        this.OnAsyncError(NResource.MailControl_ProjectItemNotFound);
    }

    /// <summary>
    /// 프로젝트 트리에서 해당 프로젝트가 선택될 때까지 대기
    /// </summary>
    /// <param name="projectId"></param>
    /// <returns></returns>
    private async Task<bool> CheckProjectExists(int projectId)
    {
      return await this.projectTreeControl.WaitDone(projectId, null);
    }

    /// <summary>
    /// 조작 또는 선택이 이루어질 때까지 최대 횟수만큼 주기적으로 확인
    /// </summary>
    /// <param name="isManipulated"></param>
    /// <param name="select"></param>
    /// <param name="maxCount"></param>
    private static async Task PollSelection(Func<bool> isManipulated, Func<bool> select, int maxCount)
    {
      // Waits at most maxCount × 100 ms, so a maxCount of 50 gives about 5 seconds. A maxCount of
      // zero or less returns at once without calling either function.
      for (int pollCount = 0; pollCount < maxCount; ++pollCount)
      {
        await Task.Delay(100);
        // The user's own action wins, since select() is not called once isManipulated() returns
        // true. Polling stops at the first true result, and running out of attempts is not
        // reported.
        if (isManipulated() || select())
          break;
      }
    }

    #endregion
  }
}
