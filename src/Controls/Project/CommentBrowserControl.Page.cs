using Jaldevo.App.Controls;
using LanvaNo.ViewModel.Project.CommentBrowserVM;
using System;
using System.IO;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// What the comment browser takes from its page host: its view model, the browser, the pages'
    /// folder, the page's scripts and the user's alerts. The page itself is not in this source
    /// (its address comes from the string table), so the control shows nothing yet.
    /// </summary>
    public partial class CommentBrowserControl
    {
        private readonly CommentBrowserVM viewModel = new CommentBrowserVM();

        public CommentBrowserControl()
        {
            bool initialized = false;
            Loaded += (s, e) =>
            {
                if (initialized) return;
                initialized = true;
                InitializeBrowser();
            };
            Unloaded += (s, e) =>
            {
                if (!initialized) return;
                initialized = false;
                ConfigureBrowserEvents();
            };
        }

        private EmbeddedBrowser BrowserControl => EmbeddedBrowserControl;

        private string BaseAddress => BrowserRootPath;

        private void ExecuteScript(string request, object data) => ExecuteGenericScript(request, data);

        private void ExecuteAlert(string message) => FlatMessageBoxControl.Warning(this, message);

        private bool ExecuteConfirm(string message) => ShowConfirmationDialog(message);
    }

    /// <summary>Saves an image of a page (a data: address or a file) where the user chooses.</summary>
    internal static class ImageSaveHelper
    {
        public static void SaveAs(string source)
        {
            var isData = source.StartsWith("data:", StringComparison.OrdinalIgnoreCase);
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = isData ? "image" : Path.GetFileName(new Uri(source).LocalPath) };
            if (dialog.ShowDialog() != true) return;
            File.WriteAllBytes(dialog.FileName, isData ? Convert.FromBase64String(source.Substring(source.IndexOf(',') + 1)) : File.ReadAllBytes(new Uri(source).LocalPath));
        }
    }
}
