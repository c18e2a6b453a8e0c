using Jaldevo.App.Web;
using LanvaNo.Core;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The options' view model. Before sign-in it edits the profile's server host: Test asks the
    /// server's account service at that host, Save keeps it. The options window's pages are in
    /// Option/OptionVM.Pages.cs.
    /// </summary>
    public partial class OptionVM : MmaOptionVM
    {
        private readonly UserProfile profile;
        private string serverHost;

        public OptionVM(UserProfile profile)
        {
            this.profile = profile;
            serverHost = profile.ServerHost;
        }

        public string ServerHost { get => serverHost; set => SetProperty(ref serverHost, value); }

        /// <summary>Throws when the server does not answer at the host.</summary>
        public Task RequestAccountAsync() => WebClient.GetInstance().GetAsync<object>("api/account", ServerHost);

        public Task SaveAccountAsync() => Task.Run(profile.Save);

        public Task SaveHostAsync()
        {
            profile.ServerHost = ServerHost;
            return SaveAccountAsync();
        }
    }
}
