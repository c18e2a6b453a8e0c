using Jaldevo.Common.Windows;
using LanvaNo.Core;
using Microsoft.Win32;
using System.IO;
using System.Windows;

namespace LanvaNo.Controls.Option
{
    /// <summary>The storage page's choice of a database file, which need not exist yet.</summary>
    internal static class PathSelectDialog
    {
        /// <summary>The chosen path, or null when the user cancels.</summary>
        public static string ShowOpenDocumentPathDialog(string title, string currentPath, Window owner)
        {
            var dialog = new SaveFileDialog { Title = title, CheckPathExists = true, OverwritePrompt = false };
            if (!string.IsNullOrEmpty(currentPath))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(currentPath);
                dialog.FileName = Path.GetFileName(currentPath);
            }
            return dialog.ShowDialog(owner) == true ? dialog.FileName : null;
        }
    }

    internal static class StorageOptionControlExtensions
    {
        /// <summary>The local stores' folder is there and the user confirms the message.</summary>
        public static bool CheckFolderExist(this StorageOptionControl control, string confirmMessage)
            => Directory.Exists(UserProfile.Active.Folder) && MessageBoxHelper.ShowConfirmation(Window.GetWindow(control), confirmMessage);
    }
}
