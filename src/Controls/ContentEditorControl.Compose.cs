using LanvaNo.Types.Option;
using System;
using System.Threading.Tasks;

namespace LanvaNo.Controls
{
    /// <summary>
    /// The editor's members that its users call (the mail send window, the options' signature
    /// page) and that EditContent reads, and the options it reads, kept beside it.
    /// </summary>
    public partial class ContentEditorControl
    {
        /// <summary>Shown to the editor page as its "usePageCollection" switch.</summary>
        public bool EnablePageCollection { get; set; }

        /// <summary>Shown to the editor page as its "useGlobalExplorer" switch.</summary>
        public bool EnableGlobalExplorer { get; set; }

        /// <summary>A focus or click inside the editor page makes this editor the focused one.</summary>
        public Task HighlightSelectedItem()
        {
            webBrowser.Focus();
            return Task.CompletedTask;
        }

        /// <summary>Waits until the editor page is loaded and ready for text.</summary>
        public async Task WaitAsync()
        {
            while (!IsEditorLoaded && !isDisposed)
                await Task.Delay(100);
        }

        public Task SetHtmlText(string html) => SetHtmlContent(html);

        public Task<string> GetHtmlText() => GetHtmlContent();

        /// <summary>The display options the editor follows (the general page's theme).</summary>
        private static class UIOptionManager
        {
            private static readonly GeneralOptionState general = new GeneralOptionState();

            public static GeneralOptionState GetGeneralOption() => general;
        }

        private sealed class GeneralOptionState
        {
            private bool? isDarkTheme;

            public event EventHandler<bool> IsDarkThemeChanged;

            public bool IsDarkTheme
            {
                get => isDarkTheme ??= OptionStore.Load<GeneralOption>("General").IsDarkTheme;
                set
                {
                    if (isDarkTheme == value)
                        return;
                    isDarkTheme = value;
                    IsDarkThemeChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>The editor's zoom, kept between runs.</summary>
        private sealed class OtherOption
        {
            private static OtherOption current;
            private double editorZoomFactor = 1;

            public static OtherOption Current => current ??= OptionStore.Load<OtherOption>("Editor");

            public double EditorZoomFactor
            {
                get => editorZoomFactor;
                set
                {
                    editorZoomFactor = value;
                    if (current == this)
                        OptionStore.Save("Editor", this);
                }
            }
        }

        /// <summary>Texts from the language table.</summary>
        private static class Localization
        {
            public static string Message_Zoom => Multilingual.GetMLACode("Message_Zoom");
        }
    }
}
