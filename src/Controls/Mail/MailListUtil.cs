using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpf.Grid;
using LanvaNo.Converters.Mail;
using LanvaNo.ViewModel.Mail;

namespace LanvaNo.Controls.Mail
{
    /// <summary>The mail list's helpers that its code calls.</summary>
    internal static class CommonUtil
    {
        /// <summary>The main window, which tells of a change of day (its <c>DateChanged</c>); null before sign-in.</summary>
        public static global::LanvaNo.Windows.MainWindow MainWindow => global::LanvaNo.Windows.MainWindow.GetCurrentWindow();

        public static Task ForModerateLoadingTransaction(Func<Task> job) => job();

        /// <summary>Whether a row handle is not a message row (a group row).</summary>
        public static bool IsNotAllSelect(GridControl grid, int rowHandle) => grid.IsGroupRowHandle(rowHandle);
    }

    internal static partial class MailUtil
    {
        /// <summary>The height of a row of the mail list, by which the scroll bar counts rows.</summary>
        public const double ItemHeight = 22;
    }

    internal static class MailMessagePreviewHelper
    {
        /// <summary>
        /// Prints a message (its headers and text) through the print dialog, where a PDF printer makes it a PDF file.
        /// </summary>
        public static async void OpenAsPDF(MailMessageVM message)
        {
            await message.LoadMailBodyAsync();
            var document = new FlowDocument(new Paragraph(new Run(
                $"{message.Subject}\n{message.From}\n{message.To}\n{message.ReceivedDate}\n\n{new MailBodyToTextConverter().Convert(message.Body, typeof(string), null, null)}")));
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, message.Subject);
            }
        }
    }

    internal static class MailListTableViewExtensions
    {
        /// <summary>Gives the list the keyboard focus, so that the menu's keys reach it.</summary>
        public static void ShowSpamButtonItem(this TableView view) => view.Focus();
    }
}
