using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Jaldevo.Core
{
    /// <summary>Runs work on the UI thread and gives its task.</summary>
    public static class DispatcherInvoker
    {
        public static Task<T> Invoke<T>(Func<Task<T>> work, DispatcherPriority priority)
            => Application.Current.Dispatcher.InvokeAsync(work, priority).Task.Unwrap();
    }
}
