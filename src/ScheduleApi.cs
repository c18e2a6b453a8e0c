/*
 * Routes schedule requests from the web page to the schedule view model and turns the results into
 * response objects. Run hands each request to RunOnDispatcher, which queues Dispatch on the WPF
 * dispatcher, and Dispatch then picks a handler from the action string. Handlers read a typed
 * request from the parameter data and call the view model. They wrap any returned model objects
 * through the From mappers of the web types. All handlers reach the view model through SchedVM,
 * and because they start on the dispatcher, their awaited view-model calls resume there too.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Types.Schedule;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.Web.Apps.Schedule;

// Handlers for the schedule endpoints. Each request is run on the WPF
// dispatcher thread.
public class ScheduleApi {
    /// <summary>
    /// Strings the page receives as a status value; BuildStatus sets SubscriptionRequested while a
    /// subscription link is pending.
    /// </summary>
    internal const string StatusMessage         = "status";
    internal const string RefreshTree           = "refreshTree";
    internal const string RefreshEvents         = "refreshEvents";
    internal const string RefreshOptions        = "refreshOptions";
    internal const string RefreshLabels         = "refreshLabels";
    internal const string SubscriptionRequested = "subscriptionRequested";

    /// <summary>
    /// Read from VMLocator on every access rather than cached, so each handler uses whatever view
    /// model the locator holds at that moment.
    /// </summary>
    private ScheduleManagerVM SchedVM => LanvaNo.ViewModel.VMLocator.ScheduleManager;

    /// <summary>
    /// The returned task completes only when the handler's own task does, not merely when the
    /// handler has been started on the dispatcher.
    /// </summary>
    public Task<ApiResult> Run(ApiParams ap) {
        return RunOnDispatcher(() => Dispatch(ap));
    }

    // Invoke on the WPF Dispatcher thread.
    internal static Task<ApiResult> RunOnDispatcher(Func<Task<ApiResult>> action) {
        // InvokeAsync yields a task whose result is the handler's task; Unwrap flattens it so
        // callers see the handler's result and exceptions. SystemIdle is the lowest dispatcher
        // priority, so queued requests wait behind rendering, input and other pending dispatcher
        // work.
        return System.Windows.Application.Current.Dispatcher.InvokeAsync(action,
            System.Windows.Threading.DispatcherPriority.SystemIdle).Task.Unwrap();
    }

    private Task<ApiResult> Dispatch(ApiParams ap) {
        var action = ap.Action;
        // Matching is ordinal and case-sensitive, so "LoadData" falls to default, and an unknown
        // or null action throws InvalidOperationException. Synchronous handlers are wrapped in
        // Task.FromResult so every branch returns Task<ApiResult>.
        switch (action) {
            case "loaddata":               return Task.FromResult(LoadData());
            case "isrefreshevents":        return Task.FromResult(IsRefreshEvents());
            case "loadtree":               return Task.FromResult(LoadTree());
            case "loadoptions":            return Task.FromResult(LoadOptions());
            case "getoptionlabels":        return Task.FromResult(GetLabels());
            case "viewtype":               return Task.FromResult(SetView(ap));
            case "viewtime":               return Task.FromResult(SetVisibleTime(ap));
            case "isselected":             return Task.FromResult(SetIsSelected(ap));
            case "deletecalendar":         return DeleteCalendar(ap);
            case "getoccurrencedetails":   return GetEventSummary(ap);
            case "moveevent":              return MoveEvent(ap);
            case "deleteevent":            return RemoveEvent(ap);
            case "save":                   return SaveEvent(ap);
            case "copyevent":              return CopyEvent(ap);
            case "loadoccurrence3":        return GetEventsInRange(ap);
            case "creategroup":            return CreateGroup(ap);
            case "renamegroup":            return RenameGroup(ap);
            case "movegroup":              return MoveGroup(ap);
            case "createcalendar":         return CreateCalendar(ap);
            case "savecalendar":           return SaveCalendar(ap);
            case "movecalendar":           return MoveCalendar(ap);
            case "sendsubscriptionrequest": return SaveSubscription(ap);
            // importholidays only fetches the country list with each country's checked state;
            // storing the chosen countries is done by saveholiday.
            case "importholidays":         return GetHolidayCountries();
            case "saveholiday":            return SaveHoliday(ap);
            case "deletegroup":            return DeleteGroup(ap);
            default:
                throw new InvalidOperationException();
        }
    }

    private ApiResult LoadData() {
        // Returns the same object BuildStatus builds for the status push, so a poll and a push
        // carry the same fields.
        return ApiResult.Success(BuildStatus());
    }

    private ApiResult IsRefreshEvents() {
        return ApiResult.Success(SchedVM.RefreshEvents);
    }

    /// <summary>
    /// Build the live ScheduleStatusObj for the status push.
    /// </summary>
    internal LanvaNo.Web.Apps.Schedule.ScheduleStatusObj BuildStatus() {
        var status = SchedVM.GetLiveGatewayStatus();
        LanvaNo.Web.Apps.Schedule.ScheduleStatusObj data =
            new LanvaNo.Web.Apps.Schedule.ScheduleStatusObj();
        // Item1 and Item2 are the ready and loading flags from the view model's live status.
        data.IsReady = status.Item1;
        data.IsLoading = status.Item2;
        // A subscription handed to the tab waits for the page's subscription form.
        if (SchedVM.SubscriptionRequestLink != null) {
            // When no link is pending, Status and Message keep whatever defaults a new
            // ScheduleStatusObj has.
            data.Status = SubscriptionRequested;
            data.Message = SchedVM.SubscriptionRequestLink;
        }
        return data;
    }

    private ApiResult LoadTree() {
        var list = SchedVM.LoadTreeObjects();
        // Each tuple pairs a group (Item1) with a calendar list (Item2); CreateGroup reuses this
        // mapper so a new group has the same shape as a tree entry.
        var outList = list.Select(x => ScheduleGroupObj.From(x.Item1, x.Item2)).ToList();
        return ApiResult.Success(outList);
    }

    private async Task<ApiResult> DeleteCalendar(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleCalendarRequestObj>();
        // A missing CalendarId becomes 0 rather than failing here. The same ?? 0 rule covers the
        // main group or calendar id in the handlers below, while target, after and before ids pass
        // through as sent.
        await SchedVM.DeleteCalendarAsync(req.CalendarId ?? 0);
        return ApiResult.Success();
    }

    private async Task<ApiResult> GetEventSummary(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleEventActionObj>();
        var eventOccurrence = await SchedVM.GetEventOccurrenceAsync(req.Target.ToTarget());
        ScheduleEventSummaryObj obj = new ScheduleEventSummaryObj();
        // Uses the same ScheduleOccurrenceObj.From mapper as the range query, so a summary's event
        // matches the entries in a range list.
        obj.Event = ScheduleOccurrenceObj.From(eventOccurrence);
        // A null content is sent as empty so Content is never null in the response.
        obj.Content = eventOccurrence.Event.Content ?? string.Empty;
        return ApiResult.Success(obj);
    }

    private async Task<ApiResult> MoveEvent(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleEventActionObj>();
        // Both dates use the page's date format (ScheduleFormat); start and end are passed unchanged,
        // with no check that start precedes end.
        var start = ScheduleFormat.ParseDateTime(req.Start);
        var end = ScheduleFormat.ParseDateTime(req.End);
        // AllSeries is forwarded unchanged here, as in the delete, save and copy handlers.
        await SchedVM.MoveEventAsync(req.Target.ToTarget(), req.AllSeries, start, end);
        return ApiResult.Success();
    }

    private async Task<ApiResult> RemoveEvent(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleEventActionObj>();
        // The target's occurrence index identifies which occurrence is meant, since an event alone
        // may cover several occurrences.
        await SchedVM.DeleteEventAsync(req.Target.ToTarget(), req.AllSeries);
        return ApiResult.Success();
    }

    private async Task<ApiResult> SaveEvent(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleEventActionObj>();
        // Besides the target and AllSeries, LabelId is the only request field this handler uses,
        // so it changes just the label.
        await SchedVM.SaveEventLabelAsync(req.Target.ToTarget(), req.AllSeries, req.LabelId);
        return ApiResult.Success();
    }

    private async Task<ApiResult> CopyEvent(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleEventActionObj>();
        // Unlike MoveEvent, a null Start or End is passed as null instead of being parsed, so
        // either date may be omitted.
        await SchedVM.CopyEventAsync(req.Target.ToTarget(), req.AllSeries,
            req.Start == null ? null : ScheduleFormat.ParseDateTime(req.Start),
            req.End == null ? null : ScheduleFormat.ParseDateTime(req.End));
        return ApiResult.Success();
    }

    private async Task<ApiResult> GetEventsInRange(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleEventRangeObj>();
        var start = ScheduleFormat.ParseDateTime(req.Start);
        var end = ScheduleFormat.ParseDateTime(req.End);
        // Only visible calendars are searched; the range bounds come from the same date format as
        // MoveEvent.
        var occurrences = await SchedVM.GetEventsInRangeAsync(start, end, req.LabelFilter?.ToFilter());
        return ApiResult.Success(occurrences.Select(ScheduleOccurrenceObj.From).ToList());
    }

    private async Task<ApiResult> CreateGroup(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleGroupRequestObj>();
        var r = await SchedVM.CreateGroupAsync(req.Name);
        // The fresh group is mapped with an empty calendar list, since it has none yet.
        return ApiResult.Success(ScheduleGroupObj.From(r, new System.Collections.Generic.List<ScheduleCalendar>()));
    }

    private async Task<ApiResult> RenameGroup(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleGroupRequestObj>();
        await SchedVM.RenameGroupAsync(req.GroupId ?? 0, req.Name);
        return ApiResult.Success();
    }

    private async Task<ApiResult> MoveGroup(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleGroupRequestObj>();
        // TargetGroupId is forwarded as sent, with no 0 default, unlike GroupId.
        await SchedVM.MoveGroupAsync(req.GroupId ?? 0, req.TargetGroupId);
        return ApiResult.Success();
    }

    private async Task<ApiResult> CreateCalendar(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleCalendarRequestObj>();
        var calendar = await SchedVM.CreateCalendarAsync(req.GroupId ?? 0, req.Name,
            ScheduleFormat.ParseColor(req.Color));
        return ApiResult.Success(ScheduleCalendarObj.From(calendar));
    }

    private async Task<ApiResult> SaveCalendar(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleCalendarRequestObj>();
        await SchedVM.SaveCalendarAsync(req.CalendarId ?? 0, req.Name,
            ScheduleFormat.ParseColor(req.Color));
        return ApiResult.Success();
    }

    private async Task<ApiResult> MoveCalendar(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleCalendarRequestObj>();
        await SchedVM.MoveCalendarAsync(req.CalendarId ?? 0,
            req.GroupId ?? 0, req.AfterCalendarId, req.BeforeCalendarId);
        return ApiResult.Success();
    }

    private async Task<ApiResult> SaveSubscription(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleSubscriptionRequestObj>();
        // The argument order differs from a natural reading of the request: the view model takes
        // url, color, then name.
        await SchedVM.SaveSubscriptionAsync(req.Url, ScheduleFormat.ParseColor(req.Color), req.Name);
        return ApiResult.Success();
    }

    private async Task<ApiResult> GetHolidayCountries() {
        var countries = await SchedVM.GetCountriesAsync();
        // Each tuple is read as country code (Item1), display name (Item2) and checked flag
        // (Item3).
        var outList = countries.Select(item => new HolidayCountryObj {
            CountryCode = item.Item1,
            CountryName = item.Item2,
            IsChecked = item.Item3,
        }).ToList();
        return ApiResult.Success(outList);
    }

    private async Task<ApiResult> SaveHoliday(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleHolidayRequestObj>();
        // CountryCodes is forwarded exactly as the page sent it.
        await SchedVM.SaveHolidayAsync(req.CountryCodes);
        return ApiResult.Success();
    }

    private async Task<ApiResult> DeleteGroup(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleGroupRequestObj>();
        await SchedVM.DeleteGroupAsync(req.GroupId ?? 0);
        return ApiResult.Success();
    }

    private ApiResult LoadOptions() {
        // Reads the current options only, changing nothing; the view handlers below are the ones
        // that write them.
        return ApiResult.Success(ScheduleViewOptionsObj.From(SchedVM.Options));
    }

    private ApiResult SetView(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleViewRequestObj>();
        // Null members leave the current setting unchanged.
        SchedVM.SetView(req.ViewMode, req.DayCount, null, req.SplitView);
        return ApiResult.Success();
    }

    private ApiResult SetVisibleTime(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleViewRequestObj>();
        // The time scale is a number of minutes; a missing value leaves it unchanged.
        SchedVM.SetView(null, null, req.TimeScaleMinutes, null);
        return ApiResult.Success();
    }

    private ApiResult SetIsSelected(ApiParams ap) {
        var req = ap.Data.GetValue<ScheduleViewRequestObj>();
        // A missing Selected deselects rather than keeping the current value, because null becomes
        // false.
        SchedVM.IsSelected = req.Selected ?? false;
        return ApiResult.Success();
    }

    private ApiResult GetLabels() {
        // ToList runs while still on the dispatcher, so the view model's labels are read now
        // rather than lazily when the result is used later.
        return ApiResult.Success(SchedVM.Labels.Select(ScheduleLabelObj.From).ToList());
    }
}
