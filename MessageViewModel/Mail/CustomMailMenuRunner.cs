using LanvaNo.Types.Option;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// Runs a custom mail menu on mails (the mail list's menu, a mail rule): each mail is saved as
    /// an .eml file under the temporary folder and the menu's program is started with its
    /// arguments, "{0}" standing for the files' paths.
    /// </summary>
    public static class CustomMailMenuRunner
    {
        public static async Task RunAsync(CustomMailMenu menu, IEnumerable<MailMessageVM> messages)
        {
            var paths = new List<string>();
            foreach (var message in messages)
            {
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
                await File.WriteAllTextAsync(path, await message.GetSourceAsync());
                paths.Add("\"" + path + "\"");
            }
            var arguments = string.IsNullOrEmpty(menu.Arguments) ? "{0}" : menu.Arguments;
            Process.Start(new ProcessStartInfo(menu.ProgramPath, arguments.Replace("{0}", string.Join(" ", paths))) { UseShellExecute = false });
        }
    }
}
