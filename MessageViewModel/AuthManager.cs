/*
 * Signs in at the back-end server, either by user id and password or by a token, and posts both
 * through the shared WebClient. StartSession then keeps the answered token on that client, so
 * later requests carry it, and makes the answered user the current one.
 */
using Jaldevo.App.Web;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// Signs in at the back-end server; a session's token goes with the later requests.
    /// </summary>
    public class AuthManager
    {
        public Task<SignInResult> SignInAsync(string userId, string password)
            => StartSession(WebClient.GetInstance().PostAsync<SignInResult>("api/auth/signin", new { userId, password }));

        public Task<SignInResult> SignInByTokenAsync(string token)
            => StartSession(WebClient.GetInstance().PostAsync<SignInResult>("api/auth/token", new { token }));

        public Task<string> GetOrganizationSignInUrlAsync(string domain)
            => WebClient.GetInstance().GetAsync<string>("api/auth/sso?domain=" + System.Uri.EscapeDataString(domain));

        private static async Task<SignInResult> StartSession(Task<SignInResult> signIn)
        {
            // A failed sign-in throws here, before the token or user changes.
            var result = await signIn;
            WebClient.GetInstance().SessionToken = result.Token;
            MessageCore.User.Current = new MessageCore.User(result.UserId);
            return result;
        }
    }

    public class SignInResult
    {
        public string Token { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
    }
}
