using Jaldevo.App.Web;

namespace MessageViewModel
{
    public static class ViewModel
    {
        /// <summary>
        /// True unless the given user is the one signed in and the session with the server is
        /// open.
        /// </summary>
        public static bool IsNotConnected(string userLoginId)
        {
            return MessageCore.User.Current == null
                || MessageCore.User.Current.UserLoginID != userLoginId
                || string.IsNullOrEmpty(WebClient.GetInstance().SessionToken);
        }
    }
}
