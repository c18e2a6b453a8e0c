/*
 * Hosts the browser-based schedule page and keeps it in step with the schedule view model.
 * View-model, tree and label changes become named messages posted to the page on the UI thread,
 * and each post is dropped once isClosed is set by ReleaseSubscriptions. Page requests arrive
 * through InvokeApiAsync: the actions listed there, which open dialogs and windows, run on the UI
 * thread, and every other action goes to scheduleHandler. Two DispatcherTimers start on the first
 * Loaded event and sync subscription calendars and connected groups, but only while the app is in
 * the foreground. Handlers on nested groups, calendars and labels are recorded in the observed
 * lists so they can be detached before being attached again.
 */
using Microsoft.Identity.Client;
using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.ViewModel.WebApps;
using LanvaNo.Web;
using LanvaNo.Web.Apps;
using LanvaNo.Web.Apps.Schedule;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Schedule;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using Forms = System.Windows.Forms;

namespace LanvaNo.Controls.Schedule {
    public partial class ScheduleManagerControl : BrowserControlBase {
        /// <summary>
        /// ScheduleVM and ViewModel both resolve through the same GetViewModel call, and the code
        /// below uses them interchangeably.
        /// </summary>
        private ScheduleManagerVM ScheduleVM => this.ViewModel;
        private ScheduleManagerVM ViewModel => this.GetViewModel<ScheduleManagerVM>();

        protected override string ControlKey => nameof(ScheduleManagerControl);

        /// <summary>
        /// The handler removes itself first, so the timers are created only once. StartTimer builds
        /// new timers without stopping old ones, so a second Loaded event would otherwise leave two
        /// pairs running.
        /// </summary>
        private void ScheduleManagerControl_Loaded(object sender, RoutedEventArgs e) {
            this.Loaded -= this.ScheduleManagerControl_Loaded;

            this.StartTimer();
        }

        /// <summary>
        /// The view model opens the request window, and then the page is told to open its
        /// subscription calendars view, with no payload.
        /// </summary>
        public void RequestSubscription(string link) {
            this.ViewModel.OpenSubscriptionRequestWindow(link);
            this.PostMessageToPage("OpenSubscriptionCalendars", null);
        }

        /// <summary>
        /// Builds the address of index.html for the current app from the init id and two query
        /// values, then prefixes the virtual host name.
        /// </summary>
        private string BuildPageUrl() {
            var app = this.CurrentApp;
            var path = "index.html";
            var initId = this.GetInitId();
            var queries = new Dictionary<string, string>();
            // The theme value follows the user's theme option.
            queries[LanvaNo.ViewModel.WebApps.WebAppsManagerVM.ThemeQuery] = CurrentUserProvider.Current.IsLightTheme ? WebAppsManagerVM.LightThemeValue : WebAppsManagerVM.DarkThemeValue;
            // The cache-bust query carries the UI culture name, such as "en-US", so the URL
            // differs for each UI culture.
            queries[LanvaNo.ViewModel.WebApps.WebAppsManagerVM.CacheBustQuery] = CultureInfo.CurrentUICulture.Name;
            var pageUrl = CurrentApp.GetPageUrl(app, path, initId, queries);
            // Plain string concatenation, so the host name and the page URL must already fit
            // together without a separator being added here.
            return WebAppsManagerVM.VirtualHostName + pageUrl;
        }

        /// <summary>
        /// The top-level collection handlers only see adds and removes. ObserveLabels and
        /// ObserveTree attach to the items present now, so property edits on those items are seen
        /// too.
        /// </summary>
        protected override void InitializeSubscriptions() {
            base.InitializeSubscriptions();

            this.ViewModel.ScheduleLoadingStatusChanged += this.ScheduleManager_ScheduleLoadingStatusChanged;
            this.ScheduleVM.PropertyChanged += this.ScheduleVM_PropertyChanged;
            this.ScheduleVM.Tree.CollectionChanged += this.Tree_CollectionChanged;
            this.ScheduleVM.EventsChanged += this.ScheduleVM_EventsChanged;
            this.ViewOptions.PropertyChanged += this.ViewOption_PropertyChanged;
            this.ViewModel.Root.CollectionChanged += this.Labels_CollectionChanged;
            this.ObserveLabels();
            this.ObserveTree();
        }

