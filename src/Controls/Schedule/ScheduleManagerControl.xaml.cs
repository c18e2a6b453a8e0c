/*
 * Hosts the schedule web page in a WebView and keeps it in step with the desktop view models. Once
 * the page's DOM has loaded, the control subscribes to label, tree, loading-status, event and
 * view-option changes. It forwards each change to the page as a script callback, run on the UI
 * dispatcher and skipped once isClosed is set. Requests sent back from the page arrive in
 * OnScriptMessage, which dispatches them by method name to dialog-driven handlers that call
 * ScheduleManagerVM. On the first Loaded, two DispatcherTimers start that periodically synchronize
 * subscription calendars and connected groups; StopTimer detaches them.
 */
using Jaldevo.App.Web;
using LanvaNo.JavaScripts;
using LanvaNo.Managers;
using LanvaNo.Settings;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Schedule;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Options.Schedule;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.Web.Apps.Schedule;
using LanvaNo.Windows.Mail;
using LanvaNo.Windows.Schedule;
using Jaldevo.Model.Types;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Schedule;

public partial class ScheduleManagerControl : DataBrowser
{
    /// <summary>
    /// Resolved through MailVM on every access rather than cached, so each subscribe, unsubscribe
    /// and timer check reads whatever MailVM.GetScheduleVM returns at that moment.
    /// </summary>
    private ScheduleVM ScheduleVM => MailVM.GetScheduleVM();

    protected override String ViewKey => this.GetViewKey();

    private ScheduleManagerVM ViewModel
    {
        get => MailVM.GetScheduleManagerVM();
    }

    /// <summary>
    /// The handler removes itself first. Without this, a second Loaded would create and start a
    /// second pair of timers while the first pair kept ticking.
    /// </summary>
    private void ScheduleManagerControl_Loaded(object sender, RoutedEventArgs e)
    {
        Loaded -= this.ScheduleManagerControl_Loaded;

        this.StartTimer();
    }

    /// <summary>
    /// Hands the link to the view model, then tells the page to show its import flow through
    /// onImportCalendar with no argument.
    /// </summary>
    public void RequestSubscription(String link)
    {
        this.ViewModel.RequestSubscription(link);
        this.ExecuteScript(nameof(IScheduleDataBrowserScript.onImportCalendar), null);
    }

    /// <summary>
    /// Builds a file-scheme URL for the "Schedule" entry point under the web root, tagged with the
    /// formatted app version. For example, if the current option is the schedule and the panel
    /// width is 320, the query carries Screen=schedule and Width=320; any other option gives
    /// Screen=setting.
    /// </summary>
    private String BuildPageUrl()
    {
        var root = ApplicationManager.GetWebRoot();
        var entryPoint = "Schedule";
        var appVersion = this.GetFormattedAppVersion();
        var queryParams = new Dictionary<String, String>();
        queryParams.Add("Screen", MailVM.Current.CurrentOption.IsSchedule ? "schedule" : "setting");
        queryParams.Add("Width", UserPreference.Current.PrimaryPanelWidth.ToString());

        var path = WebUtils.GetAppPath(root, entryPoint, appVersion, queryParams);
        var url = WebUtils.BuildUri(WebUtils.UriScheme.File, path);

        return url;
    }

    /// <summary>
    /// The view key is set before anything else. Per-item label and tree handlers are attached
    /// before the collection handlers, so items that already exist are covered from the start.
    /// </summary>
    protected override void OnWebViewDomContentLoaded()
    {
        this.SetViewKey();

        this.ObserveLabels();
        this.ObserveTree();

        ((INotifyCollectionChanged)LabelManager.Default.Labels).CollectionChanged += this.Labels_CollectionChanged;
        ScheduleManager.Default.ScheduleLoadingStatusChanged += this.ScheduleManager_ScheduleLoadingStatusChanged;
        ((INotifyPropertyChanged)this.ScheduleVM).PropertyChanged += this.ScheduleVM_PropertyChanged;
        this.ScheduleVM.TreeRoot.CollectionChanged += this.Tree_CollectionChanged;
        this.ScheduleVM.EventsChanged += this.ScheduleVM_EventsChanged;
        ScheduleOptionVM.Current.ViewOption.PropertyChanged += this.ViewOption_PropertyChanged;
    }

