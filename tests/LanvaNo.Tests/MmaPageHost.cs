// Test helper: MmaCardController (linked into the tests) hands each request to WPF's dispatcher,
// and DwtOptionApi reads the current dispatcher; these stand in for the members they call and run
// the request at once on the calling thread.
using System;

namespace System.Windows.Threading
{
    internal partial class Dispatcher
    {
        public static Dispatcher CurrentDispatcher { get; } = new Dispatcher();

        public bool CheckAccess() => true;

    }
}

namespace Jaldevo.App.Web
{
    internal static class DispatcherInvoker
    {
        public static T ExecuteWithPriority<T>(Func<T> work, System.Windows.Threading.DispatcherPriority priority) => work();
    }
}

// MmaAisFilterObj (linked) names the program's converters' namespace, which is WPF's side.
namespace LanvaNo.Converters { }

namespace MessageLauncher
{
    // The program's composition root, for MmaAisVesselObj (linked): the portal view model over the
    // test's server fixture.
    internal static class ViewModelFactory
    {
        public static LanvaNo.ViewModel.PortalVM GetPortalVM() => new LanvaNo.ViewModel.PortalVM(new LanvaNo.Tests.TestViewModelFactory());
    }
}

namespace LanvaNo.Tests
{
    internal class TestViewModelFactory : LanvaNo.ViewModel.IViewModelFactory
    {
        public LanvaNo.ViewModel.AuthManager AuthManager { get; } = new LanvaNo.ViewModel.AuthManager();
        public LanvaNo.ViewModel.SignInVM SignInVM => null;
    }
}

namespace LanvaNo.Tests
{
    using Jaldevo.App.Web;
    using LanvaNo.ViewModel.Mma;
    using Newtonsoft.Json.Linq;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>
    /// A signed-in user with a fresh analysis (the master view model that the MMA page's handler
    /// finds), and the page's requests sent to MmaCardController.Run as the page sends them.
    /// </summary>
    public abstract class MmaPageTests : IClassFixture<ServerFixture>
    {
        protected readonly MmaManagerVM viewModel = new MmaManagerVM(new MmaManager(new MmaService()));
        protected readonly MmaCardController controller = new MmaCardController();

        protected MmaPageTests(ServerFixture server)
        {
            server.NewProfile();
            server.AuthManager.SignInAsync("broker-" + Guid.NewGuid().ToString("N"), "secret").GetAwaiter().GetResult();
            ViewModelSource.SetMasterViewModel(viewModel);
        }

        protected async Task<JObject> Send(string action, object data)
        {
            var request = new JObject { ["id"] = "1", ["action"] = action, ["data"] = data == null ? null : JToken.FromObject(data) };
            return JObject.Parse(await ApiRequestDispatcher.DispatchAsync(request.ToString(), controller.Run));
        }

        protected async Task<JToken> Ok(string action, object data = null)
        {
            var answer = await Send(action, data);
            Assert.True((bool)answer["result"], (string)answer["message"]);
            return answer["data"];
        }
    }
}