        protected override void ReleaseSubscriptions() {
            // Set before anything is detached, so UI-thread callbacks already queued by the Post
            // methods find the flag and post nothing.
            this.isClosed = true;

            // StopTimer also detaches the SubscribeIntervalChanged handler that StartTimer
            // attached.
            this.StopTimer();
            this.ScheduleVM.PropertyChanged -= this.ScheduleVM_PropertyChanged;
            this.ScheduleVM.Tree.CollectionChanged -= this.Tree_CollectionChanged;
            this.ScheduleVM.EventsChanged -= this.ScheduleVM_EventsChanged;
            this.ViewOptions.PropertyChanged -= this.ViewOption_PropertyChanged;
            this.ViewModel.ScheduleLoadingStatusChanged -= this.ScheduleManager_ScheduleLoadingStatusChanged;
            this.ViewModel.Root.CollectionChanged -= this.Labels_CollectionChanged;
            this.UnobserveLabels();
            this.UnobserveTree();

            // The base release runs last, after this control's own handlers are removed.
            base.ReleaseSubscriptions();
        }

        /// <summary>
        /// Unobserving first prevents double subscription when this runs again from
        /// Tree_CollectionChanged. Each group's Items collection also routes to
        /// Tree_CollectionChanged, so adding one calendar to a group re-observes the whole tree.
        /// </summary>
        private void ObserveTree() {
            this.UnobserveTree();

            foreach (var group in this.ScheduleVM.Tree) {
                this.observedGroups.Add(group);
                group.PropertyChanged += this.Tree_PropertyChanged;
                group.Items.CollectionChanged += this.Tree_CollectionChanged;
                foreach (var calendar in group.Items) {
                    this.observedCalendars.Add(calendar);
                    calendar.PropertyChanged += this.Tree_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Detaches using the recorded lists rather than the current tree, so groups and calendars
        /// already removed from the tree still lose their handlers.
        /// </summary>
        private void UnobserveTree() {
            foreach (var group in this.observedGroups) {
                group.PropertyChanged -= this.Tree_PropertyChanged;
                group.Items.CollectionChanged -= this.Tree_CollectionChanged;
            }
            this.observedGroups.Clear();

            foreach (var calendar in this.observedCalendars) {
                calendar.PropertyChanged -= this.Tree_PropertyChanged;
            }
            this.observedCalendars.Clear();
        }

        private void ScheduleManager_ScheduleLoadingStatusChanged(object sender, LoadingStatus status) {
            this.PostStatus();
        }

        private void ScheduleVM_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only replacing Root or changing SelectedLabels resends the status; every other
            // property change is ignored here.
            if (e.PropertyName == nameof(ScheduleVM.Root) || e.PropertyName == nameof(ScheduleVM.SelectedLabels)) {
                this.PostStatus();
            }
        }

        /// <summary>
        /// Shared by the top-level Tree and each group's Items. The handler re-observes first so
        /// new items are tracked, then asks the page to refresh the tree and resends the status.
        /// </summary>
        private void Tree_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            this.ObserveTree();
            this.PostRefreshTree();
            this.PostStatus();
        }

        /// <summary>
        /// A property change on any group or calendar refreshes the tree only, without resending
        /// the status.
        /// </summary>
        private void Tree_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            this.PostRefreshTree();
        }

        private void ScheduleVM_EventsChanged(object sender, EventArgs e) {
            this.PostRefreshEvents();
        }

        private void ViewOption_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Options can change from any thread. The message is posted on the UI thread, and only
            // while the control is still open.
            this.InvokeOnUIThread(() => {
                if (!this.isClosed) {
                    this.PostMessageToPage("OptionsUpdated", null);
                }
            });
        }

