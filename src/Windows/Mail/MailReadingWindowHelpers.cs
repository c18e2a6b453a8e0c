using Jaldevo.App.Dialogs;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    /// <summary>What the mail reading windows call on themselves.</summary>
    public static class MailReadingWindowHelpers
    {
        /// <summary>Shows the text, with the values put in its places ({0} …), over the window.</summary>
        public static void MessageBoxShowInformation(this Window window, string format, params object[] values)
        {
            MessageDialog.Show(string.Format(format ?? "", values), window, MessageDialogType.Information);
        }

        /// <summary>Keeps the window's size for the next window of its kind.</summary>
        public static void SetWindowFormSize(this Window window) => window.AssignSizes();
    }
}
