/*
 * Tests the sign-in view model against a server fixture that the whole class shares, while xUnit
 * builds a new class instance, and so a new profile, for every test. The first test follows the
 * window's order: initialize, type the values, sign in, then save. It then rebuilds the active
 * profile from the same folder and checks that auto sign-in restores the ID and password. The
 * others check that a blank ID is refused before any request, and that a host with no web address
 * fails with WebClientException, both when testing it and after it is saved.
 */
using Jaldevo.App.Web;
using LanvaNo.Core;
using LanvaNo.ViewModel;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    public class SignInTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public SignInTests(ServerFixture server)
        {
            this.server = server;
            // This runs before every test, because the constructor runs once per test while the
            // fixture lives for the whole class.
            server.NewProfile();
        }

        [Fact]
        public async Task SignIn_AsTheWindowDoes_SignsInAndSavedInfoSignsInAutomaticallyNextTime()
        {
            var signIn = new SignInVM(server);
            signIn.InitializeData();
            signIn.UserId = "broker";
            signIn.Password = "secret";
            signIn.IsSaveId = signIn.IsSavePassword = signIn.IsSignInAuto = true;

            await signIn.SignIn(null);
            // The info is saved only after the sign-in succeeds; the second half of the test reads
            // nothing but what this call wrote.
            signIn.SaveSignInInfo();

            Assert.True(signIn.IsSignedIn);
            Assert.True(signIn.IsEverSignedIn);

            // The next start reads the saved profile and signs in on its own.
            UserProfile.Active = new UserProfile(UserProfile.Active.Folder);
            // Nothing is set on this view model by hand, so the ID and password asserted below can
            // only come from InitializeData reading the saved profile.
            var next = new SignInVM(server);
            next.InitializeData();
            await next.SignInAuto();

            Assert.Equal("broker", next.UserId);
            Assert.Equal("secret", next.Password);
            Assert.True(next.IsSignedIn);
        }

        [Fact]
        public async Task SignIn_WithEmptyId_IsRefusedBeforeTheServer()
        {
            var signIn = new SignInVM(server);
            signIn.InitializeData();
            // An ID of only spaces counts as empty, and the asserts show that the refusal leaves
            // IsBusy false rather than stuck on.
            signIn.UserId = "  ";
            signIn.Password = "secret";

            await Assert.ThrowsAsync<SignInException>(() => signIn.SignIn(null));
            Assert.False(signIn.IsSignedIn);
            Assert.False(signIn.IsBusy);
        }

        [Fact]
        public async Task SignInSettings_AHostThatIsNoWebAddress_FailsAsTheServersRefusals_OnTestAndOnceSaved()
        {
            var settings = new OptionVM(UserProfile.Active) { ServerHost = "" };
            await Assert.ThrowsAsync<WebClientException>(settings.RequestAccountAsync);

            // The host has no scheme, yet saving it is accepted; only the later sign-in request
            // fails.
            settings.ServerHost = "localhost:8765";
            await settings.SaveHostAsync();
            var signIn = new SignInVM(server) { UserId = "broker", Password = "secret" };
            await Assert.ThrowsAsync<WebClientException>(() => signIn.SignIn(null));
        }
    }
}
