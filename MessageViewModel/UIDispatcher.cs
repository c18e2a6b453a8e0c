using System;

namespace LanvaNo.ViewModel
{
    public interface IUIDispatcher
    {
        void Invoke(Action action);
    }

    /// <summary>
    /// The view models' way to the UI thread. The app fills it from WPF's Dispatcher; without one
    /// the action runs on the calling thread.
    /// </summary>
    public class UIDispatcher : IUIDispatcher
    {
        private readonly Action<Action> invoke;

        public UIDispatcher(Action<Action> invoke = null)
        {
            this.invoke = invoke ?? (action => action());
        }

        public void Invoke(Action action) => invoke(action);
    }
}