    /// <summary>
    /// isClosed is set first, so any dispatcher callback that runs after this point skips
    /// ExecuteScript. The unsubscriptions mirror those in OnWebViewDomContentLoaded, and the view
    /// key is saved before base disposal.
    /// </summary>
    protected override void OnWebViewDisposed()
    {
        this.isClosed = true;

        ScheduleManager.Default.ScheduleLoadingStatusChanged -= this.ScheduleManager_ScheduleLoadingStatusChanged;
        ((INotifyPropertyChanged)this.ScheduleVM).PropertyChanged -= this.ScheduleVM_PropertyChanged;
        this.ScheduleVM.TreeRoot.CollectionChanged -= this.Tree_CollectionChanged;
        this.ScheduleVM.EventsChanged -= this.ScheduleVM_EventsChanged;
        ((INotifyCollectionChanged)LabelManager.Default.Labels).CollectionChanged -= this.Labels_CollectionChanged;
        ScheduleOptionVM.Current.ViewOption.PropertyChanged -= this.ViewOption_PropertyChanged;

        this.UnobserveLabels();
        this.UnobserveTree();

        this.SaveViewKey();
        base.OnWebViewDisposed();
    }

    /// <summary>
    /// Unobserves first, so running this again after every collection change never attaches a
    /// handler twice. Each group and calendar is recorded so that UnobserveTree can later detach
    /// from exactly these objects, even after they leave the tree. A group's Calendars collection
    /// is routed to Tree_CollectionChanged, so adding a calendar to any group rebuilds the whole
    /// observation.
    /// </summary>
    private void ObserveTree()
    {
        UnobserveTree();

        foreach (var group in this.ScheduleVM.TreeRoot)
        {
            observedGroups.Add(group);

            group.Calendars.CollectionChanged += Tree_CollectionChanged;
            group.Model.PropertyChanged += Tree_PropertyChanged;

            foreach (var calendar in group.Calendars)
            {
                observedCalendars.Add(calendar);
                calendar.Model.PropertyChanged += Tree_PropertyChanged;
            }
        }
    }

    /// <summary>
    /// Detaches from the remembered objects rather than the current tree, because items already
    /// removed from the tree would otherwise keep their handlers.
    /// </summary>
    private void UnobserveTree()
    {
        foreach (var group in observedGroups)
        {
            group.Model.PropertyChanged -= Tree_PropertyChanged;
            group.Calendars.CollectionChanged -= Tree_CollectionChanged;
        }

        observedGroups.Clear();

        foreach (var calendar in observedCalendars)
        {
            calendar.Model.PropertyChanged -= Tree_PropertyChanged;
        }
        observedCalendars.Clear();
    }

    private void ScheduleManager_ScheduleLoadingStatusChanged(object sender, LoadingStatus status)
    {
        this.PostStatus();
    }

    /// <summary>
    /// Only the two selection-existence properties lead to a status post; any other property name
    /// returns early. The leading true only lets each condition sit on its own line.
    /// </summary>
    private void ScheduleVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (true
            && e.PropertyName != nameof(this.ScheduleVM.IsSelectedGroupsExist)
            && e.PropertyName != nameof(this.ScheduleVM.IsSelectedGroupsNotExist))
        {
            return;
        }

