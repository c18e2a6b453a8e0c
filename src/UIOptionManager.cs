using LanvaNo.Types.Option;
using System;

namespace LanvaNo
{
    /// <summary>
    /// The mail display options as the running program uses them: how long a notification stays,
    /// told again whenever the options window saves them.
    /// </summary>
    public class UIOptionManager
    {
        private const string PageName = "MailDisplay";

        public UIOptionManager()
        {
            NotificationDurationSeconds = OptionStore.Load<UIOption>(PageName).NotificationDurationSeconds;
            OptionStore.Saved += (name, option) =>
            {
                if (name == PageName && option is UIOption uiOption && uiOption.NotificationDurationSeconds != NotificationDurationSeconds)
                {
                    NotificationDurationSeconds = uiOption.NotificationDurationSeconds;
                    NotificationDurationSecondsChanged?.Invoke(this, ParseToSeconds(NotificationDurationSeconds));
                }
            };
        }

        public int NotificationDurationSeconds { get; private set; }

        public event EventHandler<int> NotificationDurationSecondsChanged;

        /// <summary>A notification stays from 1 to 300 seconds, as the option page allows.</summary>
        public static int ParseToSeconds(int seconds) => Math.Clamp(seconds, 1, 300);
    }

    public partial class App
    {
        private static UIOptionManager uiOptionManager;

        /// <summary>Made when first asked for, once the user's profile is open.</summary>
        public static UIOptionManager UIOptionManager => uiOptionManager ??= new UIOptionManager();
    }
}
