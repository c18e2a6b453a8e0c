using Jaldevo.App.Web;
using System.Threading.Tasks;

namespace Jaldevo.App.Service
{
    /// <summary>The back-end server's user services.</summary>
    public class ApiService
    {
        public static ApiService Instance { get; } = new ApiService();

        /// <summary>The address of the signed-in user's account page.</summary>
        public Task<string> GetMemberInfo() => WebClient.GetInstance().GetAsync<string>("api/user/member");
    }
}
