using System.Threading.Tasks;

namespace LanvaNo.Controls
{
    /// <summary>
    /// The compose window's names for the editor (MailSendWindow), mapped onto the editor's own
    /// methods that go through EditContent to the editor page.
    /// </summary>
    public partial class ContentEditorControl
    {
        public bool IsEditorReady => IsEditorLoaded;

        /// <summary>Sets the HTML of one block of the editor page (its position; see MailEditorBlock).</summary>
        public Task SetBlockHtmlAsync(int block, string html) => SetHtmlToPosition(block, html ?? "");

        public Task SetEditorContentAsync(int block, string html) => SetHtmlToPosition(block, html ?? "");

        public Task SetCursorPositionAsync(int position) => editContent.SetFocusAfterPosition(position);

        public Task SetContentFocusAsync() => FocusToEditor();

        /// <summary>Fills the editor with the text once its page is ready.</summary>
        public async void When(string html)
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
    }
}
