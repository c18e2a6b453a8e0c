using Newtonsoft.Json;
using System;

namespace LanvaNo.Types.Option
{
    /// <summary>The message view's zoom, which the main window's message views follow.</summary>
    public partial class UIOption
    {
        private static UIOption instance;
        private double messageZoom = 1;

        /// <summary>The mail display options of the active profile, read once.</summary>
        [JsonIgnore]
        public static UIOption Instance => instance ??= OptionStore.Load<UIOption>("MailDisplay");

        /// <summary>The message view's zoom factor (1 is 100 %); a change is told to the views.</summary>
        public double MessageZoom
        {
            get => messageZoom;
            set
            {
                if (messageZoom == value) return;
                messageZoom = value;
                MessageZoomChanged?.Invoke(this, value);
            }
        }

        public event EventHandler<double> MessageZoomChanged;
    }
}
