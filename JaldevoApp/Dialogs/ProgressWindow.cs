using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Jaldevo.App.Dialogs
{
    /// <summary>A small window that says the program is busy while a job runs over the owner.</summary>
    public static class ProgressWindow
    {
        /// <summary>Runs the job; the window shows until it ends, with the message or "Please wait…".</summary>
        public static async Task RunAsync(Window owner, Func<Task> work, string message)
        {
            var window = new Window
            {
                Owner = owner,
                Title = LanvaNo.CommonCaption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
                Content = new TextBlock { Text = message ?? "Please wait…", Margin = new Thickness(24) }
            };
            var job = work();
            if (job.IsCompleted)
            {
                await job;
                return;
            }
            window.Show();
            try
            {
                await job;
            }
            finally
            {
                window.Close();
            }
        }
    }
}
