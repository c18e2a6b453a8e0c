using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace LanvaNo.ViewModel
{
    /// <summary>The sign-in's session as the main window sees it: signed in, signed out, and who.</summary>
    public partial class SignInVM
    {
        /// <summary>Raised after each successful sign-in.</summary>
        public event EventHandler SignedIn;

        /// <summary>Raised when the server ends the session (its token is refused).</summary>
        public event EventHandler<SignedOutWithSessionErrorEventArgs> SignedOutWithSessionError;

        /// <summary>The current sign-in: its UserId is the signed-in user's.</summary>
        public SignInVM CurrentSignInModel => this;

        /// <summary>The ID of the user who signed in last (kept after a sign-out).</summary>
        public string GetLoggedInUserId() => IsEverSignedIn ? UserId : null;

        /// <summary>Ends the session: the server's token is dropped and the user is signed out.</summary>
        public void SignOut()
        {
            Jaldevo.App.Web.WebClient.GetInstance().SessionToken = null;
            IsSignedIn = false;
        }

        /// <summary>The session was refused with these messages: the user is signed out.</summary>
        public void EndWithSessionError(params string[] messages)
        {
            SignOut();
            SignedOutWithSessionError?.Invoke(this, new SignedOutWithSessionErrorEventArgs(messages));
        }
    }

    public class SignedOutWithSessionErrorEventArgs : EventArgs
    {
        public SignedOutWithSessionErrorEventArgs(IEnumerable<string> messages)
        {
            Messages = messages.ToList();
        }

        public IReadOnlyList<string> Messages { get; }

        /// <summary>The first message, with its HTML entities decoded.</summary>
        public string FirstHtmlDecode() => WebUtility.HtmlDecode(Messages.FirstOrDefault() ?? string.Empty);
    }
}
