/*
 * Gathers the mail browser's message actions. It saves a schedule event, sends a reply form, and
 * passes body, memo, status and attachment actions on to editMemo, runMessageAction, showBody,
 * updateBody, openAttachment, saveAttachment, copyAttachment and replySchedule. An attachment set
 * is a nullable tuple of message and attachment, and callers must pass one with a value.
 * Attachments are downloaded to a temporary file and then opened by the system or a main-window
 * method, or saved through a save dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanvaNo.Core.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Schedule;
using Jaldevo.File.Services;
using LanvaNo.Services;
using LanvaNo.Windows;
using LanvaNo.Types.Mail;

namespace LanvaNo.Controls.Mail;

public partial class MailMessageBrowserControl : BrowserControlBase
{
    /// <summary>
    /// Errors while saving the schedule event are logged and not rethrown, so the returned task
    /// completes normally.
    /// </summary>
    async Task SaveScheduleEventAsync(MessageBaseVM message, MailSchedule schedule)
    {
        try
        {
            var svm = new ScheduleEventVM(message.CastTo<MailMessage>());
            svm.schedule = schedule;
            await svm.Save();
        }
        catch (Exception ex) { ex.Log(); }
    }

    async Task<bool> SendMessageAsync(MessageBaseVM message, MailSchedule schedule, IEnumerable<MailAccount> onlineAccounts, MailAccount ownerAccount, MailWriteStatus status)
    {
        // Builds a reply form and gives it an HTML provider that returns the form's own HTML. It
        // then runs the send action with the schedule and status, and returns what the send window
        // service reports when the form is shown.
        var sendVM = message.CastTo<MailMessage>().CreateReplyForm(onlineAccounts, ownerAccount);
        Task<string> GetSendResultAsync() => Task.FromResult(sendVM.GetHtml());
        sendVM.htmlProvider = GetSendResultAsync;
        await sendVM.SendActionCore(message, schedule, status);
        return await MainWindow.Instance.sendWindowService.ShowAsync(sendVM);
    }

    Task InvokeMessageTaskAsync(MessageBaseVM messageVM)
    {
        return editMemo(messageVM);
    }

    void InvokeMessageAction(MessageBaseVM messageVM)
    {
        runMessageAction(messageVM);
    }

    void DisplayBody(MessageBaseVM messageVM, MailBodyInfo body)
    {
        showBody(messageVM, body.height.GetValueOrDefault());
    }

    void ApplyBodyUpdate(MessageBaseVM messageVM, MailBodyInfo body)
    {
        updateBody(messageVM, body.height);
    }

    /// <summary>
    /// set must have a value, because .Value on a null set throws InvalidOperationException.
    /// </summary>
    Task RunAttachmentSetAsync((MessageBaseVM, MailAttachment)? set)
    {
        return openAttachment(set.Value.Item1, set.Value.Item2);
    }

    Task RunAttachmentSetTaskAsync((MessageBaseVM, MailAttachment)? set)
    {
        return saveAttachment(set.Value.Item1, set.Value.Item2);
    }

    Task RunAttachmentSetCopyAsync((MessageBaseVM, MailAttachment)? set)
    {
        return copyAttachment(set.Value.Item1, set.Value.Item2);
    }

    Task RunStatusTaskAsync(MessageBaseVM messageVM, MailWriteStatus status)
    {
        return replySchedule(messageVM, status);
    }

    async Task OpenAttachmentAsync((MessageBaseVM, MailAttachment)? attachmentSet)
    {
        // A null path from the download means there is nothing to open.
        var filePath = await attachmentSet.Value.Item2.DownloadToTempAsync();
        if (filePath is null) return;
        // A file with no extension is opened as a message file in the main window. Any other file
        // is started by the system with true as the third argument, where ReadAttachmentAsync
        // passes false.
        if (Path.GetExtension(filePath).ToLower() == "")
        {
            var mainWindow = MainWindow.Instance;
            if (mainWindow is null) return;
            await mainWindow.OpenMessageFileAsync(filePath);
        }
        else
        {
            WindowsProcessCreator.Start(filePath, "", true);
        }
    }

    async Task ReadAttachmentAsync((MessageBaseVM, MailAttachment)? attachmentSet)
    {
        var filePath = await attachmentSet.Value.Item2.DownloadToTempAsync();
        if (filePath != null)
            WindowsProcessCreator.Start(filePath, "", false);
    }

    /// <summary>
    /// With a filter present, FilterIndex 2 selects its second entry; with none it is 1. The dialog
    /// is disposed whether or not the user saves.
    /// </summary>
    void SaveAttachmentAs((MessageBaseVM, MailAttachment)? attachmentSet)
    {
        var attachment = attachmentSet.Value.Item2;
        var filter = attachment.GetSaveFilter();
        var sfd = new SaveFileDialog();
        sfd.FileName = attachment.FileName;
        sfd.Filter = filter;
        sfd.Title = attachment.FileName;
        sfd.FilterIndex = string.IsNullOrEmpty(filter) ? 1 : 2;
        try
        {
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                attachment.SaveToLocal(sfd.FileName);
            }
        }
        finally
        {
            sfd?.Dispose();
        }
    }

    void WriteAttachmentFile(MailAttachment attachment, string filePath)
    {
        // The target folder is created first. CreateDirectory does nothing when the folder already
        // exists.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        attachment.SaveToLocal(filePath);
    }

    void CopyBodyText(MailBodyInfo body)
    {
        DialogHelper.PrintMailMessageBodyAsync(body.html);
    }

    void CopyBodyToClipboard(MailBodyInfo body)
    {
        Clipboard.SetText(body.text);
    }

    async Task OpenLinkAsync(string linkUrl)
    {
        await WindowsProcessCreator.StartProcess(linkUrl);
    }
}
