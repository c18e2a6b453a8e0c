using System;

namespace Jaldevo.App.Web
{
    public partial class WebClient
    {
        /// <summary>Raised when the server refuses the session's token (it ended): the server's message.</summary>
        public static event Action<string> SessionRefused;
    }
}
