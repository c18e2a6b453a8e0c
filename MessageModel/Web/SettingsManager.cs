using Jaldevo.App.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jaldevo.App
{
    /// <summary>
    /// The back-end server's settings feed: Refresh fetches the settings that the server gives the
    /// program and tells the listeners; loadScript says whether the pages' script changed.
    /// </summary>
    public class SettingsManager
    {
        public static SettingsManager Setting { get; } = new SettingsManager();

        public event EventHandler<bool> SettingsReceived;

        public IReadOnlyDictionary<string, string> Values { get; private set; } = new Dictionary<string, string>();

        public async Task RefreshAsync()
        {
            var received = await WebClient.GetInstance().GetAsync<ServerSettings>("api/settings");
            var loadScript = received.ScriptVersion != Values.GetValueOrDefault(ScriptVersionKey);
            Values = received.Values ?? new Dictionary<string, string>();
            SettingsReceived?.Invoke(this, loadScript);
        }

        private const string ScriptVersionKey = "scriptVersion";

        private class ServerSettings
        {
            public Dictionary<string, string> Values { get; set; }
            public string ScriptVersion => Values?.GetValueOrDefault(ScriptVersionKey);
        }
    }
}