        /// <summary>
        /// Works the same way as ObserveTree, but for the labels directly in Root. Nested items are
        /// not walked.
        /// </summary>
        private void ObserveLabels() {
            this.UnobserveLabels();

            foreach (var label in this.ViewModel.Root) {
                this.observedLabels.Add(label);
                label.PropertyChanged += this.Label_PropertyChanged;
            }
        }

        private void UnobserveLabels() {
            foreach (var label in this.observedLabels) {
                label.PropertyChanged -= this.Label_PropertyChanged;
            }
            this.observedLabels.Clear();
        }

        /// <summary>
        /// Adds and removes in Root re-attach label handlers before the page refreshes its labels.
        /// </summary>
        private void Labels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            this.ObserveLabels();
            this.PostRefreshLabels();
        }

        private void Label_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            this.PostRefreshLabels();
        }

        /// <summary>
        /// Each Post method marshals to the UI thread and re-checks isClosed inside the callback,
        /// because the control can be released between queuing and running.
        /// </summary>
        private void PostRefreshLabels() {
            this.InvokeOnUIThread(() => {
                if (!this.isClosed) {
                    this.PostMessageToPage("RefreshLabels", null);
                }
            });
        }

        private void PostRefreshEvents() {
            this.InvokeOnUIThread(() => {
                if (!this.isClosed) {
                    this.PostMessageToPage("RefreshEvents", null);
                }
            });
        }

        private void PostStatus() {
            this.InvokeOnUIThread(() => {
                if (!this.isClosed) {
                    // BuildStatus is called inside the callback, so the page gets the state at
                    // posting time, not at the time the event was raised.
                    this.PostMessageToPage("ScheduleStatus", this.scheduleHandler.BuildStatus());
                }
            });
        }

        private void PostRefreshTree() {
            this.InvokeOnUIThread(() => {
                if (!this.isClosed) {
                    this.PostMessageToPage("RefreshTree", null);
                }
            });
        }

        /// <summary>
        /// Page requests that open dialogs and windows run on the UI thread. Names not listed here
        /// go to the schedule handler.
        /// </summary>
        public override Task<ApiResult> InvokeApiAsync(ApiParams param) {
            // Action names are matched exactly, and the match is case-sensitive.
            var name = param.Action;
            switch (name) {
                case "ImportScheduleData": return this.RunOnUIThread(() => this.ImportIcsFile(param));
                case "ExportCalendarData": return this.RunOnUIThread(() => this.ExportCalendar(param));
                case "DeleteGroupData": return this.RunOnUIThread(() => this.DeleteGroup(param));
                case "DeleteCalendarData": return this.RunOnUIThread(() => this.DeleteCalendar(param));
                case "DeleteEventData": return this.RunOnUIThread(() => this.DeleteEvent(param));
                case "ExportEventData": return this.RunOnUIThread(() => this.ExportEvent(param));
                case "NewEventLabelData": return this.RunOnUIThread(() => this.NewEventLabel(param));
                // Synchronous helpers are wrapped in Task.FromResult to fit the task-returning
                // signature that RunOnUIThread takes here.
                case "RegisterCalendarData": return this.RunOnUIThread(() => Task.FromResult(this.RegisterCloudCalendar()));
                case "ShowOptionData": return this.RunOnUIThread(() => this.OpenSettings());
                case "ShowMailLabels": return this.RunOnUIThread(() => Task.FromResult(this.OpenLabels()));
                case "ShowEventEditing": return this.RunOnUIThread(() => Task.FromResult(this.OpenEventEditor(param)));
            }
            // Any action not listed above is passed unchanged to scheduleHandler.
            return this.scheduleHandler.Run(param);
        }

        private async Task<ApiResult> ImportIcsFile(ApiParams param) {
            var request = param.To<ScheduleCalendarRequestObj>();
            var vm = this.ViewModel;
            var calendarId = request.CalendarId;
            // The request must carry a calendar id, because it is read through Value here and
            // again for the import.
            vm.GetCalendar(calendarId.Value);

            // The dialog is declared outside the try block so the finally block can dispose it
            // even if ShowDialog or the import throws.
            Forms.OpenFileDialog dialog = null;
            try {
                dialog = new Forms.OpenFileDialog();
                dialog.Multiselect = false;
                dialog.Title = "Import";
                // Cancelling returns the same empty ApiResult as a finished import, so the page
                // cannot tell the two apart.
                if (dialog.ShowDialog() == Forms.DialogResult.OK) {
                    await vm.ScheduleImport(calendarId.Value, dialog.FileName);
                }
            }
            finally {
                dialog?.Dispose();
            }
            return new ApiResult();
        }

        private ApiResult OpenEventEditor(ApiParams param) {
            var request = param.To<ScheduleOpenEventObj>();
            // The editor window is owned by the active window. The call returns at once with an
            // empty result, without waiting for the edit.
            ScheduleEventEditWindow.Open(request, CR_Controls.GetActiveWindow(this));
            return new ApiResult();
        }

        private async Task<ApiResult> ExportCalendar(ApiParams param) {
            var request = param.To<ScheduleCalendarRequestObj>();
            var vm = this.ViewModel;
            var calendarId = request.CalendarId;
            var calendar = vm.GetCalendar(calendarId.Value);
            Forms.SaveFileDialog dialog = null;
            try {
                dialog = new Forms.SaveFileDialog();
                dialog.Title = "Export";
                // The suggested file name is the calendar's name. OverwritePrompt makes the user
                // confirm before an existing file is replaced.
                dialog.FileName = calendar.Name;
                dialog.CreatePrompt = false;
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog() == Forms.DialogResult.OK) {
                    await vm.ScheduleSave(calendar, dialog.FileName);
                    // The completion message appears only after the save has been awaited, and
                    // never when the dialog is cancelled.
                    CR_Showing.ShowMessageBox(this, "End export.");
                }
            }
            finally {
                dialog?.Dispose();
            }
            return new ApiResult();
        }

        private async Task<ApiResult> DeleteGroup(ApiParams param) {
            var request = param.To<ScheduleGroupRequestObj>();
            var vm = this.ViewModel;
            var groupId = request.GroupId;
            var group = vm.GetGroup(groupId.Value);
            // Subscription groups get the unsubscribe wording and other groups the delete wording,
            // but both paths call DeleteGroupAsync.
            var message = group.Type == ScheduleGroupType.Subscription ? "Do you want to unsubscribe the selected group?" : "Do you want to delete the selected group?";
            if (this.ShowConfirmationDialog(message)) {
                await vm.DeleteGroupAsync(group.Id);
            }
            return new ApiResult();
        }

        private async Task<ApiResult> DeleteCalendar(ApiParams param) {
            var request = param.To<ScheduleCalendarRequestObj>();
            var vm = this.ViewModel;
            var calendarId = request.CalendarId;
            var calendar = vm.GetCalendar(calendarId.Value);
            var message = "Do you want to delete the selected calendar?";
            if (this.ShowConfirmationDialog(message)) {
                await vm.DeleteCalendarAsync(calendar.Id);
            }
            return new ApiResult();
        }

        private async Task<ApiResult> DeleteEvent(ApiParams param) {
            var request = param.To<ScheduleEventActionObj>();
            var vm = this.ViewModel;
            var eventId = request.Target.ToTarget();
            // The occurrence is selected before the confirmation is shown, so the selection
            // changes even if the user then cancels.
            await vm.SelectEventOccurrence(eventId, request.AllSeries);
            var message = "Do you want to delete the selected event?";
            if (this.ShowConfirmationDialog(message)) {
                await vm.DeleteEventAsync(eventId, request.AllSeries);
                // Edit windows for the deleted event are closed only after the delete completes.
                // AllSeries is passed so a whole-series delete can close windows for every
                // occurrence.
                ScheduleEventEditWindow.CloseDeletedEventWindows(eventId, request.AllSeries);
            }
            return new ApiResult();
        }

        private async Task<ApiResult> ExportEvent(ApiParams param) {
            var request = param.To<ScheduleEventActionObj>();
            var vm = this.ViewModel;
            var eventId = request.Target.ToTarget();
            // The occurrence is fetched here only to use the event title as the suggested file
            // name. The save itself works from the id and the AllSeries flag.
            var eventOccurrence = await vm.GetEventOccurrenceAsync(eventId);

            Forms.SaveFileDialog dialog = null;
            try {
                dialog = new Forms.SaveFileDialog();
                dialog.Title = "Export";
                dialog.FileName = eventOccurrence.Event.Title;
                dialog.CreatePrompt = false;
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog() == Forms.DialogResult.OK) {
                    await vm.ScheduleSave(eventId, request.AllSeries, dialog.FileName);
                    CR_Showing.ShowMessageBox(this, "End export.");
                }
            }
            finally {
                dialog?.Dispose();
            }
            return new ApiResult();
        }

        private async Task<ApiResult> NewEventLabel(ApiParams param) {
            var request = param.To<ScheduleEventActionObj>();
            var vm = this.ViewModel;
            var eventId = request.Target.ToTarget();
            // Passing true selects the occurrence with the series flag set before the label dialog
            // opens.
            await vm.SelectEventOccurrence(eventId, true);

            // The edit window is built with null, and its Label supplies the new colour and name
            // once the dialog closes.
            var window = new MailLabelEditWindow(null);
            window.Owner = CR_Controls.GetActiveWindow(this);
            var result = window.ShowDialog();
            // ShowDialog returns a nullable bool, so both false and null skip label creation.
            if (result == true) {
                await vm.NewScheduleEventLabel(eventId, window.Label.Color, window.Label.Name);
            }
            return new ApiResult();
        }

        private ApiResult RegisterCloudCalendar() {
            // The dialog result is not read, so the page always gets an empty ApiResult.
            this.InvokeOnUIThread(() => {
                var window = new CloudCalendarRegisterWindow();
                window.Owner = CR_Controls.GetActiveWindow(this);
                window.ShowDialog();
            });
            return new ApiResult();
        }

        private async Task<ApiResult> OpenSettings() {
            var mailVM = this.ViewModel.GetRootViewModel<MailVM>();
            // Opens the mail options window for the active account on its Schedule page, owned by
            // the active window.
            await mailVM.OpenOptionWindow(mailVM.ActiveAccount, CR_Controls.GetActiveWindow(this), OptionPage.Schedule);
            return new ApiResult();
        }

        private ApiResult OpenLabels() {
            var window = new LabelManagerWindow(false);
            window.Owner = CR_Controls.GetActiveWindow(this);
            // The dialog is modal. After it closes, the page is told to refresh both labels and
            // events, whatever the user did in it.
            window.ShowDialog();
            this.PostRefreshLabels();
            this.PostRefreshEvents();
            return new ApiResult();
        }

        private void StartTimer() {
            // Both timers start at 2 seconds, so the first sync attempt comes shortly after load.
            // Each Tick handler then sets its real interval.
            this.subscriptionCalendarsSynchronizeTimer = new System.Windows.Threading.DispatcherTimer();
            this.subscriptionCalendarsSynchronizeTimer.Interval = TimeSpan.FromSeconds(2);
            this.subscriptionCalendarsSynchronizeTimer.Tick += this.SubscriptionCalendarsSynchronizeTimer_Tick;
            this.subscriptionCalendarsSynchronizeTimer.Start();

            this.connectedGroupsSynchronizeTimer = new System.Windows.Threading.DispatcherTimer();
            this.connectedGroupsSynchronizeTimer.Interval = TimeSpan.FromSeconds(2);
            this.connectedGroupsSynchronizeTimer.Tick += this.ConnectedGroupsSynchronizeTimer_Tick;
            this.connectedGroupsSynchronizeTimer.Start();

            // The handler is removed before it is added, so it stays registered once even if
            // StartTimer runs again.
            this.ScheduleVM.ScheduleManager.SubscribeIntervalChanged -= this.ScheduleManagerControl_SubscribeIntervalChanged;
            this.ScheduleVM.ScheduleManager.SubscribeIntervalChanged += this.ScheduleManagerControl_SubscribeIntervalChanged;
        }

        private async void SubscriptionCalendarsSynchronizeTimer_Tick(object sender, EventArgs e) {
            if (this.ScheduleVM.IsAppForeground()) {
                // The interval is reapplied from the user's setting on each foreground tick. While
                // the app stays in the background, the timer keeps its current interval and skips
                // syncing, so right after load it keeps checking every 2 seconds.
                this.subscriptionCalendarsSynchronizeTimer.Interval = this.GetSubscribeIntervalTimeSpan();
                await this.ScheduleVM.ScheduleSubscribeSynchronize();
            }
        }

        /// <summary>
        /// Public, and each timer is checked for null because this can run before Loaded has
        /// created them. The timers are stopped but not cleared.
        /// </summary>
        public void StopTimer() {
            this.ScheduleVM.ScheduleManager.SubscribeIntervalChanged -= this.ScheduleManagerControl_SubscribeIntervalChanged;

            if (this.subscriptionCalendarsSynchronizeTimer != null) {
                this.subscriptionCalendarsSynchronizeTimer.Stop();
                this.subscriptionCalendarsSynchronizeTimer.Tick -= this.SubscriptionCalendarsSynchronizeTimer_Tick;
            }
            if (this.connectedGroupsSynchronizeTimer != null) {
                this.connectedGroupsSynchronizeTimer.Stop();
                this.connectedGroupsSynchronizeTimer.Tick -= this.ConnectedGroupsSynchronizeTimer_Tick;
            }
        }

        /// <summary>
        /// Maps the chosen interval to a TimeSpan; for example, Days1 gives one day and Weeks1
        /// gives seven days. Any value not listed falls back to 60 minutes.
        /// </summary>
        private TimeSpan GetSubscribeIntervalTimeSpan() {
            switch (this.ScheduleVM.ScheduleManager.SelectedSubscribeInterval) {
            case ScheduleSubscribeInterval.Minutes1: return TimeSpan.FromMinutes(1);
            case ScheduleSubscribeInterval.Minutes10: return TimeSpan.FromMinutes(10);
            case ScheduleSubscribeInterval.Minutes30: return TimeSpan.FromMinutes(30);
            case ScheduleSubscribeInterval.Minutes60: return TimeSpan.FromMinutes(60);
            case ScheduleSubscribeInterval.Days1: return TimeSpan.FromDays(1);
            case ScheduleSubscribeInterval.Weeks1: return TimeSpan.FromDays(7);
            default: return TimeSpan.FromMinutes(60);
            }
        }

        private void ScheduleManagerControl_SubscribeIntervalChanged(object sender, ScheduleSubscribeInterval e) {
            this.ResetSubscriptionCalendarsSynchronizeTimer();
        }

        /// <summary>
        /// Stopping and restarting resets the countdown, so the new interval is counted from the
        /// moment of the change. The handler is attached only in StartTimer, after the timer
        /// exists.
        /// </summary>
        private void ResetSubscriptionCalendarsSynchronizeTimer() {
            this.subscriptionCalendarsSynchronizeTimer.Stop();
            this.subscriptionCalendarsSynchronizeTimer.Interval = this.GetSubscribeIntervalTimeSpan();
            this.subscriptionCalendarsSynchronizeTimer.Start();
        }

        private async void ConnectedGroupsSynchronizeTimer_Tick(object sender, EventArgs e) {
            if (this.ScheduleVM.IsAppForeground()) {
                // After the first foreground tick, group sync repeats every 60 seconds, whatever
                // subscription interval is chosen.
                this.connectedGroupsSynchronizeTimer.Interval = TimeSpan.FromSeconds(60);
                try {
                    // ConfigureAwait(true) resumes on the dispatcher thread, where the timer and
                    // the view model were touched before the await.
                    await this.ViewModel.SynchronizeGroupData().ConfigureAwait(true);
                }
                catch (Exception ex) {
                    // Errors are logged and swallowed so an exception cannot escape this async
                    // void handler. Later ticks still run.
                    Jaldevo.App.Tools.Logger.Instance.LogError(nameof(ScheduleManagerControl) + "." + nameof(this.ConnectedGroupsSynchronizeTimer_Tick), ex);
                }
            }
        }
    }
}
