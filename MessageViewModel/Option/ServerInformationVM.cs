using Jaldevo.App.Helpers;
using Jaldevo.App.Web;
using LanvaNo.Core;
using LanvaNo.Types.Option;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The server information window's view model: the program's requests to the back-end server
    /// while the window is open, a test of the server, and whether a custom server (the network
    /// page's host) is used instead of the default one.
    /// </summary>
    public class ServerInformationVM : ViewModelBase
    {
        private readonly IUIDispatcher dispatcher;
        private bool useCustomCloud;

        public ServerInformationVM(IUIDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            useCustomCloud = UserProfile.Active.ServerHost != UserProfile.DefaultServerHost;
        }

        public bool UseCustomCloud { get => useCustomCloud; set => SetProperty(ref useCustomCloud, value); }

        public ObservableCollection<CommunicatorLog> Logs { get; } = new ObservableCollection<CommunicatorLog>();

        public void WindowContentRendered() => WebClient.Communicated += OnCommunicated;

        public void WindowClosing() => WebClient.Communicated -= OnCommunicated;

        public void Clear() => Logs.Clear();

        /// <summary>Asks the chosen server's account service; the answer or the failure shows in the log.</summary>
        public async Task Check()
        {
            try
            {
                await WebClient.GetInstance().GetAsync<object>("api/account", ChosenHost());
            }
            catch (Exception ex) when (ex is WebClientException || ex is HttpRequestException || ex is UriFormatException)
            {
            }
        }

        /// <summary>Points the program at the chosen server.</summary>
        public void Save()
        {
            var profile = UserProfile.Active;
            profile.ServerHost = ChosenHost();
            profile.Save();
        }

        /// <summary>The network page's custom host (or the host already set) with a custom cloud, else the default server.</summary>
        private string ChosenHost()
        {
            if (!UseCustomCloud)
                return UserProfile.DefaultServerHost;
            var custom = OptionStore.Load<NetworkOption>("Network").CustomServerHost;
            return string.IsNullOrWhiteSpace(custom) ? UserProfile.Active.ServerHost : custom;
        }

        private void OnCommunicated(CommunicatorLog log) => dispatcher.Invoke(() => Logs.Add(log));
    }
}
