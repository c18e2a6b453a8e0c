using System;

namespace LanvaNo
{
    public partial class App
    {
        /// <summary>Runs the action on the UI thread without waiting for it.</summary>
        public static void Dispatch(Action action) => Current.Dispatcher.BeginInvoke(action);
    }
}
