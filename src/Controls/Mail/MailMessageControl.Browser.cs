using Jaldevo.App.Windows;
using LanvaNo.ViewModel;
using LanvaNo.Windows.Mail;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageControl
    {
        /// <summary>Before the message's menu opens: its encoding entry checked for a message that has been read.</summary>
        private void PmOption_Opening(object sender, CancelEventArgs e)
        {
            if (PmOption.DataContext is MessageBaseVM message && message.MailBody != null)
                UpdateEncodingMenuCheck(message);
        }
    }

    /// <summary>Prints a message: its print window shows it and prints it once drawn.</summary>
    internal static class PrintHelper
    {
        public static void PrintMessage(MessageBaseVM message) => MailPrintWindow.Show(message);
    }

    /// <summary>
    /// The message menu's entries, as the message view shows them; the custom mail menus that it
    /// would preview are edited by no window of this program yet.
    /// </summary>
    internal class PopupMenuPreviewWindow : BaseWindow
    {
        public PopupMenuPreviewWindow()
        {
            Width = 320;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Loaded += (s, e) =>
            {
                var menu = FindView(Owner)?.PmOption;
                Content = new ListBox { ItemsSource = menu?.Items.OfType<HeaderedItemsControl>().Select(item => item.Header).ToList() };
            };
        }

        /// <summary>The message view in the owner window, whose menu is shown.</summary>
        private static MailMessageControl FindView(DependencyObject parent)
        {
            if (parent == null) return null;
            if (parent is MailMessageControl view) return view;
            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var found = FindView(System.Windows.Media.VisualTreeHelper.GetChild(parent, i));
                if (found != null) return found;
            }
            return null;
        }
    }
}
