/*
 * Hosts a web page that edits one schedule event and answers the page's API calls. Static helpers
 * either reuse the open editor for the same event and occurrence or open a new one, and close
 * editors whose event was deleted. The page's requests go to save, duplicate, new-label or close,
 * and any other request goes to the handler. Closing is gated by the allowClose, saving and
 * closePending flags: OnClosing cancels the first attempt, asks the page by script whether
 * anything changed, and may confirm with the user. It then sets allowClose and closes again
 * through the dispatcher.
 */
using Jaldevo.App.Web;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.Web.Apps.Schedule;
using LanvaNo.Windows.Mail;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TimeZoneInfo = System.TimeZoneInfo;

namespace LanvaNo.Windows.Schedule
{
    public partial class ScheduleEventEditWindow : ApiWindowBase
    {
        /// <summary>
        /// The URL is rebuilt on each read. The theme value comes from the current user's
        /// dark-theme preference, the local time zone id is passed, and the window id ties the page
        /// to this window.
        /// </summary>
        protected override string WebPageUrl
        {
            get
            {
                string page = StringResourceLoader.GetString(29602);
                PageImageLoader web = ContextFactory.Create();
                string route = StringResourceLoader.GetString(29527);
                string windowId = ControllerName.GetWindowId(this);
                var query = new Dictionary<string, string>();
                query.Add(StringResourceLoader.GetString(29496), CurrentUserProvider.GetCurrentUser().Preferences.IsDarkTheme
                    ? StringResourceLoader.GetString(28912)
                    : StringResourceLoader.GetString(29441));
                query.Add(StringResourceLoader.GetString(28859), TimeZoneInfo.Local.Id);
                return UrlResolver.Resolve(page, UrlBuilder.Build(web, route, windowId, query));
            }
        }

        #region open

        /// <summary>
        /// An editor already open for the same event and occurrence is activated and brought to
        /// front instead of opening a second one; otherwise a new owned window is shown modeless.
        /// </summary>
        internal static void Open(ScheduleOpenEventObj request, Window owner)
        {
            var editWindow = FindOpenedEditWindow(request);
            if (editWindow == null)
                new ScheduleEventEditWindow(request, owner).Show();
            else
            {
                WindowActivator.Activate(editWindow);
                WindowCloser2.BringToFront(editWindow);
            }
        }

        private static ScheduleEventEditWindow FindOpenedEditWindow(ScheduleOpenEventObj request)
        {
            // A request without an event, or for a new event such as a duplicate, never matches an
            // open window, so each one gets its own editor.
            if (!request.HasEvent || request.IsNewEvent)
                return null;

            var target = request.Target.ToEventTarget();
            // The match compares both event id and occurrence index, so two occurrences of one
            // recurring event can each have their own editor.
            return Application.Current.Windows.OfType<ScheduleEventEditWindow>()
                .FirstOrDefault(x => CardSaveValidator.IsOpen(x) && x.IsEditing(target.EventId, GetEditingOccurrenceIndex(request)));
        }

        internal static void CloseDeletedEventWindows(ScheduleManagerVM.EventTarget target, bool allSeries)
        {
            // Example: deleting occurrence 3 of event 10 with allSeries false closes only editors
            // of event 10 at index 3. With allSeries true, or with no occurrence index, every
            // editor of event 10 closes, whatever its occurrence.
            var wholeEventDeleted = allSeries || !target.OccurrenceIndex.HasValue;
            var list = Application.Current.Windows.OfType<ScheduleEventEditWindow>()
                .Where(x => CardSaveValidator.IsOpen(x)
                    && (wholeEventDeleted ? x.IsEditingEvent(target.EventId) : x.IsEditing(target.EventId, target.OccurrenceIndex)))
                .ToList();

            foreach (var w in list)
                w.CloseWithoutConfirm();
        }

        internal static void CloseAllWithoutConfirm()
        {
            // Windows not yet loaded are skipped.
            var list = Application.Current.Windows.OfType<ScheduleEventEditWindow>()
                .Where(x => x.IsLoaded)
                .ToList();

            foreach (var w in list)
                w.CloseWithoutConfirm();
        }

        private void CloseWithoutConfirm()
        {
            // Setting allowClose first makes OnClosing pass straight to the base, with no prompt
            // and no cancel.
            allowClose = true;
            Close();
        }

        #endregion

        #region init

        private static int? GetEditingOccurrenceIndex(ScheduleOpenEventObj request)
        {
            // A new event yields null even when its target has an index, so it only matches a
            // query with a null index.
            return request.IsNewEvent ? null : request.Target.OccurrenceIndex;
        }

        private bool IsEditingEvent(int eventId)
        {
            if (!request.HasEvent)
                return false;

            // The id is nullable; if it is null, comparing it with an int gives false.
            int? editingEventId = request.Target.EventId;
            return editingEventId == eventId;
        }

        /// <summary>
        /// Check id,occurence-index
        /// </summary>
        private bool IsEditing(int eventId, int? occurrenceIndex)
        {
            if (!IsEditingEvent(eventId))
                return false;

            return GetEditingOccurrenceIndex(request) == occurrenceIndex;
        }

        #endregion

