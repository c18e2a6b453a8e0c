using System.Windows;

namespace Jaldevo.App
{
    /// <summary>
    /// The program's fixed names: captions, messages, addresses and the registry key of the saved
    /// sign-in data.
    /// </summary>
    public static class LanvaNo
    {
        public const string CommonCaption = "LanvaNo";
        public const string CantMoveForm = "The window can't be moved now.";
        public const string SignUpUrl = "https://support.example/sign-up";
        public const string EncryptedUserInfoRegKey = @"Software\LanvaNo\UserInfo";

        /// <summary>The running application, with its open windows.</summary>
        public static Application AppSession => Application.Current;
    }
}
