using System;

namespace LanvaNo.Model.Login
{
    public static class MessageAgentLogin
    {
        /// <summary>True when the program runs with no user at the screen (a message agent), where no window is to open.</summary>
        public static bool CheckMessageAgentDevice() => !Environment.UserInteractive;
    }
}
