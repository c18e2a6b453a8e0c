using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.ViewModel.WebApps;
using LanvaNo.Web.Apps.Schedule;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LanvaNo.Windows.Schedule
{
    /// <summary>The event editor's request, its view model and its page's handler.</summary>
    public partial class ScheduleEventEditWindow
    {
        private readonly ScheduleOpenEventObj request;
        private readonly ScheduleEventEditVM viewModel;
        private readonly ScheduleEventEditHandler handler;

        internal ScheduleEventEditWindow(ScheduleOpenEventObj request, Window owner)
        {
            this.request = request;
            viewModel = new ScheduleEventEditVM(VMLocator.ScheduleManager);
            handler = new ScheduleEventEditHandler(viewModel, request);
            Owner = owner;
        }

        /// <summary>True while the window is shown (loaded and not closed).</summary>
        private static bool IsOpen(Window window) => window.IsLoaded;

        private static bool IsValid(Window window) => window.IsLoaded;
    }

    /// <summary>Queues work on the UI thread.</summary>
    internal static class UiThread
    {
        public static void BeginInvoke(Action action) => Application.Current.Dispatcher.BeginInvoke(action);
    }

    internal static class WindowUtils
    {
        /// <summary>The window's name for its page: its type.</summary>
        public static string GetWindowKey(Window window) => window.GetType().Name;

        /// <summary>Shows a minimized window again.</summary>
        public static void ShowNormal(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
        }
    }

    /// <summary>The names of the editor page's requests: the action after the page's prefix ("ScheduleEventSave" is "Save").</summary>
    internal static class ApiUtils
    {
        public static string GetAction(string name, string prefix)
            => name != null && name.StartsWith(prefix, StringComparison.Ordinal) ? name.Substring(prefix.Length).TrimStart('.', '_') : name;
    }

    /// <summary>The window's part of its page's query: the window's name and its parameters.</summary>
    internal class UserConfig
    {
        public static UserConfig Current { get; } = new UserConfig();

        public string GetWindowQuery(string prefix, string name, Dictionary<string, string> parameters)
            => string.Join("&", parameters.Prepend(new KeyValuePair<string, string>("window", prefix + name))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
    }

    /// <summary>The program's web apps: a folder of pages under "WebApp/" of the program's folder.</summary>
    internal static class WebApps
    {
        public static string GetAppUrl(string app, string query) => WebAppsManagerVM.VirtualHostName + "WebApp/" + app + "/index.html?" + query;
    }

    internal static class WebUtils
    {
        public static string Serialize(object value) => JsonConvert.SerializeObject(value);
    }

    /// <summary>
    /// The project whose team events the editor edits; the schedule tab edits the user's own
    /// events, so none is set and the editor opens in the schedule's mode.
    /// </summary>
    internal static class IM3App
    {
        public static int? ProjectId { get; set; }
    }

    internal static class ProjectUtils
    {
        public static int? GetProject(int? projectId) => projectId;

        /// <summary>The user's own schedule: no project.</summary>
        public static bool IsPersonalProject(int? project) => project == null;
    }
}
