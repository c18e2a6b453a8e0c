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

        public T Invoke<T>(Func<T> action, DispatcherPriority priority) => action();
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
