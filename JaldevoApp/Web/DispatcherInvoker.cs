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

        /// <summary>Runs the work on the UI thread, waiting for its result.</summary>
        public static T Invoke<T>(Func<T> work, DispatcherPriority priority) => ExecuteWithPriority(work, priority);

        /// <summary>Runs the work on the UI thread once the current work is done, without waiting for it.</summary>
        public static void Post(Action work) => Application.Current.Dispatcher.BeginInvoke(work);
    }
}
