/*
 * Handles the mail compose window's draft saving, close confirmation, signature focus, cards,
 * attachments, contacts and priority. Closing is routed through a check for unsaved content: if
 * any is found, the draft is saved behind a loading scope before the window closes itself. Draft
 * saves share one pending task, so overlapping requests wait on the same save. After a successful
 * save, the view model's attachments, signature, draft uid and card are updated, and its change
 * flags are cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Contacts;

namespace LanvaNo.Windows.Mail;

public partial class MailSendWindow : BaseWindow
{
    /// <summary>
    /// Detaches SignatureChanged first, so this runs at most once per subscription. Polls the
    /// caret-to-signature distance after each scroll and focuses the editor on the first pass that
    /// goes on. The loop ends when the distance drops below 1 or reads -1, or when the area below
    /// the signature grows taller than its starting height.
    /// </summary>
    private async Task FocusToEditorBelowSignatureOnce()
    {
        // 当签名的位置下方全部为空时，光标聚焦到该位置，减少用户被签名包含范围的操作次数
        viewModel.SignatureChanged -= ViewModel_SignatureChanged;
        var height = MecEditorControl.BelowSignature.ActualHeight;
        await MecEditorControl.ScrollSignatureIntoView();
        var lastProximity = await MecEditorControl.GetDistanceBetweenCaretAndSignatureImage();
        var focused = false;
        // A first reading of 0 or -1 skips the loop, so the editor is not focused.
        while (lastProximity >= 1)
        {
            MecEditorControl.HtmlEditorControl.Intergration();
            // 当修改过一次内容聚焦到该位置后，后续维持内容修改仅增加无文本及图片的标签元素，不会修改显示的文本内容
            if (height < MecEditorControl.BelowSignature.ActualHeight)
            {
                return;
            }
            await MecEditorControl.ScrollSignatureIntoView();
            var proximity = await MecEditorControl.GetDistanceBetweenCaretAndSignatureImage();
            // Inside the loop lastProximity is at least 1, so a reading of -1 always ends it.
            if (proximity == -1 && lastProximity != -1)
            {
                break;
            }
            lastProximity = proximity;
            if (!focused)
            {
                MecEditorControl.Focus();
                focused = true;
            }
        }
    }

    private void MalcAttachment_RemoveClick(object sender, MailAttachment attachment)
    {
        viewModel.RemoveAttachment(attachment);
    }

    private void BaseWindow_Closing(object sender, CancelEventArgs e)
    {
        // A confirmed close or a true DialogResult lets the window close without the unsaved
        // check.
        if (DialogResult == true || closeConfirmed)
        {
            return;
        }
        // Closing is cancelled unless DialogResult is true or the close is confirmed; the window
        // closes itself again later, once the unsaved check and any draft save have finished.
        e.Cancel = true;
        // A second close request during the pending check is cancelled, so only one check and save
        // run.
        if (isCloseConfirming)
        {
            return;
        }
        isCloseConfirming = true;
        AppLoop.InvokeAsync(async () =>
        {
            var result = await HasUnsavedContent();
            if (!result)
            {
                BaseWindowCloser.Run(this);
                return;
            }
            // The result is not checked: the window closes after a failed save too, once the error
            // tip has been queued.
            await SaveDraftWithProgress();
            // The close is confirmed, so it passes the Closing handler; a close asked for while the
            // check runs is cancelled, as isCloseConfirming stays true.
            BaseWindowCloser.Run(this);
        });
    }

    /// <summary>
    /// The editor is queried before the card flag is tested, so that await runs even when changed
    /// cards already decide the result. Changed cards are reported as unsaved in either mode.
    /// </summary>
    private async Task<bool> HasUnsavedContent()
    {
        var bottomChanged = false;
        if (viewModel.UseRecommendMessage == true)
        {
            // In recommend mode the text below the signature is the cards' own text: their changes
            // are told by IsCardContentChanged below.
            bottomChanged = false;
        }
        else
        {
            bottomChanged = await MecEditorControl.HasContentInTextBelowSignature();
        }
        if (viewModel.IsCardContentChanged)
        {
            return true;
        }
        return bottomChanged || viewModel.IsContentChanged;
    }

    private void BaseWindow_Closed(object sender, EventArgs e)
    {
        // Detaching these handlers stops view model events from reaching a closed window. Clearing
        // both change flags before ReleaseObjects leaves no pending unsaved state.
        isClosed = true;
        MecEditorControl.EditorLoaded -= MecEditorControl_EditorLoaded;
        MecEditorControl.ContentChanged -= MecEditorControl_ContentChanged;
        viewModel.UseRecommendMessageChanged -= ViewModel_UseRecommendMessageChanged;
        viewModel.SignatureChanged -= ViewModel_SignatureChanged;
        viewModel.CardContentUpdated -= ViewModel_CardContentUpdated;
        viewModel.HtmlProvider = null;
        viewModel.IsCardContentChanged = false;
        viewModel.IsContentChanged = false;
        viewModel.ReleaseObjects();
    }

    /// <summary>
    /// Reuses the current save while it is still running. For example, two calls during one save
    /// get the same task, so only one draft request is sent.
    /// </summary>
    private Task<bool> SaveDraft()
    {
        if (saveDraftTask == null || saveDraftTask.IsCompleted)
        {
            saveDraftTask = SaveDraftAsInitData().ContinueWith(task =>
            {
                // GetResult rethrows the save's exception, so the returned task faults rather than
                // yielding true.
                task.GetAwaiter().GetResult();
                return true;
            });
        }
        return saveDraftTask;
    }

    private async Task<bool> SaveDraftWithProgress()
    {
        // The scope is disposed through AppLoop in finally, on success and on failure alike.
        var loadingScope = sb.CreateLoadingScope();
        try
        {
            return await SaveDraft();
        }
        catch (Exception ex)
        {
            AppLoop.Add(() => new PopTipWin(this, "存草稿发生错误").Show());
            JaldevoLogger.Error(JaldevoLoggerInstance.Instance, ex.StackTrace, ex);
            return false;
        }
        finally
        {
            AppLoop.Add(() => loadingScope.Dispose());
        }
    }

    private async Task SaveDraftAsInitData()
    {
        var mailDraft = await viewModel.GetMailDraft(canPatchAttachmentUid: false);
        var savedDraft = await MailSendManager.SaveDraft(mailDraft);
        // This runs whether or not the save succeeded, before the result is inspected.
        await KeepCirculationDraftAsync();
        if (savedDraft.isSuccess)
        {
            var data = savedDraft.data;
            viewModel.UpdateAttachmentInfo(data.Attachments);
            // Passing this as source marks the signature update as coming from this window.
            viewModel.UpdateSignature(data.Signature, source: this);
            viewModel.InitData.DraftUid = data.Uid;
            viewModel.IsContentChanged = false;
            var oldCardItem = viewModel.InitData.Drafting?.Card;
            var newCardItem = data.Card;
            // The cards are compared by reference. A new card object from the server replaces the
            // drafting card and triggers a content refresh.
            if (oldCardItem != newCardItem)
            {
                if (viewModel.InitData.Drafting != null)
                {
                    viewModel.InitData.Drafting.Card = newCardItem;
                }
                viewModel.IsCardContentChanged = false;
                viewModel.LazyRefreshMailContent();
            }
        }
        else
        {
            // An unsaved draft faults the save, so SaveDraft's callers do not get true.
            throw new InvalidOperationException("存草稿发生错误");
        }
    }

    private void MecEditorControl_ContentChanged(object sender, EventArgs e)
    {
        viewModel.IsContentChanged = true;
    }

    private async void MecEditorControl_EditorLoaded(object sender, EventArgs e)
    {
        // 编辑器必须初始化绑定才有效果，因此在初始化绑定后调用
        // 开始绑定的第 1 个就定位到第 2 个分隔符，所以使用异步
        // 避免卡死 UI
        await MecEditorControl.ScrollSignatureIntoView();
    }


    /// <summary>
    /// Loads the editor in plain mode and refreshes the card in recommend mode. The signature focus
    /// pass runs only when a signature exists that the initial data has not already received, and
    /// only in plain mode with signature text.
    /// </summary>
    private async Task RefreshBottomContent()
    {
        if (viewModel.UseRecommendMessage == false)
        {
            await LoadEditorContentsAsync();
        }
        else
        {
            viewModel.LazyRefreshCard();
        }

        if (viewModel.Signature == null || viewModel.InitData.HasRecvedSignature == true)
        {
            return;
        }
        if (viewModel.UseRecommendMessage == false && viewModel.SignatureText != null)
        {
            // ContentChanged is detached so edits made while focusing do not mark the draft as
            // changed.
            MecEditorControl.ContentChanged -= MecEditorControl_ContentChanged;
            await FocusToEditorBelowSignatureOnce();
            MecEditorControl.ContentChanged += MecEditorControl_ContentChanged;
        }
    }

    private async void ViewModel_CardContentUpdated(object sender, EventArgs e)
    {
        await RefreshCardContent();
    }

    private async Task RefreshCardContent()
    {
        await MecCardMessageControl.RefreshCardContent(viewModel.Card, viewModel.ActualBgColor);
    }

    private void RemoveCard(ICardItem cardItem)
    {
        if (cardItem == null)
        {
            PopTipWin.NewInstance(this, "所选卡片为空").Show();
            return;
        }
        viewModel.RemoveCard(new List<ICardItem> { cardItem });
    }

    private void EditCard(ICardItem cardItem)
    {
        if (cardItem == null)
        {
            PopTipWin.NewInstance(this, "所选卡片为空").Show();
            return;
        }
        var targetCardItem = DrawingCardWin.Draw(cardItem, this);
        if (targetCardItem != null)
        {
            viewModel.EditCard(cardItem, targetCardItem);
        }
    }

    private async void BaseWindow_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // 任意的键盘按键松开，检查主编辑器的内容是否发生改变
        // 以确认是否需要自动切换到推荐写信模式
        if (viewModel.UseRecommendMessage == false && viewModel.EnableRecommendMessageSwitch)
        {
            // Switches to recommend mode only when nothing is below the signature and both the
            // drafting data and the view model hold a card.
            if (!await MecEditorControl.HasContentInTextBelowSignature() &&
                // localMailDraft 为 null 的兼容
                viewModel.InitData.Drafting?.Card != null &&
                viewModel.Card != null)
            {
                viewModel.UseRecommendMessage = true;
            }
        }
        // Shift must be the only modifier. A SystemKey of Down then opens the add-attachment
        // picker.
        if (Keyboard.Modifiers == ModifierKeys.Shift)
        {
            if (e.SystemKey == Key.Down)
            {
                SbAddAttachment_Click(default, default);
            }
        }
    }

    private void SbHighPriority_Click(object sender, RoutedEventArgs e)
    {
        // With a nullable IsChecked, true becomes false, and false or null becomes true, which
        // makes this a toggle.
        var value = !sbHighPriority.IsChecked == true;
        sbHighPriority.IsChecked = value;
        viewModel.UpdateMailPriority(value
            ? ImportanceType.High
            : ImportanceType.Normal);
    }

    private void SbHelp_Click(object sender, RoutedEventArgs e)
    {
        MailConfjaq.ShowPop(this);
    }

    private void MalcAttachment_DragOver(object sender, DragEventArgs e)
    {
        // Only file drops are highlighted and given the Copy effect; other data leaves Effects
        // unchanged.
        var isFileDrop = e.Data.GetDataPresent(DataFormats.FileDrop);
        if (isFileDrop)
        {
            bAttachmentBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x40, 0x9E, 0xFF));
            e.Effects = DragDropEffects.Copy;
        }
    }

    private void MalcAttachment_DragLeave(object sender, DragEventArgs e)
    {
        bAttachmentBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
    }

    private void MalcAttachment_Drop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            return;
        }
        try
        {
            // Any failure while reading the paths or creating attachments is logged and the drop
            // is dropped; the finally block still clears the highlight.
            var attachmentPaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            viewModel.AddAttachments(MailAttachmentsCreator.Create(attachmentPaths));
        }
        catch (Exception innerEx)
        {
            App.JaldevoLogger.Error(innerEx);
        }
        finally
        {
            // 恢复高光
            bAttachmentBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            e.Effects = DragDropEffects.Copy;
        }
    }

    private void SbAddAttachment_Click(object sender, RoutedEventArgs e)
    {
        AddAttachment();
    }

    private void SbAddContactToTo_Click(object sender, RoutedEventArgs e)
    {
        AddContact(mleTo);
    }

    private void SbAddContactToCC_Click(object sender, RoutedEventArgs e)
    {
        AddContact(mleCc);
    }

    private void SbAddContactToBCC_Click(object sender, RoutedEventArgs e)
    {
        AddContact(mleBcc);
    }

    /// <summary>
    /// A selected group is added as a group and ends the call; otherwise the selected contacts are
    /// added. A cancelled dialog adds nothing.
    /// </summary>
    private void AddContact(MailAddressListEdit mailAddressListEdit)
    {
        var wnd = new AddressBookListWindow(OwnerWindow.ToWindowPosition(WindowStartupLocation.CenterOwner), true);
        if (wnd.ShowDialog() == true)
        {
            if (wnd.IsSelectGroup)
            {
                mailAddressListEdit.AddContactGroup(wnd.SelectedGroup);
                return;
            }
            mailAddressListEdit.AddContactList(wnd.SelectedContacts);
        }
    }

    private void BwSend_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The view model receives the send area's actual width on every size change.
        viewModel.RefreshWindowWidth(bwSend.ActualWidth);
    }
}
