/*
 * Serves the event-edit screen's two actions against one edit view model and one open-event
 * request: fetching initial data and saving. Run moves the work onto the thread pool, and Dispatch
 * picks a handler from the action string. The first initial-data call loads or prepares the event
 * according to the request's mode, then sets IsLoaded so later calls reuse the view model's state.
 * Saving binds the posted data into the view model's edit data and passes it to Save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Schedule;
using ViewModel = LanvaNo.ViewModel;

public class ScheduleEventEditHandler
{
    private readonly ViewModel.Schedule.ScheduleEventEditVM editor;
    private readonly ScheduleOpenEventObj request;
    /// <summary>
    /// Set only after LoadEventAsync finishes without throwing; if loading throws, it stays false
    /// and the next initial-data request loads again.
    /// </summary>
    internal bool IsLoaded { get; private set; }

    internal ScheduleEventEditHandler(ViewModel.Schedule.ScheduleEventEditVM editor, ScheduleOpenEventObj request)
    {
        this.editor = editor;
        this.request = request;
    }

    public Task<ApiResult> Run(ApiParams p)
    {
        // Task.Run unwraps the Task returned by Dispatch, so the caller awaits the handler's own
        // result rather than an outer task.
        return Task.Run(() => this.Dispatch(p));
    }

    private Task<ApiResult> Dispatch(ApiParams p)
    {
        // An unknown action throws NotSupportedException instead of returning an error
        // result.
        var method = p.Action;
        return method switch
        {
            "SCHEDULE_EVENT_EDIT_GET_INITIAL_DATA" => this.GetInitialData(),
            "SCHEDULE_EVENT_EDIT_SAVE_DATA" => Task.FromResult(this.SaveData(p)),
            _ => throw new NotSupportedException()
        };
    }

    private async Task<ApiResult> GetInitialData()
    {
        if (!IsLoaded)
        {
            await LoadEventAsync();
            IsLoaded = true;
        }

        var readOnly = editor.IsReadOnly;
        var initial = new ScheduleEventEditInitialObj
        {
            Event = ScheduleEventEditDataObj.From(editor.GetInitialData()),
            IsReadOnly = readOnly,
            CanDuplicate = !readOnly && editor.CanDuplicate,
            Calendars = editor.Calendars.Select(ScheduleCalendarObj.From).ToList(),
            Labels = editor.Labels.Select(ScheduleLabelObj.From).ToList(),
            TimeZones = TimeZoneInfo.GetSystemTimeZones().Select(static tz => new ScheduleTimeZoneObj
            {
                Id = tz.Id,
                Name = tz.DisplayName
            }).ToList(),
            EditorUrl = this.EditorUrl,
            CanEditRecurrence = editor.CanEditRecurrence,
            RecurrenceText = editor.CreateRecurrenceText()
        };
        return ApiResult.Success(initial);
    }

    private string EditorUrl
    {
        get => "app://message/editor/editor.html";
    }

    private ApiResult SaveData(ApiParams p)
    {
        var result = editor.Save(this.ParseEditData(p));
        return ApiResult.Success(result);
    }

    internal ViewModel.Schedule.ScheduleEventEditVM.EditData ParseEditData(ApiParams p)
    {
        var data = RequestBinder.Bind<ScheduleEventEditDataObj>(p.Data);
        return data.ToData();
    }

    private async Task LoadEventAsync()
    {
        var editMode = request.ToEditMode();
        switch (editMode)
        {
            case ScheduleEditMode.Edit:
                // Edit and Open load the same target and series flag and differ only in the last
                // argument: false for Edit, true for Open.
                await editor.LoadEventAsync(request.Target.ToTarget(), request.AllSeries, false);
                break;

            case ScheduleEditMode.Open:
                await editor.LoadEventAsync(request.Target.ToTarget(), request.AllSeries, true);
                break;

            case ScheduleEditMode.Create:
                // Create mode reads only Start, End and CalendarId from the request, and a null
                // CalendarId is passed as -1.
                editor.SetUpDefaultData(ScheduleFormat.ParseDateTime(request.Start), ScheduleFormat.ParseDateTime(request.End), request.CalendarId ?? -1);
                break;

            case ScheduleEditMode.Duplicate:
                await editor.DuplicateAsync(request.Target.ToTarget());
                break;

            default:
                // Any other enum value stops loading here, so IsLoaded stays false.
                throw new NotSupportedException(string.Format("Unsupported edit mode: {0}", editMode));
        }
    }
}
