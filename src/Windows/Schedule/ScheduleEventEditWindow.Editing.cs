/*
 * Runs the window side of a web-hosted event editor: it opens a window for each event occurrence
 * or reuses one already open, answers the page's Save, Duplicate, NewLabel and Close actions, and
 * controls when the window may close. Three flags work together on closing. allowClose lets
 * OnClosing pass straight through, saving blocks a second save and any close prompt while a save
 * runs, and closePending stops close prompts from overlapping. Unsaved changes are detected by
 * calling the page's hasChanges() script.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using App = System.Windows.Application;
using LanvaNo.Common;
using LanvaNo.Controls;
using LanvaNo.MessageCore;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.ViewModel.WebApps;
using LanvaNo.Web.Apps.Schedule;
using LanvaNo.Windows.Mail;

namespace LanvaNo.Windows.Schedule;

public partial class ScheduleEventEditWindow : ApiWindowBase
{
	/// <summary>
	/// Once true, OnClosing lets the close go ahead without asking; nothing in this file sets it
	/// back to false.
	/// </summary>
	private bool allowClose;

	private bool saving;

	private bool closePending;

	protected override string PageUrl
	{
		get
		{
			string text = "FullEvent";
			UserConfig userConfig = UserConfig.Current;
			string text2 = "EventEdit_";
			string name = WindowUtils.GetWindowKey(this);
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Personal projects open the page in "Schedule" mode and all others in "TeamEvent"
			// mode.
			dictionary.Add("CalendarMode", ProjectUtils.IsPersonalProject(ProjectUtils.GetProject(IM3App.ProjectId)) ? "Schedule" : "TeamEvent");
			// The whole request is serialized into the EventId query value, not just an id.
			dictionary.Add("EventId", WebUtils.Serialize(this.request));
			dictionary.Add(WebAppsManagerVM.ThemeQuery, CurrentUserProvider.Current.IsLightTheme ? WebAppsManagerVM.LightThemeValue : WebAppsManagerVM.DarkThemeValue);
			dictionary.Add("TimeZone", TimeZoneInfo.Local.Id);
			return WebApps.GetAppUrl(text, userConfig.GetWindowQuery(text2, name, dictionary));
		}
	}

	internal static void Open(ScheduleOpenEventObj request, Window owner)
	{
		// Only requests for existing events can match an open window, so each new-event request
		// gets a fresh window.
		ScheduleEventEditWindow existing = FindOpenedEditWindow(request);
		if (existing != null)
		{
			WindowUtils.ShowNormal(existing);
			existing.Activate();
			return;
		}
		new ScheduleEventEditWindow(request, owner).Show();
	}

	private static ScheduleEventEditWindow FindOpenedEditWindow(ScheduleOpenEventObj request)
	{
		if (!request.IsExistingEvent())
		{
			return null;
		}
		ScheduleManagerVM.EventTarget target = request.Target.ToTarget();
		// Windows match on event id and on editing occurrence index, where a series edit counts as
		// a null index, so a series window and a single-occurrence window for the same event can
		// be open together.
		return App.Current.Windows.OfType<ScheduleEventEditWindow>().FirstOrDefault(isEditingThisOccurrence);
		bool isEditingThisOccurrence(ScheduleEventEditWindow window)
		{
			if (IsOpen(window))
			{
				return window.IsEditing(target.Id, GetEditingOccurrenceIndex(request));
			}
			return false;
		}
	}

	internal static void CloseDeletedEventWindows(ScheduleManagerVM.EventTarget target, bool allSeries)
	{
		// Deleting the series, or an event with no occurrence index, closes every window on that
		// event id; otherwise only the window for that exact occurrence closes.
		bool isWholeEventDeleted = allSeries || !target.OccurrenceIndex.HasValue;
		// The matches are copied to a list first because closing windows changes
		// App.Current.Windows during the loop.
		foreach (ScheduleEventEditWindow item in App.Current.Windows.OfType<ScheduleEventEditWindow>().Where(isEditingTargetEvent).ToList())
		{
			item.CloseWithoutConfirm();
		}
		bool isEditingTargetEvent(ScheduleEventEditWindow window)
		{
			if (!IsOpen(window))
			{
				return false;
			}
			if (isWholeEventDeleted)
			{
				return window.IsEditingEvent(target.Id);
			}
			return window.IsEditing(target.Id, target.OccurrenceIndex);
		}
	}

	internal static void CloseAllWithoutConfirm()
	{
		foreach (ScheduleEventEditWindow item in App.Current.Windows.OfType<ScheduleEventEditWindow>().Where((ScheduleEventEditWindow x) => IsValid(x)).ToList())
		{
			item.CloseWithoutConfirm();
		}
	}

	private void CloseWithoutConfirm()
	{
		allowClose = true;
		Close();
	}

	private static int? GetEditingOccurrenceIndex(ScheduleOpenEventObj request)
	{
		// For example, AllSeries with OccurrenceIndex 3 yields null, so this window matches only a
		// null-index target.
		if (request.AllSeries)
		{
			return null;
		}
		return request.Target.OccurrenceIndex;
	}

	private bool IsEditingEvent(int eventId)
	{
		if (!request.IsExistingEvent())
		{
			return false;
		}
		return request.Target.Id == eventId;
	}

	private bool IsEditing(int eventId, int? occurrenceIndex)
	{
		if (!IsEditingEvent(eventId))
		{
			return false;
		}
		return GetEditingOccurrenceIndex(request) == occurrenceIndex;
	}

	public override Task<ApiResult> ExecuteAsync(ApiParams param)
	{
		switch (ApiUtils.GetAction(param.Action, "ScheduleEvent"))
		{
		case "Save":
			return UiAsync(() => SaveEvent(param));
		case "Duplicate":
			return UiAsync(DuplicateEvent);
		case "NewLabel":
			return UiAsync(NewLabel);
		case "Close":
			// This path does not set allowClose, so the close still goes through the
			// unsaved-changes prompt in OnClosing.
			return UiAsync(() => Task.FromResult(CloseEditWindow()));
		default:
			return handler.Run(param);
		}
	}

	private async Task<ApiResult> SaveEvent(ApiParams param)
	{
		if (saving)
		{
			throw new InvalidOperationException("The event is already being saved.");
		}
		saving = true;
		try
		{
			ScheduleEventEditVM.EditData data = handler.ParseEditData(param);
			if (viewModel.IsRecurrenceChanged(data) && Equals(MessageUtils.Ask(this, "Recurring event", "Save the changes to all occurrences?", Orientation.Horizontal), "Cancel"))
			{
				return new ApiResult(false);
			}
			// The editor refuses an event that ends before it starts, a read-only event and a
			// calendar that can't take events; the window then stays open.
			if (!await viewModel.SaveEvent(data))
			{
				return new ApiResult(false);
			}
			allowClose = true;
			// Close is posted rather than called, so the API result reaches the page before the
			// window goes away.
			UiThread.BeginInvoke(Close);
			return ApiResult.Ok();
		}
		finally
		{
			saving = false;
		}
	}

	private async Task<ApiResult> DuplicateEvent()
	{
		// Declining the prompt keeps this window and opens no duplicate.
		if (await HasChanges() && !MessageUtils.Confirm(this, "Discard the unsaved changes and duplicate the event?"))
		{
			return new ApiResult(false);
		}
		ScheduleOpenEventObj duplicateRequest = new ScheduleOpenEventObj();
		duplicateRequest.Target = request.Target;
		duplicateRequest.Mode = "Duplicate";
		Open(duplicateRequest, Owner);
		allowClose = true;
		UiThread.BeginInvoke(Close);
		return ApiResult.Ok();
	}

	private async Task<ApiResult> NewLabel()
	{
		MailLabelEditWindow labelWindow = new MailLabelEditWindow(null);
		labelWindow.Owner = this;
		if (labelWindow.ShowDialog() != true)
		{
			// A cancelled label dialog returns a null result to the page.
			return new ApiResult(null);
		}
		MailLabel label = await viewModel.CreateLabel(labelWindow.Label.Name, labelWindow.Label.Color);
		return new ApiResult(ScheduleLabelObj.From(label));
	}

	private ApiResult CloseEditWindow()
	{
		UiThread.BeginInvoke(Close);
		return ApiResult.Ok();
	}

	protected override async void OnClosing(CancelEventArgs e)
	{
		if (allowClose)
		{
			base.OnClosing(e);
			return;
		}
		// The close is cancelled up front because WPF reads e.Cancel before the await below
		// resumes; an approved close is then issued again through BeginInvoke with allowClose set.
		e.Cancel = true;
		if (saving || closePending)
		{
			return;
		}
		closePending = true;
		try
		{
			// If the page hasn't loaded, the window counts as having no changes and closes without
			// a prompt.
			bool hasChanges = handler.IsLoaded;
			if (hasChanges)
			{
				hasChanges = await HasChanges();
			}
			if (!hasChanges || MessageUtils.Confirm(this, "Discard the unsaved changes?"))
			{
				allowClose = true;
				UiThread.BeginInvoke(Close);
			}
		}
		catch (Exception ex)
		{
			// A failure is only logged, and the window stays open.
			Jaldevo.App.Tools.Logger.Instance.LogError("ScheduleEventEditWindow.OnClosing", ex);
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
			// The script result comes back as JSON text, so a true value arrives as the string
			// "true".
			return await WebView.ExecuteScriptAsync("hasChanges()") == "true";
		}
		catch (InvalidOperationException ex)
		{
			Jaldevo.App.Tools.Logger.Instance.LogError("ScheduleEventEditWindow: Could not check the event for changes.", ex);
			// If the check fails, the window counts as unchanged so that it can still close.
			return false;
		}
	}
}
