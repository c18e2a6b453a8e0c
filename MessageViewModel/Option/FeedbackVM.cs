using Jaldevo.App.Web;
using MessageCore;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>The feedback window's view model: the user's text goes to the back-end server.</summary>
    public class FeedbackVM : ViewModelBase
    {
        private string emailAddress;
        private string content;

        public FeedbackVM(User user)
        {
            User = user;
            emailAddress = user?.UserLoginID;
        }

        public User User { get; }

        /// <summary>Where the answer goes; the signed-in ID unless the user writes another.</summary>
        public string EmailAddress { get => emailAddress; set => SetProperty(ref emailAddress, value); }

        public string Content { get => content; set => SetProperty(ref content, value); }

        /// <summary>Throws when the server refuses the feedback.</summary>
        public Task SendFeedback()
            => WebClient.GetInstance().PostAsync<object>("api/feedback", new { userId = User?.UserLoginID, emailAddress = EmailAddress, content = Content });
    }
}

namespace LanvaNo.DataLogic
{
    /// <summary>The signed-in user, as the windows hand it to their view models.</summary>
    public static class LogInUserVM
    {
        public static User LogInUser => User.Current;
    }
}