        this.PostStatus();
    }

    /// <summary>
    /// Fires for both the root collection and each group's Calendars. Re-observing gives new groups
    /// and calendars their handlers, then status and the tree are refreshed, since the set of
    /// selected groups may have changed.
    /// </summary>
    private void Tree_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        this.ObserveTree();

        this.PostStatus();
        this.PostRefreshTree();
    }

    /// <summary>
    /// Any property change on a group or calendar model only redraws the tree; it does not post
    /// status.
    /// </summary>
    private void Tree_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        this.PostRefreshTree();
    }

    private void ScheduleVM_EventsChanged(object sender, EventArgs e)
    {
        this.PostRefreshEvents();
    }

    /// <summary>
    /// Any view-option property change asks the page to lay itself out again.
    /// </summary>
    private void ViewOption_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        MailVM.GetDispatcher().Invoke(() =>
        {
            if (!this.isClosed)
            {
                this.ExecuteScript(nameof(IScheduleDataBrowserScript.onRefreshLayout), null);
            }
        });
    }

    /// <summary>
    /// Clears earlier label subscriptions before subscribing to every current label, so each label
    /// carries at most one handler from this control.
    /// </summary>
    private void ObserveLabels()
    {
        UnobserveLabels();

        foreach (var label in LabelManager.Default.Labels)
        {
            this.observedLabels.Add(label);
            label.PropertyChanged += this.Label_PropertyChanged;
        }
    }

    private void UnobserveLabels()
    {
        foreach (var label in this.observedLabels)
        {
            label.PropertyChanged -= this.Label_PropertyChanged;
        }

        this.observedLabels.Clear();
    }

    /// <summary>
    /// Rebinds the per-label handlers to the new label set, then redraws labels on the page.
    /// </summary>
    private void Labels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        this.ObserveLabels();
        this.PostRefreshLabels();
    }

    private void Label_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        this.PostRefreshLabels();
    }

    /// <summary>
    /// Invoke runs synchronously on the UI dispatcher, so ExecuteScript always runs on the UI
    /// thread, whichever thread raised the change. The isClosed check sits inside the callback, so
    /// it sees the state at the moment the callback runs. The other Post methods follow the same
    /// pattern.
    /// </summary>
    private void PostRefreshLabels()
    {
        MailVM.GetDispatcher().Invoke(() =>
        {
            if (!this.isClosed)
            {
                this.ExecuteScript(nameof(IScheduleDataBrowserScript.onRefreshLabels), null);
            }
        });
    }

    private void PostRefreshEvents()
    {
        MailVM.GetDispatcher().Invoke(() =>
        {
            if (!this.isClosed)
            {
                this.ExecuteScript(nameof(IScheduleDataBrowserScript.onRefreshEvents), null);
            }
        });
    }

    /// <summary>
    /// scheduleHandler.Status is read inside the dispatcher callback, so the page receives the
    /// status as it is when the call runs, not when the event fired.
    /// </summary>
    private void PostStatus()
    {
        MailVM.GetDispatcher().Invoke(() =>
        {
            if (!this.isClosed)
            {
                this.ExecuteScript(nameof(IScheduleDataBrowserScript.onStatus), this.scheduleHandler.Status);
            }
        });
    }

    private void PostRefreshTree()
    {
        MailVM.GetDispatcher().Invoke(() =>
        {
            if (!this.isClosed)
            {
                this.ExecuteScript(nameof(IScheduleDataBrowserScript.onRefreshTree), null);
            }
        });
    }

    /// <summary>
    /// The method-name field is matched against nameof of the handler methods, so renaming a
    /// handler changes the name the page must send. Synchronous handlers are wrapped in
    /// Task.FromResult to fit RunAsync. Unrecognized names fall through to scheduleHandler.
    /// </summary>
    public override Task<ApiResult> OnScriptMessage(ApiParams param)
    {
        switch (param.Parser.Parse<String>(ApiConstants.ScriptMessageApiMethodNameField))
        {
            case nameof(ImportIcsFile):
                return ApiResult.RunAsync(() => this.ImportIcsFile(param));
            case nameof(OpenEventEditor):
                return ApiResult.RunAsync(() => Task.FromResult(this.OpenEventEditor(param)));
            case nameof(ExportCalendar):
                return ApiResult.RunAsync(() => this.ExportCalendar(param));
            case nameof(DeleteGroup):
                return ApiResult.RunAsync(() => this.DeleteGroup(param));
            case nameof(DeleteCalendar):
                return ApiResult.RunAsync(() => this.DeleteCalendar(param));
            case nameof(DeleteEvent):
                return ApiResult.RunAsync(() => this.DeleteEvent(param));
            case nameof(ExportEvent):
                return ApiResult.RunAsync(() => this.ExportEvent(param));
            case nameof(NewEventLabel):
                return ApiResult.RunAsync(() => this.NewEventLabel(param));
            case nameof(RegisterCloudCalendar):
                return ApiResult.RunAsync(() => Task.FromResult(this.RegisterCloudCalendar()));
            case nameof(OpenSettings):
                return ApiResult.RunAsync(this.OpenSettings);
            case nameof(OpenLabels):
                return ApiResult.RunAsync(() => Task.FromResult(this.OpenLabels()));
            default:
                return this.scheduleHandler.OnScriptMessage(param);
        }
    }

    /// <summary>
    /// Opens a single-file .ics picker and imports into the requested collection only when the user
    /// confirms. A cancelled dialog still returns Success.
    /// </summary>
    private async Task<ApiResult> ImportIcsFile(ApiParams param)
    {
        var request = param.As<ScheduleCalendarRequestObj>();
        var collectionId = request.GetCollectionId();
        this.ViewModel.GetCalendar(collectionId.Value);
        var dlg = IOManager.BuildOpenFileDialog();
        dlg.Multiselect = false;
        dlg.Filter = "iCalendar(*.ics)|*.ics";

        // The using declaration disposes the dialog when the method ends, which is after the
        // awaited import.
        using var _dlg = dlg;
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            await this.ViewModel.ImportCalendarFileAsync(collectionId.Value, dlg.FileName);
        }

        return ApiResult.Success();
    }

    private ApiResult OpenEventEditor(ApiParams param)
    {
        var request = param.As<ScheduleOpenEventObj>();
        ScheduleEventEdit.Edit(request, this.BuildDialogOption());
        return ApiResult.Success();
    }

    /// <summary>
    /// The suggested file name comes from the calendar title; a calendar titled "Work" suggests
    /// Work.ics. With OverwritePrompt off, choosing an existing file is not confirmed. The
    /// completion toast appears only after the export has been awaited.
    /// </summary>
    private async Task<ApiResult> ExportCalendar(ApiParams param)
    {
        var request = param.As<ScheduleCalendarRequestObj>();
        var collectionId = request.GetCollectionId();
        var calendar = this.ViewModel.GetCalendar(collectionId.Value);

        var dlg = IOManager.BuildSaveFileDialog();
        dlg.Filter = "iCalendar(*.ics)|*.ics";
        dlg.FileName = $"{calendar.Title}.ics";
        dlg.OverwritePrompt = false;
        dlg.CheckPathExists = true;

        using var _dlg = dlg;
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            await this.ViewModel.ExportCalendarFileAsync(calendar.Id, dlg.FileName);
            this.Alert("toast.scheduler.calendar.exportComplete");
        }

        return ApiResult.Success();
    }

    /// <summary>
    /// Connected groups get the disconnect wording and all other groups get the delete wording.
    /// Both then go through the same DeleteGroupAsync.
    /// </summary>
    private async Task<ApiResult> DeleteGroup(ApiParams param)
    {
        var request = param.As<ScheduleGroupRequestObj>();
        var dbId = request.GetDbId();
        var group = this.ViewModel.GetGroup(dbId.Value);
        var textKey = group.Type == ScheduleGroupType.Connected
            ? "message.scheduler.tree.disconnectGroup.confirm"
            : "message.scheduler.tree.deleteGroup.confirm";

        if (this.Confirm(textKey))
        {
            await this.ViewModel.DeleteGroupAsync(group.Id);
        }

        return ApiResult.Success();
    }

    private async Task<ApiResult> DeleteCalendar(ApiParams param)
    {
        var request = param.As<ScheduleCalendarRequestObj>();
        var collectionId = request.GetCollectionId();
        var calendar = this.ViewModel.GetCalendar(collectionId.Value);

        if (this.Confirm("message.confirmCollectionDelete"))
        {
            await this.ViewModel.DeleteCalendarAsync(calendar.Id);
        }

        return ApiResult.Success();
    }

    /// <summary>
    /// The event is selected, using the IsAll scope, before the confirmation is shown. If the user
    /// declines, the selection stays and nothing is deleted. On confirm, deletion is followed by
    /// the static RemoveExcludedException with the same id and scope.
    /// </summary>
    private async Task<ApiResult> DeleteEvent(ApiParams param)
    {
        var request = param.As<ScheduleEventActionObj>();
        await this.ViewModel.SelectEventAsync(request.Event.Id, request.IsAll);

        if (this.Confirm("message.confirmEventDelete"))
        {
            await this.ViewModel.DeleteEventAsync(request.Event.Id, request.IsAll);
            ScheduleManagerVM.RemoveExcludedException(request.Event.Id, request.IsAll);
        }

        return ApiResult.Success();
    }

    /// <summary>
    /// The occurrence is fetched only to name the file: a summary of "Standup" suggests
    /// Standup.ics. The export itself uses the event id and the IsAll scope.
    /// </summary>
    private async Task<ApiResult> ExportEvent(ApiParams param)
    {
        var request = param.As<ScheduleEventActionObj>();
        var occurrence = await this.ViewModel.GetEventOccurrenceAsync(request.Event.Id);
        var dlg = IOManager.BuildSaveFileDialog();
        dlg.Filter = "iCalendar(*.ics)|*.ics";
        dlg.FileName = $"{occurrence.Summary}.ics";
        dlg.OverwritePrompt = false;
        dlg.CheckPathExists = true;

        using var _dlg = dlg;
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            await this.ViewModel.ExportEventFileAsync(request.Event.Id, request.IsAll, dlg.FileName);
            this.Alert("toast.scheduler.event.exportComplete");
        }

        return ApiResult.Success();
    }

    /// <summary>
    /// Selects the event with true before opening the label editor. A label is created for that
    /// event only when the dialog returns true, using the name and color entered.
    /// </summary>
    private async Task<ApiResult> NewEventLabel(ApiParams param)
    {
        var request = param.As<ScheduleEventActionObj>();
        await this.ViewModel.SelectEventAsync(request.Event.Id, true);

        var dlg = MailLabelEditWindow.Edit(null);
        dlg.LayoutTransform = this.BuildDialogOption();
        if (dlg.ShowDialog() == true)
        {
            await this.ViewModel.CreateLabelAsync(request.Event.Id, dlg.Data.Name, dlg.Data.Color);
        }

        return ApiResult.Success();
    }

    /// <summary>
    /// Shown modally through dispatcher Invoke, so the call blocks until the window closes. Success
    /// is returned however the window was closed.
    /// </summary>
    private ApiResult RegisterCloudCalendar()
    {
        MailVM.GetDispatcher().Invoke(() =>
        {
            var window = new CloudCalendarRegisterWindow();
            window.LayoutTransform = this.BuildDialogOption();
            window.ShowDialog();
        });
        return ApiResult.Success();
    }

    /// <summary>
    /// Opens the account window for the currently selected account at its Schedule option page, and
    /// awaits it before reporting Success.
    /// </summary>
    private async Task<ApiResult> OpenSettings()
    {
        var mailVM = MailVM.GetMailVM();
        await MailAccountWindow.Open(mailVM, mailVM.SelectedAccount, this.BuildDialogOption(), LanvaNo.Windows.OptionPage.Schedule);

        return ApiResult.Success();
    }

    /// <summary>
    /// After the modal label manager closes, both labels and events are redrawn, so the page shows
    /// whatever the window changed.
    /// </summary>
    private ApiResult OpenLabels()
    {
        var window = LabelManagerWindow.Create(isAddition: false);
        window.LayoutTransform = this.BuildDialogOption();
        window.ShowDialog();

        this.PostRefreshLabels();
        this.PostRefreshEvents();

        return ApiResult.Success();
    }

    /// <summary>
    /// Both timers start at one second, so the first synchronization happens about a second after
    /// load; each tick then sets the longer interval. The interval handler is removed before it is
    /// added, so exactly one registration remains.
    /// </summary>
    private void StartTimer()
    {
        this.subscriptionCalendarsSynchronizeTimer = new();
        this.connectedGroupsSynchronizeTimer = new System.Windows.Threading.DispatcherTimer();

        this.subscriptionCalendarsSynchronizeTimer.Tick += this.SubscriptionCalendarsSynchronizeTimer_Tick;
        this.connectedGroupsSynchronizeTimer.Tick += this.ConnectedGroupsSynchronizeTimer_Tick;
        Loading.Default.SubscribeIntervalChanged -= this.ScheduleManagerControl_SubscribeIntervalChanged;
        Loading.Default.SubscribeIntervalChanged += this.ScheduleManagerControl_SubscribeIntervalChanged;
        this.subscriptionCalendarsSynchronizeTimer.Interval = TimeSpan.FromSeconds(1);
        this.connectedGroupsSynchronizeTimer.Interval = TimeSpan.FromSeconds(1);
        this.subscriptionCalendarsSynchronizeTimer.Start();
        this.connectedGroupsSynchronizeTimer.Start();
    }

    /// <summary>
    /// With no selected groups, the tick returns before changing the interval, so it keeps checking
    /// every second until groups exist. The interval is set before the await, so a slow sync does
    /// not leave a one-second schedule. Because this is async void, exceptions are caught and
    /// logged here rather than escaping to the dispatcher.
    /// </summary>
    private async void SubscriptionCalendarsSynchronizeTimer_Tick(object? sender, EventArgs e)
    {
        if (!this.ScheduleVM.IsSelectedGroupsExist)
        {
            return;
        }

        this.subscriptionCalendarsSynchronizeTimer.Interval = this.GetSubscribeIntervalTimeSpan();
        try
        {
            await this.ScheduleVM.SynchronizeSubscriptionCalendarsAsync();
        }
        catch (Exception ex)
        {
            Log.Write(ex, "Schedule", "SubscriptionCalendarsSynchronizeTimer_Tick");
        }
    }

    /// <summary>
    /// Null checks are needed because the timers exist only after the first Loaded. Each timer is
    /// stopped and its tick handler removed.
    /// </summary>
    public void StopTimer()
    {
        Loading.Default.SubscribeIntervalChanged -= this.ScheduleManagerControl_SubscribeIntervalChanged;

        if (this.subscriptionCalendarsSynchronizeTimer is not null)
        {
            this.subscriptionCalendarsSynchronizeTimer.Stop();
            this.subscriptionCalendarsSynchronizeTimer.Tick -= this.SubscriptionCalendarsSynchronizeTimer_Tick;
        }

        if (this.connectedGroupsSynchronizeTimer is not null)
        {
            this.connectedGroupsSynchronizeTimer.Stop();
            this.connectedGroupsSynchronizeTimer.Tick -= this.ConnectedGroupsSynchronizeTimer_Tick;
        }
    }

    /// <summary>
    /// Maps the setting to a duration. Any value not listed falls back to two hours, the same as
    /// TwoHours.
    /// </summary>
    private TimeSpan GetSubscribeIntervalTimeSpan()
    {
        switch (Loading.Default.SubscribeInterval)
        {
            case ScheduleSubscribeInterval.OneMinute:
                return TimeSpan.FromMinutes(1);
            case ScheduleSubscribeInterval.OneHour:
                return TimeSpan.FromHours(1);
            case ScheduleSubscribeInterval.TwoHours:
                return TimeSpan.FromHours(2);
            case ScheduleSubscribeInterval.FourHours:
                return TimeSpan.FromHours(4);
            case ScheduleSubscribeInterval.EightHours:
                return TimeSpan.FromHours(8);
            case ScheduleSubscribeInterval.TwentyFourHours:
                return TimeSpan.FromHours(24);
            default:
                return TimeSpan.FromHours(2);
        }
    }

    private void ScheduleManagerControl_SubscribeIntervalChanged(object? sender, Types.Schedule.ScheduleSubscribeInterval e)
    {
        this.ResetSubscriptionCalendarsSynchronizeTimer();
    }

    /// <summary>
    /// Stop followed by Start restarts the countdown, so the new interval is measured from the
    /// change. Switching to OneHour makes the next tick one hour later. This also replaces the
    /// one-second start interval, so a change made before any groups are selected delays the first
    /// sync by the full interval.
    /// </summary>
    private void ResetSubscriptionCalendarsSynchronizeTimer()
    {
        this.subscriptionCalendarsSynchronizeTimer.Stop();
        this.subscriptionCalendarsSynchronizeTimer.Interval = this.GetSubscribeIntervalTimeSpan();
        this.subscriptionCalendarsSynchronizeTimer.Start();
    }

    /// <summary>
    /// After the first tick that finds selected groups, connected groups sync on a fixed
    /// five-minute interval, independent of the subscribe setting. Failures are logged, as in the
    /// subscription tick.
    /// </summary>
    private async void ConnectedGroupsSynchronizeTimer_Tick(object? sender, EventArgs e)
    {
        if (!this.ScheduleVM.IsSelectedGroupsExist)
        {
            return;
        }

        this.connectedGroupsSynchronizeTimer.Interval = TimeSpan.FromMinutes(5);

        try
        {
            await this.ViewModel.SynchronizeConnectedGroupAsync();
        }
        catch (Exception ex)
        {
            Log.Write(ex, "Schedule", "ConnectedGroupsSynchronizeTimer_Tick");
        }
    }
}
