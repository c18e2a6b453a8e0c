/*
 * Exercises the schedule page end to end. Most calls go to ScheduleApi by action name, and events
 * are saved through the event editor's handler. Occurrence listings go through
 * ApiRequestDispatcher as the page's JSON text. xUnit builds a new instance per test, so the
 * constructor points the static UserProfile.Active and VMLocator.ScheduleManager at a unique
 * temporary folder, and Dispose undoes it. Every helper reads that static state. Several tests
 * build a new ScheduleManagerVM on the same folder midway, to prove data reached the store and was
 * not only held in memory.
 */
using Jaldevo.App.Web;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Calendar;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.Web.Apps.Schedule;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The schedule page's jobs, through ScheduleApi and the event editor's handler, on a profile in a temporary folder.</summary>
    public class ScheduleTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each test its own folder, which Dispose deletes.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvano-schedule-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the profile that
        /// was active before the test replaced it.
        /// </summary>
        private readonly LanvaNo.Core.UserProfile profile = LanvaNo.Core.UserProfile.Active;

        public ScheduleTests()
        {
            LanvaNo.Core.UserProfile.Active = new LanvaNo.Core.UserProfile(folder);
            // The profile and the schedule store share one folder, so both read and write the same
            // files.
            VMLocator.ScheduleManager = new ScheduleManagerVM(new ScheduleManager(folder));
        }

        public void Dispose()
        {
            LanvaNo.Core.UserProfile.Active = profile;
            // Some tests create the folder themselves before writing, so it may not exist, and
            // Directory.Delete throws on a missing folder.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs one action on a new ScheduleApi and fails the test unless the result reports
        /// success. Data becomes a JToken so tests can index it like the page's JSON, or null when
        /// the action returns nothing.
        /// </summary>
        private static async Task<JToken> Call(string action, object data = null)
        {
            var result = await new ScheduleApi().Run(new ApiParams(action, data == null ? null : JObject.FromObject(data)));
            Assert.True(result.Result);
            return result.Data == null ? null : JToken.FromObject(result.Data);
        }

        /// <summary>The editor opened on a new event, or on the given request, saves the form.</summary>
        private static async Task<bool> SaveInEditor(object form, ScheduleOpenEventObj open = null)
        {
            // With no request given, the handler opens as for a new event on a one-hour slot on
            // January 5, 2026.
            var handler = new ScheduleEventEditHandler(new ScheduleEventEditVM(VMLocator.ScheduleManager),
                open ?? new ScheduleOpenEventObj { Mode = "create", Start = "2026-01-05T09:00:00", End = "2026-01-05T10:00:00" });
            // The initial data must be fetched before saving, because it chooses the calendar the
            // form has to carry back.
            var initial = (ScheduleEventEditInitialObj)(await handler.Run(new ApiParams("SCHEDULE_EVENT_EDIT_GET_INITIAL_DATA", null))).Data;
            // The page sends the form back with the calendar that the initial data chose.
            var data = JObject.FromObject(form);
            data["CalendarId"] = initial.Event.CalendarId;
            var result = await handler.Run(new ApiParams("SCHEDULE_EVENT_EDIT_SAVE_DATA", data));
            // The save's Data is a bool, and false means the editor refused the form, which the
            // refusal test relies on.
            return (bool)result.Data;
        }

        /// <summary>Lists the occurrences with the request as the page sends it: JSON text whose dates are text.</summary>
        private static async Task<JToken> List(string start, string end)
        {
            // The whole envelope of id, action and data is built as the page sends it and passed
            // as text, so the dispatcher's own parsing is covered.
            var request = new JObject { ["id"] = "1", ["action"] = "loadoccurrence3", ["data"] = new JObject { ["Start"] = start, ["End"] = end } };
            // DateParseHandling.None keeps dates in the reply as the strings written, so tests
            // compare them as text in the page's format instead of as DateTime values.
            var reply = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(await ApiRequestDispatcher.DispatchAsync(request.ToString(), new ScheduleApi().Run),
                new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None });
            // If result is false, the reply's message becomes the failure text.
            Assert.True((bool)reply["result"], (string)reply["message"]);
            return reply["data"];
        }

        [Fact]
        public async Task Calendar_MadeInAGroup_StandsInTheTree_AndStaysInTheStore()
        {
            var group = await Call("creategroup", new { Name = "Chartering" });
            var calendar = await Call("createcalendar", new { GroupId = (int)group["Id"], Name = "Fixtures", Color = "#336699" });
            Assert.Equal("#336699", (string)calendar["Color"]);

            // A new manager on the same folder drops what was held in memory, so the tree below
            // comes from the store.
            VMLocator.ScheduleManager = new ScheduleManagerVM(new ScheduleManager(folder));
            var tree = await Call("loadtree");
            var chartering = tree.Single(g => (string)g["Name"] == "Chartering");
            Assert.Equal(("Fixtures", "#336699"), ((string)chartering["Calendars"].Single()["Name"], (string)chartering["Calendars"].Single()["Color"]));
        }

        [Fact]
        public async Task Group_RenamedMovedAndDeleted_TakesItsCalendarsAlong()
        {
            // A fresh profile already has a group first in the tree, and it is the target for the
            // move.
            var first = (int)(await Call("loadtree"))[0]["Id"];
            var id = (int)(await Call("creategroup", new { Name = "Ops" }))["Id"];
            await Call("createcalendar", new { GroupId = id, Name = "Port calls", Color = "#FF0000" });
            await Call("renamegroup", new { GroupId = id, Name = "Operations" });
            // Moving onto the first group's Id puts the renamed group ahead of it, so it stands at
            // index 0 below.
            await Call("movegroup", new { GroupId = id, TargetGroupId = first });
            var tree = await Call("loadtree");
            Assert.Equal("Operations", (string)tree[0]["Name"]);

            // Deleting the group must remove its calendar too: no group left in the tree holds
            // Port calls.
            await Call("deletegroup", new { GroupId = id });
            tree = await Call("loadtree");
            Assert.DoesNotContain(tree, g => (int)g["Id"] == id);
            Assert.DoesNotContain(tree.SelectMany(g => g["Calendars"]), c => (string)c["Name"] == "Port calls");
        }

        [Fact]
        public async Task Calendar_RenamedAndMovedBeforeAnother()
        {
            // A fresh profile's first group already holds a calendar, which serves as the anchor
            // the new one moves before.
            var tree = await Call("loadtree");
            var groupId = (int)tree[0]["Id"];
            var first = (int)tree[0]["Calendars"][0]["Id"];
            var id = (int)(await Call("createcalendar", new { GroupId = groupId, Name = "B", Color = "#00FF00" }))["Id"];
            await Call("savecalendar", new { CalendarId = id, Name = "Bunkers", Color = "#0000FF" });
            await Call("movecalendar", new { CalendarId = id, GroupId = groupId, BeforeCalendarId = first });
            var calendars = (await Call("loadtree"))[0]["Calendars"];
            // The new calendar now comes before the anchor, and its colour is the one given by
            // savecalendar, not by createcalendar.
            Assert.Equal(new[] { id, first }, calendars.Select(c => (int)c["Id"]));
            Assert.Equal("#0000FF", (string)calendars[0]["Color"]);
        }

        [Fact]
        public async Task WeeklyEventWithEndDate_ListsItsOccurrences_OneMovedAndOneDeleted()
        {
            // Weekly from Monday January 5 until January 21 on WeekDays 2 | 8. The expected list
            // below has Mondays and Wednesdays, including the 21st itself, so the end date is
            // inclusive.
            Assert.True(await SaveInEditor(new
            {
                Title = "Fixture call", Start = "2026-01-05T09:00:00", End = "2026-01-05T10:00:00",
                Recurrence = new { Type = "Weekly", Periodicity = 1, WeekDays = 2 | 8, WeekOfMonth = "None", Range = "EndByDate", End = "2026-01-21T00:00:00" },
            }));

            var occurrences = await List("2026-01-01T00:00:00", "2026-03-01T00:00:00");
            Assert.Equal(new[] { "2026-01-05T09:00:00", "2026-01-07T09:00:00", "2026-01-12T09:00:00", "2026-01-14T09:00:00", "2026-01-19T09:00:00", "2026-01-21T09:00:00" },
                occurrences.Select(o => (string)o["Start"]));
            // The first occurrence's Id is the series' Id, and every occurrence names it as
            // PatternId.
            var id = (int)occurrences[0]["Id"];
            Assert.All(occurrences, o => Assert.Equal(id, (int)o["PatternId"]));

            // OccurrenceIndex counts from zero in listing order: index 2, January 12, moves to the
            // 13th at 15:00, and index 3, January 14, is deleted.
            await Call("moveevent", new { Target = new { Id = id, CalendarId = (int)occurrences[2]["CalendarId"], OccurrenceIndex = 2 }, Start = "2026-01-13T15:00:00", End = "2026-01-13T16:00:00" });
            await Call("deleteevent", new { Target = new { Id = id, CalendarId = (int)occurrences[3]["CalendarId"], OccurrenceIndex = 3 } });

            // Between January 10 and 20 only the moved occurrence and the untouched 19th remain,
            // since the 12th and 14th are gone.
            occurrences = await List("2026-01-10T00:00:00", "2026-01-20T00:00:00");
            Assert.Equal(new[] { "2026-01-13T15:00:00", "2026-01-19T09:00:00" }, occurrences.Select(o => (string)o["Start"]));
            Assert.Equal("Fixture call", (string)occurrences[0]["Title"]);
            // The moved occurrence keeps the series' title and its index in the series.
            Assert.Equal(2, (int)occurrences[0]["OccurrenceIndex"]);
        }

        [Fact]
        public async Task RecurrenceWithoutEnd_IsSaved_AndRunsOn()
        {
            // Monthly on the last WeekDays 64, from Saturday January 31, with no end. The check
            // looks over a year ahead and expects May 29, 2027, the last Saturday of that month.
            Assert.True(await SaveInEditor(new
            {
                Title = "Month end", Start = "2026-01-31T08:00:00", End = "2026-01-31T09:00:00",
                Recurrence = new { Type = "Monthly", Periodicity = 1, WeekDays = 64, WeekOfMonth = "Last", Range = "NoEndDate" },
            }));
            var occurrences = await List("2027-05-01T00:00:00", "2027-06-01T00:00:00");
            Assert.Equal("2027-05-29T08:00:00", (string)occurrences.Single()["Start"]);
        }

        [Fact]
        public async Task Editor_RefusesAnEventThatEndsBeforeItStarts_OrRepeatsUntilNoDay()
        {
            // The end is an hour before the start, so the editor returns false.
            Assert.False(await SaveInEditor(new { Title = "Backwards", Start = "2026-01-05T10:00:00", End = "2026-01-05T09:00:00" }));
            // The page sends no date when "until" is left empty.
            Assert.False(await SaveInEditor(new
            {
                Title = "Until", Start = "2026-01-05T09:00:00", End = "2026-01-05T10:00:00",
                Recurrence = new { Type = "Daily", Periodicity = 1, WeekOfMonth = "None", Range = "EndByDate", End = (string)null },
            }));
            // Neither refused form left an event behind.
            Assert.Empty(await List("2026-01-01T00:00:00", "2026-02-01T00:00:00"));
        }

        [Fact]
        public async Task Event_CopiedLabelledAndDetailed_ThenDeletedWholeSeries()
        {
            // Daily at noon for three occurrences from February 2, so February 2, 3 and 4, with
            // content.
            Assert.True(await SaveInEditor(new
            {
                Title = "Daily", Content = "Noon report", Start = "2026-02-02T12:00:00", End = "2026-02-02T12:30:00",
                Recurrence = new { Type = "Daily", Periodicity = 1, WeekOfMonth = "None", Range = "OccurrenceCount", OccurrenceCount = 3 },
            }));
            var id = (int)(await List("2026-02-01T00:00:00", "2026-03-01T00:00:00"))[0]["Id"];
            // These targets send CalendarId 0 instead of the listed calendar, and the actions
            // still reach the occurrence by Id and index.
            var second = new { Id = id, CalendarId = 0, OccurrenceIndex = 1 };

            // Index 1 is the second occurrence, so the details report February 3 and the series'
            // content.
            var details = await Call("getoccurrencedetails", new { Target = second });
            Assert.Equal("2026-02-03T12:00:00", (string)details["Event"]["Start"]);
            Assert.Equal("Noon report", (string)details["Content"]);

            // The copy is given only a Start; the listing below shows it keeps the thirty-minute
            // length.
            await Call("copyevent", new { Target = second, Start = "2026-02-10T08:00:00" });
            // The save action labels the second occurrence "urgent".
            await Call("save", new { Target = second, LabelId = "urgent" });
            // AllSeries deletes the whole series, the labelled occurrence included, but not the
            // copy.
            await Call("deleteevent", new { Target = new { Id = id, CalendarId = 0 }, AllSeries = true });

            var left = await List("2026-02-01T00:00:00", "2026-03-01T00:00:00");
            var copy = left.Single();
            Assert.Equal(new[] { "2026-02-10T08:00:00", "2026-02-10T08:30:00" }, new[] { (string)copy["Start"], (string)copy["End"] });
            // The copy is a single event with no PatternId.
            Assert.Null((int?)copy["PatternId"]);
            // The labelled occurrence went with its series, and the copy was made before the label
            // and has none, so the filter on "urgent" finds nothing.
            var filtered = await Call("loadoccurrence3", new { Start = "2026-02-01T00:00:00", End = "2026-03-01T00:00:00", LabelFilter = new { LabelIds = new[] { "urgent" }, IncludeNoLabel = false } });
            Assert.Empty(filtered);
        }

        [Fact]
        public async Task LabelMadeForAnEvent_IsAMailLabel_AndFiltersTheEvent()
        {
            Assert.True(await SaveInEditor(new { Title = "Survey", Start = "2026-03-02T09:00:00", End = "2026-03-02T10:00:00" }));
            var id = (int)(await List("2026-03-01T00:00:00", "2026-04-01T00:00:00")).Single()["Id"];

            // As the schedule tab makes a label for an event.
            await VMLocator.ScheduleManager.NewScheduleEventLabel(new ScheduleManagerVM.EventTarget { Id = id }, System.Drawing.Color.Red, "Urgent");

            // getoptionlabels holds exactly the new label, and its Id matches the one label a new
            // LabelVM reads, so the schedule and mail share one label list.
            var label = (await Call("getoptionlabels")).Single();
            Assert.Equal("Urgent", (string)label["Name"]);
            Assert.Equal((string)label["Id"], new LanvaNo.ViewModel.Label.LabelVM().Labels.Single().Id);
            // Filtering by that label alone returns just this event.
            var filtered = await Call("loadoccurrence3", new { Start = "2026-03-01T00:00:00", End = "2026-04-01T00:00:00", LabelFilter = new { LabelIds = new[] { (string)label["Id"] }, IncludeNoLabel = false } });
            Assert.Equal(id, (int)filtered.Single()["Id"]);
        }

        [Fact]
        public async Task Tree_IsRebuiltWhenCalendarsChange_NotWhenTheViewDoes()
        {
            var changes = 0;
            // Counts every change to the tree's collection.
            VMLocator.ScheduleManager.Tree.CollectionChanged += (s, e) => changes++;

            // Changing the view must leave the tree untouched.
            await Call("viewtype", new { ViewMode = "Week", DayCount = 7 });
            Assert.Equal(0, changes);

            // A fresh profile has exactly one group in the tree, and the new calendar goes into
            // it.
            var group = (int)VMLocator.ScheduleManager.Tree.Single().Model.Id;
            await Call("createcalendar", new { GroupId = group, Name = "Fixtures", Color = "#336699" });
            Assert.NotEqual(0, changes);
            Assert.Contains(VMLocator.ScheduleManager.Tree.Single().Items, c => c.Model.Name == "Fixtures");
        }

        [Fact]
        public async Task ViewTypeAndTimeScale_AreKept()
        {
            // View mode, day count, split view and time scale are set by two separate actions and
            // must survive a new manager on the same folder.
            await Call("viewtype", new { ViewMode = "Week", DayCount = 7, SplitView = true });
            await Call("viewtime", new { TimeScaleMinutes = 15 });
            VMLocator.ScheduleManager = new ScheduleManagerVM(new ScheduleManager(folder));
            var options = await Call("loadoptions");
            Assert.Equal(("Week", 7, 15.0, true), ((string)options["ViewMode"], (int)options["DayCount"], (double)options["TimeScaleMinutes"], (bool)options["SplitView"]));
        }

        [Fact]
        public async Task Subscription_BecomesAReadOnlyCalendarOfTheSubscriptionGroup()
        {
            // The schedule must report IsReady before a subscription is requested.
            Assert.True((bool)(await Call("loaddata"))["IsReady"]);
            await Call("sendsubscriptionrequest", new { Name = "Holidays", Color = "#AA0000", Url = "http://127.0.0.1/holidays.ics" });
            var group = (await Call("loadtree")).Single(g => (string)g["Type"] == "Subscription");
            var calendar = group["Calendars"].Single();
            // The subscription becomes the one calendar of a group whose Type is Subscription,
            // named as requested and read-only.
            Assert.Equal(("Holidays", true), ((string)calendar["Name"], (bool)calendar["IsReadOnly"]));
        }

        [Fact]
        public async Task HolidayCountries_ChosenOnesComeBackChecked()
        {
            // Saved as NO then GR, the checked countries come back as GR then NO, in the list's
            // own order.
            await Call("saveholiday", new { CountryCodes = new[] { "NO", "GR" } });
            var countries = await Call("importholidays");
            Assert.Equal(new[] { "GR", "NO" }, countries.Where(c => (bool)c["IsChecked"]).Select(c => (string)c["CountryCode"]));
        }

        [Fact]
        public async Task RefreshEvents_IsSetByAChange_AndClearedByTheNextListing()
        {
            Assert.True(await SaveInEditor(new { Title = "Survey", Start = "2026-03-02T09:00:00", End = "2026-03-02T11:00:00" }));
            // A save sets the refresh flag, and one listing clears it.
            Assert.True((bool)await Call("isrefreshevents"));
            await List("2026-03-01T00:00:00", "2026-03-03T00:00:00");
            Assert.False((bool)await Call("isrefreshevents"));
        }

        [Fact]
        public async Task CalendarExported_AndImportedIntoAnother_KeepsItsOccurrences()
        {
            // Weekly from Monday April 6 for four occurrences, April 6, 13, 20 and 27; deleting
            // index 1 below removes April 13.
            Assert.True(await SaveInEditor(new
            {
                Title = "Laycan", Start = "2026-04-06T08:00:00", End = "2026-04-06T09:00:00",
                Recurrence = new { Type = "Weekly", Periodicity = 1, WeekDays = 2, WeekOfMonth = "None", Range = "OccurrenceCount", OccurrenceCount = 4 },
            }));
            var first = await List("2026-04-01T00:00:00", "2026-05-01T00:00:00");
            await Call("deleteevent", new { Target = new { Id = (int)first[0]["Id"], CalendarId = 0, OccurrenceIndex = 1 } });
            var vm = VMLocator.ScheduleManager;
            var source = vm.GetCalendar((int)first[0]["CalendarId"]);
            var file = Path.Combine(folder, "export.ics");
            // ScheduleSave writes the source calendar to an .ics file in the test folder.
            await vm.ScheduleSave(source, file);

            // Deleting the source first means the listing can only show what the import brings
            // back.
            await Call("deletecalendar", new { CalendarId = source.Id });
            var target = await Call("createcalendar", new { GroupId = (int)(await Call("loadtree"))[0]["Id"], Name = "Imported", Color = "#123456" });
            await vm.ScheduleImport((int)target["Id"], file);

            var occurrences = await List("2026-04-01T00:00:00", "2026-05-01T00:00:00");
            // The deleted April 13 stays missing after export and import.
            Assert.Equal(new[] { "2026-04-06T08:00:00", "2026-04-20T08:00:00", "2026-04-27T08:00:00" }, occurrences.Select(o => (string)o["Start"]));
            // Every listed occurrence keeps the title and belongs to the imported calendar.
            Assert.All(occurrences, o => Assert.Equal(("Laycan", (int)target["Id"]), ((string)o["Title"], (int)o["CalendarId"])));
        }

        [Fact]
        public async Task SubscribedFeed_IsFetched_AndItsEventsListed_PastFeedsThatCantBeRead()
        {
            // Listening on port 0 makes the system pick a free port, which is released at once for
            // the HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var feed = new HttpListener();
            feed.Prefixes.Add($"http://127.0.0.1:{port}/");
            feed.Start();
            // Serves exactly two requests: the page's path gets HTML, any other path gets a
            // calendar with one all-day event. If synchronizing made fewer than two requests,
            // awaiting serve would never finish.
            var serve = Task.Run(async () =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = await feed.GetContextAsync();
                    var body = System.Text.Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/page.html" ? "<html><body>Not found</body></html>"
                        : "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:test\r\nBEGIN:VEVENT\r\nUID:1\r\nSUMMARY:Port holiday\r\nDTSTART;VALUE=DATE:20260501\r\nDTEND;VALUE=DATE:20260502\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
            // A mistyped address and a page that is no calendar come first; a webcal: address is fetched over http.
            await Call("sendsubscriptionrequest", new { Name = "Typo", Color = "#AA0000", Url = "port.ics" });
            await Call("sendsubscriptionrequest", new { Name = "Page", Color = "#AA0000", Url = $"http://127.0.0.1:{port}/page.html" });
            await Call("sendsubscriptionrequest", new { Name = "Port", Color = "#AA0000", Url = $"webcal://127.0.0.1:{port}/port.ics" });

            // Fetches every subscription, and the unreadable ones must not stop the Port feed from
            // being read.
            await VMLocator.ScheduleManager.ScheduleSubscribeSynchronize();
            // Completing shows both addresses with a host were requested.
            await serve;

            var occurrence = (await List("2026-05-01T00:00:00", "2026-05-02T00:00:00")).Single();
            // The feed's date-only event lists as all-day from midnight on May 1.
            Assert.Equal(("Port holiday", true, "2026-05-01T00:00:00"), ((string)occurrence["Title"], (bool)occurrence["IsAllDay"], (string)occurrence["Start"]));
        }

        [Fact]
        public async Task CalendarViewOption_SavedByTheOptionsWindow_IsWhatThePageLoads_AndThePageIsTold()
        {
            // A fresh profile's defaults are a 30-minute scale and work days 1 to 5.
            var page = await Call("loadoptions");
            Assert.Equal((30.0, "1,2,3,4,5"), ((double)page["TimeScaleMinutes"], string.Join(",", page["WorkDays"])));
            var told = 0;
            // Counts change notifications the page would receive.
            VMLocator.ScheduleManager.ViewOptions.PropertyChanged += (s, e) => told++;

            // As the options window's calendar view page and its Save.
            var options = new OptionVM(new LanvaNo.ViewModel.Mail.MailVM(), null);
            await options.LoadCalendarViewOption();
            options.CalendarViewOption.TimeScale = TimeSpan.FromMinutes(15);
            // Showing Saturday in the work week is expected to add 6 to WorkDays.
            options.CalendarViewOption.ShowSaturdayInWorkWeek = true;
            await options.SaveCalendarViewOption();

            // One save raises exactly one notification, though two settings changed.
            Assert.Equal(1, told);
            page = await Call("loadoptions");
            Assert.Equal((15.0, "1,2,3,4,5,6"), ((double)page["TimeScaleMinutes"], string.Join(",", page["WorkDays"])));
        }

        [Fact]
        public async Task SeriesRuleChanged_CountsItsOccurrencesAnew()
        {
            // Every two weeks on two weekdays, from June 1, with no end.
            Assert.True(await SaveInEditor(new
            {
                Title = "Survey", Start = "2026-06-01T09:00:00", End = "2026-06-01T10:00:00",
                Recurrence = new { Type = "Weekly", Periodicity = 2, WeekDays = 2 | 16, WeekOfMonth = "None", Range = "NoEndDate" },
            }));
            var id = (int)(await List("2026-06-01T00:00:00", "2026-06-02T00:00:00")).Single()["Id"];
            // Exceptions tied to the old rule: index 2 is moved and index 3 deleted.
            await Call("moveevent", new { Target = new { Id = id, CalendarId = 0, OccurrenceIndex = 2 }, Start = "2026-06-16T09:00:00", End = "2026-06-16T10:00:00" });
            await Call("deleteevent", new { Target = new { Id = id, CalendarId = 0, OccurrenceIndex = 3 } });

            // Opening in edit mode with AllSeries replaces the rule with daily for four
            // occurrences.
            Assert.True(await SaveInEditor(new
            {
                Title = "Survey", Start = "2026-06-01T09:00:00", End = "2026-06-01T10:00:00",
                Recurrence = new { Type = "Daily", Periodicity = 1, WeekOfMonth = "None", Range = "OccurrenceCount", OccurrenceCount = 4 },
            }, new ScheduleOpenEventObj { Mode = "edit", AllSeries = true, Target = new ScheduleEventTargetObj { Id = id, CalendarId = 0 } }));

            var occurrences = await List("2026-06-01T00:00:00", "2026-07-01T00:00:00");
            // Just the four new days remain: the old move and deletion no longer apply, since June
            // 4 is present and no occurrence falls on June 16.
            Assert.Equal(new[] { "2026-06-01T09:00:00", "2026-06-02T09:00:00", "2026-06-03T09:00:00", "2026-06-04T09:00:00" }, occurrences.Select(o => (string)o["Start"]));
        }

        [Fact]
        public async Task WholeSeries_MovedOrCopiedToAnotherDay_TakesItsWeekdayAlong()
        {
            // Weekly from Monday June 1 for four occurrences: June 1, 8, 15 and 22.
            Assert.True(await SaveInEditor(new
            {
                Title = "Weekly call", Start = "2026-06-01T09:00:00", End = "2026-06-01T10:00:00",
                Recurrence = new { Type = "Weekly", Periodicity = 1, WeekDays = 2, WeekOfMonth = "None", Range = "OccurrenceCount", OccurrenceCount = 4 },
            }));
            var id = (int)(await List("2026-06-01T00:00:00", "2026-06-02T00:00:00")).Single()["Id"];

            // Index 1 is June 8, and moving it with AllSeries one day later shifts every
            // occurrence by a day onto Tuesdays.
            await Call("moveevent", new { Target = new { Id = id, CalendarId = 0, OccurrenceIndex = 1 }, AllSeries = true, Start = "2026-06-09T09:00:00", End = "2026-06-09T10:00:00" });
            // Copied from its third occurrence, which the copy puts on July 16.
            await Call("copyevent", new { Target = new { Id = id, CalendarId = 0, OccurrenceIndex = 2 }, AllSeries = true, Start = "2026-07-16T09:00:00", End = "2026-07-16T10:00:00" });

            // The original now runs on Tuesdays from June 2 and the copy on Thursdays from July 2,
            // each keeping four occurrences.
            Assert.Equal(new[] { "2026-06-02T09:00:00", "2026-06-09T09:00:00", "2026-06-16T09:00:00", "2026-06-23T09:00:00" },
                (await List("2026-06-01T00:00:00", "2026-07-01T00:00:00")).Select(o => (string)o["Start"]));
            Assert.Equal(new[] { "2026-07-02T09:00:00", "2026-07-09T09:00:00", "2026-07-16T09:00:00", "2026-07-23T09:00:00" },
                (await List("2026-07-01T00:00:00", "2026-08-01T00:00:00")).Select(o => (string)o["Start"]));
        }

        /// <summary>A time in UTC as this machine's wall time, in the page's format.</summary>
        private static string Local(int day, int hour)
            => new DateTime(2026, 6, day, hour, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss");

        [Fact]
        public async Task ImportedZonedSeries_ListsAtLocalTime_WithItsLastOccurrenceAndDeletedOne()
        {
            var file = Path.Combine(folder, "tokyo.ics");
            Directory.CreateDirectory(folder);
            // Daily from 09:00 Tokyo on June 2, UNTIL 00:00 UTC on June 5, with June 3 excluded by
            // EXDATE.
            File.WriteAllText(file, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:test\r\nBEGIN:VEVENT\r\nUID:1\r\nSUMMARY:Survey\r\n"
                + "DTSTART;TZID=Asia/Tokyo:20260602T090000\r\nDTEND;TZID=Asia/Tokyo:20260602T100000\r\n"
                + "RRULE:FREQ=DAILY;UNTIL=20260605T000000Z\r\nEXDATE;TZID=Asia/Tokyo:20260603T090000\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            var calendar = (int)(await Call("loadtree"))[0]["Calendars"][0]["Id"];

            await VMLocator.ScheduleManager.ScheduleImport(calendar, file);

            // 09:00 in Tokyo is 00:00 UTC; the rule ends at 00:00 UTC on June 5.
            var occurrences = await List("2026-05-31T00:00:00", "2026-06-08T00:00:00");
            // June 3 is missing for its EXDATE, and June 5 is listed because its start falls
            // exactly at UNTIL.
            Assert.Equal(new[] { Local(2, 0), Local(4, 0), Local(5, 0) }, occurrences.Select(o => (string)o["Start"]));
        }

        [Fact]
        public async Task AcceptedInvitation_StandsInTheTabsSchedule_AndOutlivesItsNextSave()
        {
            // A REQUEST invitation starting June 10 at 06:00 UTC.
            var invitation = Ical.Net.Calendar.Load("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:test\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\nUID:inv-1\r\n"
                + "SUMMARY:Fixture call\r\nORGANIZER:mailto:owner@127.0.0.1\r\nDTSTART:20260610T060000Z\r\nDTEND:20260610T070000Z\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");

            // As the message view's accept does after the answer went out.
            await LanvaNo.ViewModel.Mail.MailMessageAgendaReplyUtility.CommitToScheduleAsync(invitation);
            // Creating a group afterwards makes the store save again, and the accepted event must
            // still be there.
            await Call("creategroup", new { Name = "Ops" });

            // A new manager on the same folder makes the listing come from the store.
            VMLocator.ScheduleManager = new ScheduleManagerVM(new ScheduleManager(folder));
            var occurrence = (await List("2026-06-09T00:00:00", "2026-06-12T00:00:00")).Single();
            // The start is 06:00 UTC shown as this machine's wall time.
            Assert.Equal(("Fixture call", Local(10, 6)), ((string)occurrence["Title"], (string)occurrence["Start"]));
        }

        /// <summary>A wall time of New York in March 2026 (its clocks go forward on the 8th) as this machine's, in the page's format.</summary>
        private static string NewYork(int day, int hour)
            => TimeZoneInfo.ConvertTime(new DateTime(2026, 3, day, hour, 0, 0), TimeZoneInfo.FindSystemTimeZoneById("America/New_York"), TimeZoneInfo.Local).ToString("yyyy-MM-ddTHH:mm:ss");

        [Fact]
        public async Task ZonedSeriesFromTheEditor_ListsAtLocalTimeOverAClockChange_AndIsExportedInItsZone()
        {
            Assert.True(await SaveInEditor(new
            {
                Title = "New York call", Start = "2026-03-02T09:00:00", End = "2026-03-02T10:00:00", StartTimeZoneId = "America/New_York", EndTimeZoneId = "America/New_York",
                Recurrence = new { Type = "Weekly", Periodicity = 1, WeekDays = 2, WeekOfMonth = "None", Range = "OccurrenceCount", OccurrenceCount = 3 },
            }));
            var occurrences = await List("2026-03-01T00:00:00", "2026-04-01T00:00:00");
            // Each start is 09:00 in New York converted with the offset of its own date, so the
            // series keeps its wall time across the March 8 change.
            Assert.Equal(new[] { NewYork(2, 9), NewYork(9, 9), NewYork(16, 9) }, occurrences.Select(o => (string)o["Start"]));

            var file = Path.Combine(folder, "export.ics");
            await VMLocator.ScheduleManager.ScheduleSave(VMLocator.ScheduleManager.GetCalendar((int)occurrences[0]["CalendarId"]), file);
            // The export keeps the zone id and the wall time instead of converting to UTC.
            Assert.Contains("DTSTART;TZID=America/New_York:20260302T090000", File.ReadAllText(file));
        }

        [Fact]
        public async Task ImportedMovedOccurrence_TakesItsOriginalsPlaceInTheZonedSeries()
        {
            var file = Path.Combine(folder, "moved.ics");
            Directory.CreateDirectory(folder);
            // Two VEVENTs share one UID: the first, placed before the series itself, moves the
            // March 9 occurrence to March 10 at 11:00.
            File.WriteAllText(file, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:test\r\n"
                + "BEGIN:VEVENT\r\nUID:s1\r\nSUMMARY:Moved call\r\nRECURRENCE-ID;TZID=America/New_York:20260309T090000\r\n"
                + "DTSTART;TZID=America/New_York:20260310T110000\r\nDTEND;TZID=America/New_York:20260310T120000\r\nEND:VEVENT\r\n"
                + "BEGIN:VEVENT\r\nUID:s1\r\nSUMMARY:Call\r\nDTSTART;TZID=America/New_York:20260302T090000\r\n"
                + "DTEND;TZID=America/New_York:20260302T100000\r\nRRULE:FREQ=WEEKLY;COUNT=3\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            await VMLocator.ScheduleManager.ScheduleImport((int)(await Call("loadtree"))[0]["Calendars"][0]["Id"], file);

            var occurrences = await List("2026-03-01T00:00:00", "2026-04-01T00:00:00");
            Assert.Equal(new[] { NewYork(2, 9), NewYork(10, 11), NewYork(16, 9) }, occurrences.Select(o => (string)o["Start"]));
            // The moved occurrence still belongs to the series, sharing the first listed Id as
            // PatternId.
            Assert.All(occurrences, o => Assert.Equal((int)occurrences[0]["Id"], (int)o["PatternId"]));
        }

        [Fact]
        public async Task InvitationAccepted_WithOnlyASubscribedCalendarLeft_GoesToANewCalendar_AndItsUpdateReplacesIt()
        {
            // The hour sets a one-hour UTC slot on June 10, and the SEQUENCE value marks a
            // revision of the same UID.
            static Ical.Net.Calendar Invitation(int hour, int sequence) => Ical.Net.Calendar.Load("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:test\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\nUID:inv-2\r\n"
                + $"SEQUENCE:{sequence}\r\nSUMMARY:Fixture call\r\nORGANIZER:mailto:owner@127.0.0.1\r\nDTSTART:20260610T{hour:00}0000Z\r\nDTEND:20260610T{hour + 1:00}0000Z\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            await Call("sendsubscriptionrequest", new { Name = "Holidays", Color = "#AA0000", Url = "http://127.0.0.1/holidays.ics" });
            // Deleting the first group's first calendar leaves only the read-only subscribed
            // calendar.
            await Call("deletecalendar", new { CalendarId = (int)(await Call("loadtree"))[0]["Calendars"][0]["Id"] });

            // As the message view's accept does after each answer went out.
            await LanvaNo.ViewModel.Mail.MailMessageAgendaReplyUtility.CommitToScheduleAsync(Invitation(6, 0));
            // Same UID with SEQUENCE 1 at 08:00: the single occurrence listed below shows it
            // replaced the first rather than adding one.
            await LanvaNo.ViewModel.Mail.MailMessageAgendaReplyUtility.CommitToScheduleAsync(Invitation(8, 1));

            var occurrence = (await List("2026-06-09T00:00:00", "2026-06-12T00:00:00")).Single();
            Assert.Equal(("Fixture call", Local(10, 8)), ((string)occurrence["Title"], (string)occurrence["Start"]));
            var calendar = (await Call("loadtree")).SelectMany(g => g["Calendars"]).Single(c => (int)c["Id"] == (int)occurrence["CalendarId"]);
            // The calendar the event landed in is not read-only, so it was not the subscribed one.
            Assert.False((bool)calendar["IsReadOnly"]);
        }

        [Fact]
        public async Task UnknownAction_Faults()
        {
            // An unknown action name throws instead of returning a failed result.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new ScheduleApi().Run(new ApiParams("nothing", null)));
        }
    }
}
