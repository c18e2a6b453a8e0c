// Test helper: ScheduleApi (linked into the tests) runs each request through WPF's application
// dispatcher, which doesn't run here; this stands in for the members it calls and runs the
// request at once on the calling thread.
using System;

namespace System.Windows
{
    internal partial class Application
    {
        public static Application Current { get; } = new Application();
        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    internal enum DispatcherPriority { SystemIdle, Render, Normal, Input }

    internal partial class Dispatcher
    {
        public DispatcherOperation<T> InvokeAsync<T>(Func<T> action, DispatcherPriority priority)
            => new DispatcherOperation<T> { Task = System.Threading.Tasks.Task.FromResult(action()) };
    }

    internal class DispatcherOperation<T>
    {
        public System.Threading.Tasks.Task<T> Task { get; init; }
    }
}
