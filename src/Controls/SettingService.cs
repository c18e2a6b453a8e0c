/*
 * Small static helpers for the controls: a shared SettingOption whose mail menu list is fetched
 * from MailMenuCache on every read, a runner for a custom mail menu, and one-line wrappers for bar
 * item visibility, warning logs and finding an element's window.
 */
using DevExpress.Xpf.Bars;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls
{
    /// <summary>The user's custom mail menus (kept by MailMenuCache) and running one (CustomMailMenuRunner).</summary>
    public static class SettingService
    {
        public static SettingOption CurrentOption { get; } = new SettingOption();

        /// <summary>
        /// OfType keeps only the MailMessageVM entries, so a selection holding none of them runs
        /// the menu over an empty sequence.
        /// </summary>
        public static Task SendContextMenu(Window window, IReadOnlyList<MessageBaseVM> messages, CustomMailMenu menu) =>
            CustomMailMenuRunner.RunAsync(menu, messages.OfType<MailMessageVM>());
    }

    public class SettingOption
    {
        public MailMenuOption MailMenu { get; } = new MailMenuOption();
    }

    public class MailMenuOption
    {
        /// <summary>The menus outside any project, in their saved order.</summary>
        public List<CustomMailMenu> CustomMailMenus => MailMenuCache.DeepCloneCustomMailMenu(null);
    }

    public static class DialogManager
    {
        public static void BarItemVisible(BarItem item, bool visible) => item.IsVisible = visible;
    }

    /// <summary>
    /// Assert only writes a trace warning shaped "place (handling): exception"; it never throws.
    /// </summary>
    public static class DoDebug
    {
        /// <summary>Logs an exception that the caller goes on after.</summary>
        public static void Assert(Exception exception, string place, string handling) => Trace.TraceWarning("{0} ({1}): {2}", place, handling, exception);
    }

    public static class FrameworkElementWindowExtensions
    {
        public static Window TryFindWindow(this FrameworkElement element) => Window.GetWindow(element);
    }
}
