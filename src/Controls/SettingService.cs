using DevExpress.Xpf.Bars;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls
{
    /// <summary>
    /// The user's custom mail menus (kept by MailMenuCache) and running one: each mail is saved as
    /// an .eml file under the temporary folder and the menu's program is started with its
    /// arguments, "{0}" standing for the files' paths.
    /// </summary>
    public static class SettingService
    {
        public static SettingOption CurrentOption { get; } = new SettingOption();

        public static async Task SendContextMenu(Window window, IReadOnlyList<MessageBaseVM> messages, CustomMailMenu menu)
        {
            var paths = new List<string>();
            foreach (var message in messages.OfType<MailMessageVM>())
            {
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
                await File.WriteAllTextAsync(path, await message.GetSourceAsync());
                paths.Add("\"" + path + "\"");
            }
            var arguments = string.IsNullOrEmpty(menu.Arguments) ? "{0}" : menu.Arguments;
            Process.Start(new ProcessStartInfo(menu.ProgramPath, arguments.Replace("{0}", string.Join(" ", paths))) { UseShellExecute = false });
        }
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
