using Jaldevo.App.Web;
using System;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// Asks the server's update service for the newest published setup of the program.
    /// </summary>
    public class UpdateService
    {
        /// <summary>The newest setup when it is newer than the running version, else null.</summary>
        public async Task<UpdateInfo> GetUpdateAsync(Version currentVersion)
        {
            var latest = await WebClient.GetInstance().GetAsync<UpdateInfo>("api/update");
            return latest?.Version != null && Version.Parse(latest.Version) > currentVersion ? latest : null;
        }
    }

    public class UpdateInfo
    {
        public string Version { get; set; }
        public string SetupUrl { get; set; }
    }
}
