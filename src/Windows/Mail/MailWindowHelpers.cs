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

namespace LanvaNo.Convert
{
    public static class ColorConvertExtensions
    {
        /// <summary>The colour as WPF draws it.</summary>
        public static System.Windows.Media.Color ToColor(this System.Drawing.Color color) => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
