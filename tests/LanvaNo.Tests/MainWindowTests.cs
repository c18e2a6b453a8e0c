/*
 * Unit tests for the main window's view models. They cover how command-line arguments are parsed,
 * the hidden string ids, server notices, sign-in and sign-out, a session the server refuses,
 * loading mail at start, and sending mail as a background task. Each test class shares one xUnit
 * fixture across its tests. Each class's constructor runs again for every test, so every test
 * starts on a new profile. The sign-in tests build PortalVM from a local factory, and the portal
 * takes its SignInVM and MailVM from that factory.
 */
using Jaldevo.App.Web;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.BackgroundTask;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    public class MainWindowTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public MainWindowTests(ServerFixture server)
        {
            this.server = server;
            // xUnit builds a new instance of the test class for each test, so this runs before
            // every test against the fixture the class shares. Each test therefore begins with a
            // profile that no other test has touched.
            server.NewProfile();
        }

        [Theory]
        [InlineData("mailto:owner@example.com?subject=Fixture", StartArgumentKind.MailTo, "mailto:owner@example.com?subject=Fixture")]
        [InlineData("webcal://calendar.example.com/holidays.ics", StartArgumentKind.Webcal, "https://calendar.example.com/holidays.ics")]
        [InlineData("WEBCAL:calendar.example.com/a.ics", StartArgumentKind.Webcal, "https://calendar.example.com/a.ics")]
        [InlineData("\"offer.EML\"", StartArgumentKind.MailFile, "offer.EML")]
        [InlineData("project.neml", StartArgumentKind.ProjectMailFile, "project.neml")]
        [InlineData("notes.txt", StartArgumentKind.None, null)]
        public void CommandLine_IsReadIntoWhatItOpens(string arg, StartArgumentKind kind, string value)
        {
            // The argument under test is the second array element, after an empty first one. The
            // expected values below show that Parse reads the argument from that position.
            var argument = StartArgument.Parse(new[] { "", arg });

            Assert.Equal(kind, argument.Kind);
            // File kinds come back as full paths resolved against the current directory, with
            // surrounding quotes removed. For example, "\"offer.EML\"" becomes the full path of
            // offer.EML. Webcal links are rewritten to https whatever the case of the scheme and
            // whether or not "//" follows it. An unknown file such as notes.txt gives None with a
            // null value.
            var expected = kind == StartArgumentKind.MailFile || kind == StartArgumentKind.ProjectMailFile ? Path.GetFullPath(value) : value;
            Assert.Equal(expected, argument.Value);
        }

        [Fact]
        public void HiddenIds_WithoutTheStringTable_StillNameTheMailTabsProperties()
        {
            // MailControl registers CirculationVM and SignInVM under these ids: WPF refuses an empty or repeated name.
            var names = new[] { StringResourceLoader.GetString(61601), StringResourceLoader.GetString(61571) };

            Assert.All(names, name => Assert.False(string.IsNullOrEmpty(name)));
            Assert.NotEqual(names[0], names[1]);
        }

        [Fact]
        public async Task Notices_FromTheServer_AreToldUntilShown()
        {
            var notices = new NoticeService();
            var told = 0;
            notices.NewNoticeReceived += (sender, e) => told++;
            // The id is one more than the number of notices already queued, so it never repeats an
            // entry an earlier test left on the shared server.
            server.Server.Notices.Enqueue(new StubServer.NoticeEntry(server.Server.Notices.Count + 1, "Maintenance", "The server stops at noon."));

            // The first update must raise NewNoticeReceived exactly once for the new notice, and
            // ShouldBeNotified must stay true until the notice is taken.
            await notices.UpdateNoticeAsync();
            Assert.Equal(1, told);
            Assert.True(notices.ShouldBeNotified());

            // TakeUnread hands back the unread notice and marks it shown. After that,
            // ShouldBeNotified is false, and a second update raises no new event for the same
            // notice, so the count stays at 1.
            var shown = notices.TakeUnread();
            Assert.Contains(shown, n => n.Title == "Maintenance" && n.Content == "The server stops at noon.");
            Assert.False(notices.ShouldBeNotified());
            await notices.UpdateNoticeAsync();
            Assert.Equal(1, told);
        }

        [Fact]
        public async Task SignOut_EndsTheSessionAndTheNextSignInIsTold()
        {
            // The portal gets its SignInVM from PortalFactory, so the sign-in instance used here
            // is the same one that SignOut acts on.
            var portal = new PortalVM(new PortalFactory());
            var signIn = portal.SignInVM;
            var signedIn = 0;
            signIn.SignedIn += (sender, e) => signedIn++;
            signIn.UserId = "broker";
            signIn.Password = "secret";
            await signIn.SignIn();

            // Signing out must clear both the view model's signed-in flag and the shared WebClient
            // session token. A second SignIn then raises SignedIn again, which brings the count to
            // 2.
            await portal.SignOut();

            Assert.False(signIn.IsSignedIn);
            Assert.Null(WebClient.GetInstance().SessionToken);
            await signIn.SignIn();
            Assert.Equal(2, signedIn);
        }

        [Fact]
        public async Task SessionThatTheServerRefuses_SignsTheUserOutAndSaysWhy()
        {
            var signIn = new PortalVM(new PortalFactory()).SignInVM;
            signIn.UserId = "broker";
            signIn.Password = "secret";
            await signIn.SignIn();
            string refusal = null;
            SignedOutWithSessionErrorEventArgs signedOut = null;
            System.Action<string> refused = message => refusal = message;
            // SessionRefused is a static event. The handler is removed in the finally block so it
            // does not outlive this test and catch refusals from later ones.
            WebClient.SessionRefused += refused;
            signIn.SignedOutWithSessionError += (sender, e) => signedOut = e;
            try
            {
                // Replacing the token makes the server refuse the next request. The call must
                // throw WebClientException, and the refusal text is captured by the handler above.
                WebClient.GetInstance().SessionToken = "ended";
                await Assert.ThrowsAsync<WebClientException>(() => WebClient.GetInstance().GetAsync<object>("api/contacts"));
            }
            finally
            {
                WebClient.SessionRefused -= refused;
            }
            // The captured refusal message is passed back by hand. The checks below show the user
            // is signed out, the event args decode to the server's message, and the last user id
            // is still known.
            signIn.EndWithSessionError(refusal);

            Assert.Equal("Sign in first.", signedOut.FirstHtmlDecode());
            Assert.False(signIn.IsSignedIn);
            Assert.Equal("broker", signIn.GetLoggedInUserId());
        }

        [Fact]
        public async Task MailLoadedAtTheStart_IsWhatTheOptionsWindowWaitsFor()
        {
            var portal = new PortalVM(new PortalFactory());
            // MailVM starts unloaded, and only LoadMailAsync sets IsLoaded.
            Assert.False(portal.MailVM.IsLoaded);

            await portal.LoadMailAsync();

            Assert.True(portal.MailVM.IsLoaded);
        }

        /// <summary>The composition root as the portal takes it: the sign-in on the server's sign-in.</summary>
        private class PortalFactory : IViewModelFactory
        {
            /// <summary>
            /// Property initializers run before the constructor body, so AuthManager and MailVM
            /// already exist when SignInVM is built with this factory.
            /// </summary>
            public PortalFactory() => SignInVM = new SignInVM(this);

            public AuthManager AuthManager { get; } = new AuthManager();

            public SignInVM SignInVM { get; }

            public MailVM MailVM { get; } = new MailVM();
        }
    }
}

