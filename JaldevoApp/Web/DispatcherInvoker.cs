using System;
using System.Windows;
using System.Windows.Threading;

namespace Jaldevo.App.Web
{
    /// <summary>Runs a page handler's work on the application's UI thread at the given priority.</summary>
    public static partial class DispatcherInvoker
    {
        public static T ExecuteWithPriority<T>(Func<T> work, DispatcherPriority priority)
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess() ? work() : dispatcher.Invoke(work, priority);
        }
    }
}
