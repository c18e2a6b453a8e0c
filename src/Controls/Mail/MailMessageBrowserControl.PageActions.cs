/*
 * Handles requests that arrive from the message web view as ApiParams. Most handlers parse the
 * first parameter as a JSON request object, look up the target message view model in currentData
 * by its message id, and, if found, queue the work through RunUserAction. Every handler returns
 * ApiResult.Success at once, whether or not a target was found or the queued work later succeeds.
 * The attachment and card handlers share their lookup helpers, and both RunUserAction overloads
 * end in RunAtomicSingleTask. The print handlers raise events instead of queuing work.
 */
using DevExpress.Mail;
using Ical.Net;
using Jaldevo.App;
using Jaldevo.App.SignalR;
using Jaldevo.App.Web;
using Jaldevo.Common.Types;
using Jaldevo.Core.Types;
using LanvaNo.Aspects;
using LanvaNo.Calendar;
using LanvaNo.Controls.Calendar;
using LanvaNo.CrossClient;
using LanvaNo.Helper;
using LanvaNo.Model;
using LanvaNo.Model.Mail;
using LanvaNo.MSGraph;
using LanvaNo.Types.Calendar;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModelValues;
using LanvaNo.Windows;
using LanvaNo.Windows.Calendar;
using LanvaNo.Windows.Mail;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
  public partial class MailMessageBrowserControl : MailMessageBrowserControlBase
  {
    /// <summary>
    /// Does nothing beyond returning success when FindCreateCardSet finds no message.
    /// </summary>
    private ApiResult CreateCargoCard(ApiParams param)
    {
      (MessageBaseVM, string)? set = this.FindCreateCardSet(param);
      if (set.HasValue)
      {
        this.RunUserAction(() => this.CreateCargoCardAsync(set.Value.Item1, set.Value.Item2));
      }
      return ApiResult.Success();
    }

    private ApiResult CreateTcCard(ApiParams param)
    {
      (MessageBaseVM, string)? set = this.FindCreateCardSet(param);
      if (set.HasValue)
      {
        this.RunUserAction(() => this.CreateTcCardAsync(set.Value.Item1, set.Value.Item2));
      }
      return ApiResult.Success();
    }

    /// <summary>
    /// Returns null when no data is loaded or the message id matches no message. The cargo id is
    /// passed through unchecked, so a null or empty id still yields a result.
    /// </summary>
    private (MessageBaseVM, string)? FindCreateCardSet(ApiParams param)
    {
      MessageCreateCardRequestObj cardRequestObj = param.ParseFirstAsJson<MessageCreateCardRequestObj>();
      MessageBaseVM emessageVm = this.currentData == null ? null : MailMessageBrowserControlBase.FindEMessageVM(this.currentData, cardRequestObj.MessageId);
      if (emessageVm == null)
        return null;
      return (emessageVm, cardRequestObj.CargoId);
    }

    /// <summary>
    /// The status is copied into a local before the lookup, so the queued closure captures that
    /// value rather than the request object.
    /// </summary>
    private ApiResult ReplySchedule(ApiParams param)
    {
      MessageReplyScheduleRequestObj requestObj = param.ParseFirstAsJson<MessageReplyScheduleRequestObj>();
      var status = requestObj.Status;
      MessageBaseVM messageVM = this.currentData == null ? null : MailMessageBrowserControlBase.FindEMessageVM(this.currentData, requestObj.MessageId);
      if (messageVM != null)
      {
        this.RunUserAction(() => this.ReplyScheduleAsync(messageVM, status));
      }
      return ApiResult.Success();
    }

    /// <summary>
    /// OpenAttachment, OpenAttachmentWith and SaveAttachment differ only in the action queued once
    /// the attachment is resolved.
    /// </summary>
    private ApiResult OpenAttachment(ApiParams param)
    {
      (MessageBaseVM vm, MailAttachment)? attachmentSet = this.FindAttachmentSet(param);
      if (attachmentSet.HasValue)
      {
        this.RunUserAction(() => OpenAttachmentAsync(attachmentSet.Value.vm, attachmentSet.Value.Item2));
      }
      return ApiResult.Success();
    }

    private ApiResult OpenAttachmentWith(ApiParams param)
    {
      (MessageBaseVM vm, MailAttachment)? attachmentSet = this.FindAttachmentSet(param);
      if (attachmentSet.HasValue)
      {
        this.RunUserAction(() => OpenAttachmentWithAsync(attachmentSet.Value.vm, attachmentSet.Value.Item2));
      }
      return ApiResult.Success();
    }

    private ApiResult SaveAttachment(ApiParams param)
    {
      (MessageBaseVM vm, MailAttachment)? attachmentSet = this.FindAttachmentSet(param);
      if (attachmentSet.HasValue)
      {
        this.RunUserAction(() => SaveAttachmentToFile(attachmentSet.Value.vm, attachmentSet.Value.Item2));
      }
      return ApiResult.Success();
    }

    /// <summary>
    /// Resolves the attachment in three steps: the message view model, then its MIME body's
    /// attachment list, then the entry at the requested index. A miss at any step returns null, so
    /// callers need only one HasValue check.
    /// </summary>
    private (MessageBaseVM vm, MailAttachment)? FindAttachmentSet(ApiParams param)
    {
      MessageAttachmentRequestObj attachmentRequestObj = param.ParseFirstAsJson<MessageAttachmentRequestObj>();
      MessageBaseVM emessageVm = this.currentData == null ? null : MailMessageBrowserControlBase.FindEMessageVM(this.currentData, attachmentRequestObj.MessageId);
      if (emessageVm == null)
        return null;
      MailMessageBody mimeMessage = emessageVm.Message.ToMimeMessageBody();
      List<MailAttachment> attachments = mimeMessage == null ? null : mimeMessage.Attachments();
      if (attachments == null)
        return null;
      // ElementAtOrDefault yields null for an index outside the list, negative included. For
      // example, index 3 on a two-item list returns null instead of throwing.
      MailAttachment mailAttachment = attachments.ElementAtOrDefault(attachmentRequestObj.AttachmentIndex);
      if (mailAttachment == null)
        return null;
      return (emessageVm, mailAttachment);
    }

    /// <summary>
    /// Each call saves into a new folder under the Attachments cache, named after the current tick
    /// count, so attachments with the same name are not overwritten.
    /// </summary>
    private static async Task<string> SaveAttachmentToTempFile(MailAttachment attachment)
    {
      long getTime = DateTime.Now.Ticks;
      string tempDir = Path.Combine(PlatformHelper.GetCachePath("Attachments"), getTime.ToString());
      if (!Directory.Exists(tempDir))
        Directory.CreateDirectory(tempDir);
      // Path.GetFileName strips directory parts from the attachment name, so a name such as
      // "a/b.txt" is reduced to "b.txt".
      string filePath = Path.GetFullPath(Path.Combine(tempDir, Path.GetFileName(attachment.Name)));
      // Rejects names that still resolve outside the temp folder. A name of ".." survives
      // GetFileName, but its full path becomes the cache folder itself, so its directory name
      // differs and the IOException is thrown. An empty name fails the same way.
      if (!string.Equals(Path.GetDirectoryName(filePath), Path.GetFullPath(tempDir), StringComparison.OrdinalIgnoreCase))
        throw new IOException("The attachment name does not denote a file.");
      return await attachment.SaveAttachmentAsTaskAfterParentDirHasCreated(filePath);
    }

    private ApiResult CopyText(ApiParams param)
    {
      MessageCopyTextRequestObj body = param.ParseFirstAsJson<MessageCopyTextRequestObj>();
      this.RunUserAction(() => CopyTextToClipboard(body));
      return ApiResult.Success();
    }

    private ApiResult SaveImageAs(ApiParams param)
    {
      MessageSaveImageRequestObj body = param.ParseFirstAsJson<MessageSaveImageRequestObj>();
      this.RunUserAction(() => SaveImageToFile(body));
      return ApiResult.Success();
    }

    private ApiResult OpenLink(ApiParams param)
    {
      MessageOpenLinkRequestObj requestObj = param.ParseFirstAsJson<MessageOpenLinkRequestObj>();
      string linkUrl = requestObj.Url;
      // Null, empty or whitespace-only URLs are ignored, and no action is queued.
      if (linkUrl != null && !string.IsNullOrWhiteSpace(linkUrl))
      {
        this.RunUserAction(() =>
        {
          // The URL goes as the only argument of a named invocation dispatched through the entity
          // container.
          return this.TryDispatchInvocationEntityContainer(new EntityContainerInvocation("OpenLinkWithRemoteClientAsync", this, (object) linkUrl));
        });
      }
      return ApiResult.Success();
    }

    private ApiResult ReloadFromError()
    {
      // Does nothing when no reload callback is set.
      this.reloadFromError?.Invoke();
      return ApiResult.Success();
    }

    private ApiResult PrintReady()
    {
      MailMessageBrowserControl.RefreshData currentData = this.currentData;
      // The flag stays null when no data is loaded, so the scroll-completed event fires only when
      // data exists and its main web view has scrolled to the end.
      bool? flag = currentData != null ? new bool?(this.IsScrollOver(currentData.MainWebView)) : null;
      if (flag.HasValue && flag.Value)
      {
        // The handler is copied to a local so it cannot change between the null check and the
        // call.
        EventHandler tkvEventHandler = this.PrintPreviewScrollCompleted;
        if (tkvEventHandler != null)
          tkvEventHandler(Window.GetWindow(this), EventArgs.Empty);
      }
      return ApiResult.Success();
    }

    private ApiResult PrintCompleted()
    {
      if (this.PrintPreviewCompleted != null)
        this.PrintPreviewCompleted((object) this, EventArgs.Empty);
      return ApiResult.Success();
    }

    private MessageBaseVM FindMessageVM(ApiParams param)
    {
      MessageIdRequestObj messageIdRequestObj = param.ParseFirstAsJson<MessageIdRequestObj>();
      return this.currentData == null ? (MessageBaseVM) null : MailMessageBrowserControlBase.FindEMessageVM(this.currentData, messageIdRequestObj.MessageId);
    }

    /// <summary>
    /// Async void: the handler that calls this does not wait for it and has already returned its
    /// ApiResult. The web view is clicked before the action is passed to RunAtomicSingleTask.
    /// </summary>
    private async void RunUserAction(Func<Task> action)
    {
      this.ClickThisWebview();
      await this.RunAtomicSingleTask(action);
    }

    /// <summary>
    /// Adapts a synchronous action to the task-based overload by running it inline and returning a
    /// completed task, so both kinds go through the same click-then-run path.
    /// </summary>
    private void RunUserAction(Action action)
    {
      this.RunUserAction(() =>
      {
        action();
        return Task.CompletedTask;
      });
    }
  }
}