namespace LanvaNo.Tests
{
    /// <summary>
    /// Sends mail through a background task on the mail-server fixture. One message goes to a valid
    /// recipient and one to an address with no at sign. The task status and the manager's
    /// completion flag must tell the two outcomes apart.
    /// </summary>
    public class BackgroundSendTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public BackgroundSendTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        [Fact]
        public async Task MailSentAsABackgroundTask_TellsHowItEnded()
        {
            var register = new MailAccountRegisterVM();
            servers.FillIn(register.MailAccount);
            await register.InitSubmitTask("");
            // The register view model's ErrorMessage is the assertion message, so a failed manual
            // submit reports the reason it was refused.
            Assert.True(await register.AccountRegisterSubmitManual(), register.ErrorMessage);
            // The account is added with protocol detection, and its MailAccountVM is the sender
            // for both messages below.
            var account = await new MailVM().AddAccountAndApplyMmaAsync(register.MailAccount, detectProtocol: true);
            var manager = new BackgroundTaskManagerVM(null);

            var sent = new MailSendVM(new List<MailAccountVM> { account }, account) { Subject = "Open tonnage" };
            MailSendVM.AddAddresses(sent.MailTo, MailServersFixture.User);
            var sendTask = sent.GetBackgroundTask();
            // Run is awaited, so the task has ended before its status is read.
            await manager.Run(new List<IBackgroundTaskVM> { sendTask });

            var refused = new MailSendVM(new List<MailAccountVM> { account }, account) { Subject = "Refused" };
            // This recipient text has no at sign, so sending it must fail.
            MailSendVM.AddAddresses(refused.MailTo, "broker at lanvano");
            var refusedTask = refused.GetBackgroundTask();
            await manager.Run(new List<IBackgroundTaskVM> { refusedTask });

            Assert.True(sent.IsSuccessful);
            Assert.Equal(BackgroundTaskStatus.Success, sendTask.Status);
            Assert.False(refused.IsSuccessful);
            Assert.Equal(BackgroundTaskStatus.Fail, refusedTask.Status);
            // One task failed, so the manager must not report that all tasks completed.
            Assert.False(manager.IsAllCompleted);
        }
    }
}
