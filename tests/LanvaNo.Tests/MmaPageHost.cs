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
