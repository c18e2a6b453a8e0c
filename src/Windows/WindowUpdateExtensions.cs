using LanvaNo.ViewModel;
using Jaldevo.App.Dialogs;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Jaldevo.App.Windows
{
    public static class WindowUpdateExtensions
    {
        /// <summary>
        /// Installs the given update, or the newest one that the server offers. The setup is
        /// downloaded and started, and the program ends so that it can be replaced.
        /// </summary>
        public static async Task UpdateSetup(this Window owner, UpdateInfo update)
        {
            update ??= await MessageLauncher.ViewModelFactory.GetUpdateService().GetUpdateAsync(Assembly.GetEntryAssembly().GetName().Version);
            if (update == null)
            {
                MessageDialog.Show("The program is up to date.", owner);
                return;
            }

            var setupPath = Path.Combine(Path.GetTempPath(), "LanvaNoSetup-" + update.Version + ".exe");
            using (var http = new HttpClient())
                await File.WriteAllBytesAsync(setupPath, await http.GetByteArrayAsync(update.SetupUrl));
            Process.Start(new ProcessStartInfo(setupPath) { UseShellExecute = true });
            Application.Current.Shutdown();
        }
    }
}