        public override Task<ApiResult> DispatchApiCall(ApiParams param)
        {
            // The action value is read from the request data; the four known actions run on the UI
            // dispatcher.
            string action = ParamReader.GetValue(ApiParamsReader.GetData(param), StringResourceLoader.GetString(29040));
            if (action == StringResourceLoader.GetString(29050))
                return UiDispatcher.InvokeAsync(() => SaveEvent(param));
            if (action == StringResourceLoader.GetString(29028))
                return UiDispatcher.InvokeAsync(() => DuplicateEvent());
            if (action == StringResourceLoader.GetString(29011))
                return UiDispatcher.InvokeAsync(() => NewLabel());
            if (action == StringResourceLoader.GetString(28992))
                return UiDispatcher.InvokeAsync(() => Task.FromResult(CloseEditWindow()));
            return handler.HandleAsync(param);
        }

        private async Task<ApiResult> SaveEvent(ApiParams param)
        {
            // The saving flag rejects a second save while the first is awaited; OnClosing also
            // ignores close attempts during a save.
            if (saving)
                throw new InvalidOperationException(StringResourceLoader.GetString(30610));
            saving = true;

            try
            {
                var data = handler.GetEditData(param);
                if (viewModel.IsSame(data))//unchanged
                {
                    // If the data is unchanged, the user picks an option; one choice ends with a
                    // false result and saves nothing, while any other choice saves anyway.
                    if (Equals(OptionDialog.Show(this, StringResourceLoader.GetString(30514), StringResourceLoader.GetString(29905), Orientation.Horizontal, Array.Empty<object>()),
                        StringResourceLoader.GetString(29917)))
                        return ApiResultWrapper.Wrap(false);
                }

                await viewModel.SaveAsync(data);
                allowClose = true;
                // Close is deferred so the success result returns to the page first; allowClose
                // lets it bypass the prompt.
                UiDispatcher.BeginInvoke(Close);
                return ApiResultFactory.Success();
            }
            finally
            {
                // The flag is reset even when SaveAsync throws; the exception still reaches the
                // caller.
                saving = false;
            }
        }

        private async Task<ApiResult> DuplicateEvent()
        {
            // The user is asked only when the page reports changes; declining returns false and
            // keeps this window open.
            if (await HasChanges() && !MessageBoxService.Confirm(this, StringResourceLoader.GetString(28834)))
                return ApiResultWrapper.Wrap(false);

            var openObj = new ScheduleOpenEventObj
            {
                Target = request.Target,
                Mode = StringResourceLoader.GetString(28819),
            };
            // The new request reuses this event's target with a different mode and the same owner,
            // and is opened before this window closes.
            Open(openObj, Owner);

            allowClose = true;
            UiDispatcher.BeginInvoke(Close);
            return ApiResultFactory.Success();
        }

        private async Task<ApiResult> NewLabel()
        {
            // A modal label dialog owned by this window; cancelling returns a wrapped null to the
            // page.
            var dialog = new MailLabelEditWindow(null);
            dialog.Owner = this;
            if (dialog.ShowDialog() != true)
                return ApiResultWrapper.Wrap(null);

            // The label is created from the dialog's colour and name and returned to the page as
            // API data.
            var newLabel = await viewModel.AddLabelAsync(dialog.ViewModel.Color, dialog.ViewModel.Name);
            return ApiResultWrapper.Wrap(newLabel.ToApiData());
        }

        private ApiResult CloseEditWindow()
        {
            // No allowClose here, so OnClosing still checks for changes and may prompt.
            UiDispatcher.BeginInvoke(Close);
            return ApiResultFactory.Success();
        }

        #region save
        protected override async void OnClosing(CancelEventArgs e)
        {
            if (allowClose)
            {
                base.OnClosing(e);
                return;
            }

            // The handler is async void, so the cancel must be set before any await; the real
            // close is reissued later with allowClose set.
            e.Cancel = true;
            // closePending stops repeated close attempts from stacking prompts while the check is
            // awaited.
            if (saving || closePending)
                return;
            closePending = true;

            try
            {
                try
                {
                    // If the handler is not ready, the script is skipped and the event counts as
                    // unchanged.
                    bool changed = handler.IsReady && await HasChanges();
                    if (!changed || MessageBoxService.Confirm(this, StringResourceLoader.GetString(30335)))
                    {
                        allowClose = true;
                        UiDispatcher.BeginInvoke(Close);
                    }
                }
                catch (Exception ex)
                {
                    // On an error the window stays open, since allowClose was never set.
                    ExceptionLogger.Log(ApplicationSource.Current, ex);
                }
            }
            finally
            {
                closePending = false;
            }
        }

        private async Task<bool> HasChanges()
        {
            try
            {
                string result = await WebView.ExecuteScriptAsync(StringResourceLoader.GetString(28803));
                // Only one exact script result counts as changed; any other string means no
                // changes.
                return result == StringResourceLoader.GetString(28749);
            }
            catch (InvalidOperationException ex)
            {
                ErrorReporter.Report(ex, StringResourceLoader.GetString(28722), StringResourceLoader.GetString(29114));
                // After the report, a failed script call counts as no changes, so the window can
                // close without a prompt.
                return false;
            }
        }
        #endregion
    }
}
