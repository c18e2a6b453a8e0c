using LanvaNo.Types.Option;
using System;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>What the mail tab shares among its controls: how the list and the viewer share the screen.</summary>
    public static class MessageData
    {
        public static ObservableValue<LayoutOption> LayoutOption { get; } = new ObservableValue<LayoutOption>(Types.Option.LayoutOption.Split_Vertical);
    }

    /// <summary>A value that tells its subscribers when it changes.</summary>
    public class ObservableValue<T>
    {
        private T value;
        private event EventHandler<T> Changed;

        public ObservableValue(T value) => this.value = value;

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value))
                    return;
                this.value = value;
                Changed?.Invoke(this, value);
            }
        }

        public void Subscribe(EventHandler<T> handler) => Changed += handler;
    }
}
