using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Mma;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
    /// <summary>What the MMA tab's own requests (.PageActions, .RequestObjects) keep and send: the page's pending choices, its messages, the requests' shapes.</summary>
    public partial class MmaManagerControl
    {
        /// <summary>The filter chosen outside the page, until the page fetches it (ConsumePendingFilter).</summary>
        private MmaFilterSelectionObj pendingFilter;

        /// <summary>The area chosen in the area manager, until the page fetches it (ConsumePendingArea).</summary>
        private LanvaNo.Types.Area.AreaItem pendingArea;

        /// <summary>Whether the page is to offer the import, until it asks (ConsumeShowImportMma).</summary>
        private bool pendingShowImportMma;

        /// <summary>The messages that the control sends its page.</summary>
        private static class Events
        {
            public const string FilterSelected = MmaCardController.FilterSelectedMessage;
            public const string ShowImportMmaDialog = MmaCardController.ShowImportMmaMessage;
            public const string MmaHandlerRegistered = "mmaHandlerRegistered";
            /// <summary>The analysis' state changed: the page gets its status.</summary>
            public const string StatusChanged = MmaCardController.StatusMessage;
        }

        /// <summary>Sends the page a message with its data.</summary>
        private void Emit(string messageType, object data) => PostMessage(messageType, data);

        private Task EmitAsync(string messageType, object data)
        {
            PostMessage(messageType, data);
            return Task.CompletedTask;
        }

        private class SaveAddressBookRequestObj
        {
            public string addressBookName { get; set; }
            public List<string> emails { get; set; }
            public bool overwriteContact { get; set; }
        }

        private class OpenAisVesselRequestObj
        {
            public string mmsi { get; set; }
            public string vesselName { get; set; }
        }

        private class OpenTonnageHistoryRequestObj
        {
            public string mmsi { get; set; }
            public string vesselName { get; set; }
        }
    }
}

namespace LanvaNo.Controls.Mma
{
    /// <summary>Answers for the MMA tab's requests.</summary>
    internal static class ApiResults
    {
        /// <summary>Runs the work; its failure goes back to the page as the error's message.</summary>
        public static async Task<ApiResult> RunAsync(Func<object, Task> work)
        {
            try
            {
                await work(null);
                return ApiResult.Success();
            }
            catch (Exception ex)
            {
                return ApiResult.Error(ex.Message);
            }
        }
    }

    /// <summary>Runs work on the UI thread without waiting for it.</summary>
    internal static class DispatcherHelper
    {
        public static void BeginInvoke(Action action) => Application.Current.Dispatcher.BeginInvoke(action);

        public static void BeginInvoke(Func<Task> action) => Application.Current.Dispatcher.BeginInvoke(action);
    }

    internal static class WpfUtil
    {
        public static void OpenBrowser(string url) => Jaldevo.App.Business.AppBusiness.OpenUri(url, Application.Current?.MainWindow);
    }

    /// <summary>The user's choice of each of the named parts: "Y" or "N" by part; not OK when cancelled.</summary>
    internal class ChoiceResult
    {
        public List<string> ResultSet { get; } = new List<string>();
        public bool Cancelled { get; set; }
        public bool NotOk() => Cancelled;
    }

    internal static class ChoiceExtensions
    {
        /// <summary>Asks, part by part, whether to take it from the file; Cancel ends the choice.</summary>
        public static Task<ChoiceResult> SelectFiles(this string[] choices, FrameworkElement owner, string fileName, object options)
        {
            var result = new ChoiceResult();
            foreach (var choice in choices)
            {
                var answer = MessageBox.Show(Window.GetWindow(owner), $"{fileName}: {choice}?", "MMA", MessageBoxButton.YesNoCancel);
                if (answer == MessageBoxResult.Cancel)
                {
                    result.Cancelled = true;
                    break;
                }
                result.ResultSet.Add(answer == MessageBoxResult.Yes ? "Y" : "N");
            }
            return Task.FromResult(result);
        }
    }
}
