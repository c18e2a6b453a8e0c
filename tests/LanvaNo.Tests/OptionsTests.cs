/*
 * Exercises the remaining options-window pages and the services they reach. General, compose and
 * signature settings are saved and read back after a restart, and the display and operation pages
 * are discarded and reset. Feedback and server information are checked against the fixture's test
 * server, along with the settings feed and the background task manager. Every test starts on a new
 * profile. Restart replaces the active profile with one on the same folder, so only what was
 * written to disk survives.
 */
using Jaldevo.App.Web;
using LanvaNo.Core;
using LanvaNo.DataLogic;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.BackgroundTask;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    public class OptionsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public OptionsTests(ServerFixture server)
        {
            this.server = server;
            // A new profile for each test instance keeps options saved by one test out of the
            // next.
            server.NewProfile();
        }

        private static async Task<OptionVM> OpenOptionsAsync()
        {
            var options = new OptionVM(new MailVM(), null);
            await options.Load();
            return options;
        }

        /// <summary>The next start reads the profile's folder anew.</summary>
        private static void Restart() => UserProfile.Active = new UserProfile(UserProfile.Active.Folder);

        [Fact]
        public async Task GeneralAndComposeOptions_SavedByTheirPages_AreReadBackAtTheNextStart()
        {
            var options = await OpenOptionsAsync();
            options.GeneralOption.IsDarkTheme = true;
            options.MailComposeSettings.DefaultFontName = "Verdana";
            options.MailComposeSettings.DefaultSenderSid = "sid-1";
            // The sender id is set and then cleared, which checks that the cleared value, not the
            // typed one, is what gets saved.
            options.ClearDefaultSender();
            await options.SaveGeneralDisplayOption();
            await options.SaveMailComposeOption();

            Restart();
            var next = await OpenOptionsAsync();

            Assert.True(next.GeneralOption.IsDarkTheme);
            Assert.Equal("Verdana", next.MailComposeSettings.DefaultFontName);
            Assert.Null(next.MailComposeSettings.DefaultSenderSid);
            // TextFontFamily is derived from the saved font name: Verdana becomes "font-family:
            // Verdana".
            Assert.Equal("font-family: Verdana", next.TextFontFamily);
        }

        [Fact]
        public async Task Discard_ReloadsOnlyTheCurrentPage_AndSetAsDefaultResetsEveryPage()
        {
            var options = await OpenOptionsAsync();
            options.UIOption.NotificationDurationSeconds = 42;
            options.AnalysisOption.MaxPerformance = 80;
            // Only the operation page is saved here. The notification duration edit is never
            // saved.
            await options.SaveMmaOperationOption();

            // Loading a page discards its unsaved edits. The display page goes back to the default
            // duration, while the operation page reads back the saved 80.
            await options.LoadMailDisplayOption();
            await options.LoadMmaOperationOption();
            Assert.Equal(new UIOption().NotificationDurationSeconds, options.UIOption.NotificationDurationSeconds);
            Assert.Equal(80, options.AnalysisOption.MaxPerformance);

            // Reset acts on the stored options, so a newly opened window shows the default
            // MaxPerformance instead of the saved 80.
            OptionResetManager.Reset();
            Assert.Equal(new AnalysisOption().MaxPerformance, (await OpenOptionsAsync()).AnalysisOption.MaxPerformance);
        }

        [Fact]
        public async Task Signatures_AddedRenamedAndRemoved_AreSavedWithTheSignaturePage()
        {
            var options = await OpenOptionsAsync();
            // Load leaves the signature page unloaded; the additions below work on the in-memory
            // list.
            Assert.False(options.IsSignatureLoaded);
            options.AddNewSignature("Work");
            options.AddNewSignature("Home");
            // Home was added last and is the selected signature, so the contents and the rename
            // apply to it. Selecting index 0 then deletes Work, which leaves only Private.
            options.SelectedSignature.Contents = "<div>Regards</div>";
            options.RenameSignature("Private");
            options.SelectedSignature = options.Signatures[0];
            options.DeleteSelectedSignature();
            await options.SaveMailSignature();

            Restart();
            var next = await OpenOptionsAsync();

            var signature = Assert.Single(next.Signatures);
            Assert.Equal("Private", signature.Name);
            Assert.Equal("<div>Regards</div>", signature.Contents);
            // After the restart, the one remaining signature is also the selected one.
            Assert.Same(signature, next.SelectedSignature);
        }

        [Fact]
        public async Task Feedback_SentFromTheWindow_IsKeptByTheServerWithTheSignedInUser()
        {
            // The user is signed in through the fixture's auth manager before the feedback view
            // model takes the signed-in user.
            await server.AuthManager.SignInAsync("broker", "secret");
            var feedback = new FeedbackVM(LogInUserVM.LogInUser) { Content = "The card list is slow." };

            await feedback.SendFeedback();

            var kept = server.Server.Feedbacks.Last();
            Assert.Equal("broker", kept.UserId);
            // Both the user id and the address of the kept feedback are expected to be the sign-in
            // name.
            Assert.Equal("broker", kept.EmailAddress);
            Assert.Equal("The card list is slow.", kept.Content);
        }

        [Fact]
        public async Task Feedback_Empty_IsRefusedSoTheWindowStaysOpen()
        {
            var count = server.Server.Feedbacks.Count;
            // Whitespace content with no user is refused by the client call. The feedback count
            // stays the same, so nothing reached the server's list.
            var feedback = new FeedbackVM(null) { Content = "  " };

            await Assert.ThrowsAsync<WebClientException>(feedback.SendFeedback);
            Assert.Equal(count, server.Server.Feedbacks.Count);
        }

        [Fact]
        public async Task ServerInformation_LogsTheRequestsWhileOpen_AndSavesTheChosenServer()
        {
            var info = new ServerInformationVM(new UIDispatcher());
            Assert.True(info.UseCustomCloud);
            // Requests are logged only between WindowContentRendered and WindowClosing. The Check
            // after closing is therefore not logged, and exactly two entries are expected: the
            // first Check and the failed request.
            info.WindowContentRendered();
            await info.Check();
            // A request to an unknown path fails, and its log entry carries the server's error
            // text.
            await Assert.ThrowsAsync<WebClientException>(() => WebClient.GetInstance().GetAsync<object>("api/nothing"));
            info.WindowClosing();
            await info.Check();

            Assert.Equal(2, info.Logs.Count);
            Assert.Equal("GET", info.Logs[0].Method);
            Assert.Null(info.Logs[0].Error);
            Assert.Equal("Unknown request: GET /api/nothing", info.Logs[1].Error);

            // Turning off the custom cloud and saving makes the next start use the default server
            // host.
            info.UseCustomCloud = false;
            info.Save();
            Restart();
            Assert.Equal(UserProfile.DefaultServerHost, UserProfile.Active.ServerHost);
        }

        [Fact]
        public async Task SettingsFeed_TellsItsListenersWhetherThePagesScriptChanged()
        {
            // The script version is changed before the first refresh, so that refresh reports
            // true. The second refresh sees the same version and reports false.
            server.Server.ClientSettings["scriptVersion"] = "7";
            var received = new List<bool>();
            Jaldevo.App.SettingsManager.Setting.SettingsReceived += (s, loadScript) => received.Add(loadScript);

            await Jaldevo.App.SettingsManager.Setting.RefreshAsync();
            await Jaldevo.App.SettingsManager.Setting.RefreshAsync();

            Assert.Equal(new[] { true, false }, received);
            Assert.Equal("7", Jaldevo.App.SettingsManager.Setting.Values["scriptVersion"]);
        }

        [Fact]
        public async Task BackgroundTasks_RunThroughTheOneManager_AFailureIsKeptAndDoesNotStopTheNext()
        {
            // Constructing the manager makes it the static Instance, as the next assertion checks.
            var manager = new BackgroundTaskManagerVM(server);
            Assert.Same(manager, BackgroundTaskManagerVM.Instance);
            // One task throws at once; the other reports progress, yields and returns a message.
            // Both run in a single call, so the failure must not stop the second task.
            var failing = new BackgroundTaskVM("send", _ => throw new InvalidOperationException("SMTP refused"));
            var working = new BackgroundTaskVM("receive", async progress => { progress.Report(50); await Task.Yield(); return "3 mails"; });

            await manager.Run(new List<IBackgroundTaskVM> { failing, working });

            Assert.False(manager.IsBusy);
            Assert.Equal(BackgroundTaskStatus.Fail, failing.Status);
            Assert.Equal("SMTP refused", failing.ResultMessage);
            Assert.Equal(BackgroundTaskStatus.Success, working.Status);
            Assert.Equal("3 mails", working.ResultMessage);
            // With one task failed, the run does not count as all completed.
            Assert.False(manager.IsAllCompleted);

            // Neither task was cancelled (one failed, one succeeded), yet the manager is expected
            // to be empty after ClearCanceledTasks.
            manager.ClearCanceledTasks();
            Assert.True(manager.IsEmpty);
        }
    }
}
