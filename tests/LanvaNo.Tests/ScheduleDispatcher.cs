// Test helper: ScheduleApi (linked into the tests) runs each request through WPF's application
// dispatcher, which doesn't run here; this stands in for the members it calls and runs the
// request at once on the calling thread.
using System;

namespace System.Windows
{
    internal class Application
    {
        public static Application Current { get; } = new Application();
        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    internal enum DispatcherPriority { SystemIdle, Normal, Input }

    internal class Dispatcher
    {
        public static Dispatcher CurrentDispatcher { get; } = new Dispatcher();

        public bool CheckAccess() => true;

        public T Invoke<T>(Func<T> action, DispatcherPriority priority) => action();

        public DispatcherOperation<T> InvokeAsync<T>(Func<T> action, DispatcherPriority priority)
            => new DispatcherOperation<T> { Task = System.Threading.Tasks.Task.FromResult(action()) };
    }

    internal class DispatcherOperation<T>
    {
        public System.Threading.Tasks.Task<T> Task { get; init; }
    }
}
