using System;
using System.Threading.Tasks;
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

        /// <summary>Runs the work on the UI thread and gives its task.</summary>
        public static Task<T> Invoke<T>(Func<Task<T>> work, DispatcherPriority priority)
            => Application.Current.Dispatcher.InvokeAsync(work, priority).Task.Unwrap();
    }
}
