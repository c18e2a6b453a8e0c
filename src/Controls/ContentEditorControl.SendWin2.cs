using LanvaNo.Types.Card;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls
{
    /// <summary>
    /// The compose window's names for the editor (MailSendWindow), mapped onto the editor's own
    /// methods that go through EditContent to the editor page.
    /// </summary>
    public partial class ContentEditorControl
    {
        private Task contentSet = Task.CompletedTask;

        public bool IsEditorReady => IsEditorLoaded;

        /// <summary>Waits for the editor page and for the text that When puts in, so blocks are set after it.</summary>
        private async Task ReadyAsync()
        {
            await WaitAsync();
            await contentSet;
        }

        /// <summary>Sets the HTML of one block of the editor page (its position; see MailEditorBlock).</summary>
        public async Task SetBlockHtmlAsync(int block, string html)
        {
            await ReadyAsync();
            await SetHtmlToPosition(block, html ?? "");
        }

        public Task SetEditorContentAsync(int block, string html) => SetBlockHtmlAsync(block, html);

        public async Task SetCursorPositionAsync(int position)
        {
            await ReadyAsync();
            await editContent.SetFocusAfterPosition(position);
        }

        public async Task SetContentFocusAsync()
        {
            await ReadyAsync();
            await FocusToEditor();
        }

        public Task ChangeFocusAsync() => FocusToEditor();

        /// <summary>The editor below the signature (the part the user writes in).</summary>
        public FrameworkElement BelowSignature => this;

        public EditContent HtmlEditorControl => editContent;

        /// <summary>Brings the line after the signature block into the editor.</summary>
        public Task ScrollSignatureIntoView() => EnsureLineAfterPosition(MailEditorBlock.Signature);

        /// <summary>
        /// The lines between the caret and the signature: the caret is put right after the
        /// signature block, so none (-1) is left to move.
        /// </summary>
        public async Task<int> GetDistanceBetweenCaretAndSignatureImage()
        {
            await FocusToEditorAfterPosition(MailEditorBlock.Signature);
            return -1;
        }

        /// <summary>Whether the user wrote any text in the editor.</summary>
        public async Task<bool> HasContentInTextBelowSignature() => IsEditorLoaded && !string.IsNullOrWhiteSpace(await GetPlainText());

        /// <summary>Shows the mail's first card's content in the card block, over the given background (a view: the mail gets its cards' content when it is built).</summary>
        public Task RefreshCardContent(ICardItem card, string bgColor)
            => SetBlockHtmlAsync(MailEditorBlock.Card, card == null ? "" : $"<div style=\"background:{bgColor}\">{LanvaNo.ViewModel.Mail.MailSendVM.CardHtml(card)}</div>");

        /// <summary>Fills the editor with the text once its page is ready.</summary>
        public void When(string html) => contentSet = SetWhenLoadedAsync(html);

        private async Task SetWhenLoadedAsync(string html)
        {
            await WaitAsync();
            await SetHtmlContent(html);
        }
    }

    /// <summary>The editor page's blocks of a mail: the header above the text, the signature below it.</summary>
    public static class MailEditorBlock
    {
        public const int Header = 0;
        public const int Signature = 1;
        public const int Card = 2;
    }
}
