using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    /// <summary>What the mail windows call on their windows and trees.</summary>
    public static class MailWindowHelpers
    {
        private static readonly Dictionary<Type, Size> sizes = new Dictionary<Type, Size>();

        extension(Window window)
        {
            /// <summary>
            /// The window's size; setting it gives the window the size it last had in this run
            /// (AssignSizes), or else the size set.
            /// </summary>
            public Size Size
            {
                get => new Size(window.Width, window.Height);
                set
                {
                    var size = sizes.TryGetValue(window.GetType(), out var kept) ? kept : value;
                    window.Width = size.Width;
                    window.Height = size.Height;
                }
            }
        }

        /// <summary>Keeps the window's size for the next window of its kind.</summary>
        public static void AssignSizes(this Window window) => sizes[window.GetType()] = new Size(window.ActualWidth, window.ActualHeight);

        /// <summary>The window that owns this one, or the window itself when none does.</summary>
        public static Window GetOwnerWindow(this Window window) => window.Owner ?? window;

        public static void AssignSelectedLabelItem(this TreeListControl treeList, object item) => treeList.SelectedItem = item;
    }
}

namespace Jaldevo.App.Classes
{
    public static class ColorConvertExtensions
    {
        /// <summary>The colour as WPF draws it.</summary>
        public static System.Windows.Media.Color ToColor(this System.Drawing.Color color) => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}

namespace LanvaNo.Windows.Mail
{
    public static class MailWindowMessages
    {
        public static void ShowErrorMessage(this System.Windows.Window owner, string message) => Jaldevo.App.Dialogs.MessageDialog.Show(message, owner, Jaldevo.App.Dialogs.MessageDialogType.Error);

        public static void SetWindowStartPosition(this System.Windows.Window window, Jaldevo.App.Windows.WindowPosition position) => position?.SetWindowBound(window);
    }
}

namespace LanvaNo.Windows.Mail
{
    /// <summary>What the folder list windows share: their size in this run, and showing a new folder.</summary>
    public static class TreeMailFolderManager
    {
        public static System.Windows.Size MailFoldersWindowSize { get; set; } = System.Windows.Size.Empty;

        /// <summary>Selects the folder just made in the window's tree.</summary>
        public static void DialogNewFolderToRoot(System.Windows.Window owner, LanvaNo.ViewModel.Mail.MailFolderVM folder)
        {
            if (owner is MailFolderListWindow window && folder != null)
                window.treeListControl.SelectedItem = folder;
        }
    }
}

namespace Local.Assistant
{
    /// <summary>The program's messages by name.</summary>
    public static class Language
    {
        public static string GetMessage(string name) => LanvaNo.Message.Properties.Resources.ResourceManager.GetString(name) ?? name;
    }
}

namespace LanvaNo
{
    public static class ObjectCastExtensions
    {
        /// <summary>True only for a boxed true (an editor's checked value).</summary>
        public static bool CastToBool(this object value) => value is true;
    }
}
