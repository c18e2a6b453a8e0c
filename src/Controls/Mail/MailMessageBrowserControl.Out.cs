/*
 * Acts on the mail message that the control shows: it adds the message's event to the calendar,
 * answers meeting invitations, starts replies, opens, saves and prints attachments and bodies,
 * launches links, and builds a JSON context of the message and its card. The methods share the
 * partial class's fields (message, messageVM, schedule, body, onlineAccounts, ownerAccount), so
 * these must be set before any call. Most methods hand the real work to helper classes and only
 * pick arguments for them. The card methods build plain response objects that are serialized
 * together in GetMessageContext.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Web;
using System.Net.Mail;
using System.IO;
using DevExpress.Mvvm.Native;
using System.Windows.Controls;
using Jaldevo.Core;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.Windows;

namespace LanvaNo.Controls.Mail;
/// <summary>Members moved out of .ReplyForward and .Cards that nothing calls, on types no file holds; out of the build.</summary>
public partial class MailMessageBrowserControl
{
    private async Task AddScheduleItemToCalendar()
    {
        try
        {
            var toVm = ScheduleEventVM.FromMailMessage(message.MailMessage);
            toVm.UpdateDialogParameters(schedule);
            await EditScheduleDialog.ShowDialogToAdd(toVm);
        }
        catch (Exception ex)
        {
            // A failure in building or showing the dialog is reported here with the method and
            // class names and is not rethrown, so the returned task still completes normally.
            Commons.ErrorMessage(ex, "AddScheduleItemToCalendar", "MailMessageBrowserControl");
        }
    }

    private async Task<bool> RespondToMeetingInvitation(bool tentative)
    {
        var sendVM = EmailSendVM.NewSendingScheduleMessage(message.MailMessage, onlineAccounts, ownerAccount);
        // The callback returns the send VM's own owner address, so the account used is the one the
        // VM was built with.
        sendVM.OwnerAccountCallback = () => Task.FromResult(sendVM.OwnerAccountEmail);
        // The reply is filled into sendVM before the dialog opens, so the dialog shows it; the
        // method returns the dialog's bool result.
        await MailMessageVM.ReplyScheduleAcceptTentative(sendVM, message, schedule, tentative);
        return await SendMessageSelectAccountControl.ShowDialog(MainWindow.Instance.DialogContainer, sendVM);
    }

    private void ReplyMessage()
    {
        // GetValueOrDefault turns a missing count into 0 here, while ReplyAllMessage passes the
        // nullable count unchanged.
        ReplyMessage(messageVM, TopMessageHelper.GetForwardReplyCount(body).GetValueOrDefault());
    }

    private void ReplyAllMessage()
    {
        ReplyAllMessage(messageVM, TopMessageHelper.GetForwardReplyCount(body));
    }

    private Task OpenAttachmentItem((string, MailAttachment)? set)
    {
        // The tuple's first item and the attachment are passed on as they are; a null set throws
        // InvalidOperationException at .Value before anything opens.
        return OpenAttachmentAsync(set.Value.Item1, set.Value.Item2);
    }

    private Task SaveAttachmentItem((string, MailAttachment)? set)
    {
        return SaveAttachmentAsync(set.Value.Item1, set.Value.Item2);
    }

    private Task PreviewAttachmentItem((string, MailAttachment)? set)
    {
        return PreviewAttachmentAsync(set.Value.Item1, set.Value.Item2);
    }

    private async Task DeleteMessage(MessageBaseVM messageVM, EmailStatus status)
    {
        await MailMessageActions.DeleteMessage(this, messageVM, status);
    }

    private async Task OpenAttachment((string, MailAttachment)? attachmentSet)
    {
        var filePath = await attachmentSet.Value.Item2.OpenFilePath();
        // A null path means no file was produced, so nothing is opened.
        if (filePath == null)
        {
            return;
        }
        // The extension is lower-cased first, so "A.PDF" and "a.pdf" compare the same; matching
        // files open inside the main window, and all others go to the system through
        // ExecuteProcess.
        if (Path.GetExtension(filePath).ToLower() == "EXTENSION_PLACEHOLDER")
        {
            var mainWindow = MainWindow.Instance;
            // Without a main window instance the file is silently not opened.
            if (mainWindow == null)
            {
                return;
            }
            await mainWindow.OpenAttachmentFile(filePath);
        }
        else
        {
            CommandActions.ExecuteProcess(filePath, "", true);
        }
    }

    private async Task ShowAttachmentInFolder((string, MailAttachment)? attachmentSet)
    {
        var filePath = await attachmentSet.Value.Item2.OpenFilePath();
        if (filePath != null)
        {
            // The file path is appended straight after the argument text, with no quoting added.
            CommandActions.ExecuteProcess("PROGRAM_PLACEHOLDER", string.Format("ARGUMENTS_PLACEHOLDER{0}", filePath), false);
        }
    }

    private void SaveAttachment((string, MailAttachment)? attachmentSet)
    {
        var attachment = attachmentSet.Value.Item2;
        var fileName = attachment.GetFileName();
        using (var dlg = new System.Windows.Forms.SaveFileDialog
        {
            Title = attachment.FileName,
            FileName = fileName,
            Filter = attachment.AttachmentFilter(),
            FilterIndex = Path.HasExtension(fileName) ? 1 : 2
        })
        {
            // Only OK writes the file; on cancel nothing is saved. The using block disposes the
            // dialog either way.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                attachment.SaveInFile(dlg.FileName);
            }
        }
    }

    private void SaveAttachmentFile(MailAttachment attachment, string filePath)
    {
        // CreateDirectory makes any missing folders and does nothing if they exist, so SaveInFile
        // always gets an existing folder.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        attachment.SaveInFile(filePath);
    }

    private void PrintPreview()
    {
        // Preview takes OpenHtmlString, while PrintBrowser below takes ToHtmlString.
        PrintHelper.PrintPreview(body.OpenHtmlString());
    }

    private void PrintBrowser()
    {
        PrintHelper.PrintBrowser(body.ToHtmlString());
    }

    private async Task OpenEmailLink(string linkUrl)
    {
        // The launch runs on the thread pool and is not awaited, so the method returns at once and
        // errors from the launch never reach the caller.
        _ = Task.Run(() => CommandActions.RunExecuteApplication(linkUrl));
    }

    // Moved out of .Cards: nothing calls them, and they read a card summary and card terms that no card record holds.
    private async Task<ApiResult> GetMessageContext()
    {
        var messageVM = GetCurrentMessageVM();
        var card = messageVM.CreateCard(recentFirst: false);

        // CanCreateCard is true only when GetCardMailInfo returns non-null for the message.
        var json = JsonConvert.SerializeObject(new MessageContextResult
        {
            CanCreateCard = GetCardMailInfo(messageVM) != null,
            Mail = BuildFromResponse(messageVM),
            CardSummary = BuildCardResponse(card),
        });

        return ApiResult.Success(json);
    }

    private MessageFromResponseObj BuildFromResponse(MessageBaseVM messageVM)
    {
        var result = new MessageFromResponseObj();
        result.Subject = messageVM.SimpleGetSubject();
        result.Name = messageVM.MailHeader.From.Name;
        result.Address = messageVM.MailHeader.From.Address;

        return result;
    }

    private MessageCardResponseObj BuildCardResponse(MailCard card)
    {
        var result = new MessageCardResponseObj();
        result.CardSummary = card.Summary;
        // Each card item is mapped in order; an item of none of the three known kinds becomes a
        // null entry in the list.
        result.CardDetails = ((IEnumerable<ICardItem>)card.CardItems).Select(x => BuildCardItemResponse(x)).ToList();

        return result;
    }

    private MessageCardItemResponseObj BuildCardItemResponse(ICardItem cardItem)
    {
        // The kind string tells the page which fields are filled; the fields of the other kinds
        // keep their defaults. procedureRate is set for all three kinds.
        if (cardItem is TonnageItem tonnageItem)
        {
            var result = new MessageCardItemResponseObj();
            result.kind = "tonnage";
            result.own = tonnageItem.GetOwn();
            result.ownRatio = tonnageItem.GetOwnRatio();
            result.outSec = tonnageItem.GetOutSec();
            result.inSec = tonnageItem.GetInSec();
            result.loadingCondition = tonnageItem.GetLoadingCondition();
            result.procedureRate = tonnageItem.GetProcedureRate();

            return result;
        }
        else if (cardItem is CargoItem cargoItem)
        {
            var result = new MessageCardItemResponseObj();
            result.kind = "cargo";
            result.loadingPriod = cargoItem.GetLoadingPriod();
            result.noticePeriod = cargoItem.GetNoticePeriod();
            result.free = cargoItem.GetFree();
            result.oversize = cargoItem.GetOversize();
            result.laytime = cargoItem.GetLaytime();
            result.commission = cargoItem.GetCommission();
            result.procedureRate = cargoItem.GetProcedureRate();

            return result;
        }
        else if (cardItem is TcItem tcItem)
        {
            var result = new MessageCardItemResponseObj();
            result.kind = "tc";
            result.startPeriod = tcItem.GetStartPeriod();
            result.noticePeriod = tcItem.GetNoticePeriod();
            result.free = tcItem.GetFree();
            result.tcPeriod = tcItem.GetTcPeriod();
            result.brokerRate = tcItem.GetBrokerRate();
            result.commission = tcItem.GetCommission();
            result.userRate = tcItem.GetUserRate();
            result.etcRate = tcItem.GetEtcRate();
            result.procedureRate = tcItem.GetProcedureRate();

            return result;
        }

        // Any other item type yields null.
        return null;
    }

    private MessageContentResponseObj BuildContentResponse(string sectionId, MessageBaseVM messageVM)
    {
        var result = new MessageContentResponseObj();
        result.sectionId = sectionId;
        result.Content = messageVM.GetContent();

        return result;
    }

    private string RegisterSection(RefreshData data, MessageBaseVM messageVM)
    {
        // The id is registered with data together with the message and then returned, so the
        // caller can use the same id.
        var sectionId = GetSectionId(messageVM);
        data.AddSection(sectionId, messageVM);

        return sectionId;
    }
}
