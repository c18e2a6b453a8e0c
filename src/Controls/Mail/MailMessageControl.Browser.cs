using DevExpress.Xpf.Bars;
using Jaldevo.App.Windows;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.Windows.Mail;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageControl
    {
        /// <summary>Before the message's menu opens: its label submenus and the user's custom mail menus filled, its encoding entry checked for a message that has been read.</summary>
        private void PmOption_Opening(object sender, CancelEventArgs e)
        {
            if (PmOption.DataContext is not MessageBaseVM message)
                return;
            UpdateLabelMenus(message);
            PmOption.UpdateCustomMailMenuItems(this, message, bbiCustomizeMenu);
            if (message.MailBody != null)
                UpdateEncodingMenuCheck(message);
        }

        /// <summary>The labels the message lacks, to apply; the labels it has, to take off.</summary>
        private void UpdateLabelMenus(MessageBaseVM message)
        {
            foreach (var parent in new[] { bsiApplyLabel, bsiRemoveFromLabel })
                foreach (var item in parent.Items.OfType<BarItem>().Where(item => item.Tag is MailLabel).ToList())
                    parent.Items.Remove(item);
            var messages = new List<MessageBaseVM> { message };
            BuildLabelMenu(bsiApplyLabel, MailStore.Active.Labels.Where(label => message.Labels.All(own => own.Id != label.Id)).ToList(),
                item => MailWindowExtensions.ApplyLabel(Window.GetWindow(this), messages, (MailLabel)item.Tag));
            BuildLabelMenu(bsiRemoveFromLabel, message.Labels.ToList(),
                item => MailWindowExtensions.RemoveFromLabel(Window.GetWindow(this), (MailLabel)item.Tag, messages));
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
