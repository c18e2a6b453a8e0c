using LanvaNo.Types.Option;
using System.Collections.Generic;

namespace LanvaNo.Windows.BackgroundTask
{
    public partial class BackgroundTaskManagerWindow
    {
        /// <summary>Whether the tasks show in the main window's status bar instead of this window; kept with the options.</summary>
        private static bool ShowInStatusBar
        {
            get => OptionStore.Load<Dictionary<string, bool>>("BackgroundTasks").TryGetValue(ShowInStatusBarKey, out var value) && value;
            set => OptionStore.Save("BackgroundTasks", new Dictionary<string, bool> { [ShowInStatusBarKey] = value });
        }
    }
}
