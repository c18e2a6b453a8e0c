using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>The member's mails as the message view shows them (CirculationRefreshData).</summary>
    public partial class CirculationMemberVM
    {
        /// <summary>The mails of the circulation to this member, as the circulation tab adds them.</summary>
        public SortedObservableCollection<MessageBaseVM> MessageList { get; } = new SortedObservableCollection<MessageBaseVM>();

        /// <summary>How many of the member's mails there are.</summary>
        public int MessageRowId => MessageList.Count;

        public string Email => UserMail;

        /// <summary>The list holds all of the member's mails, so there are no more rows to read.</summary>
        public Task FetchRows(int count) => Task.CompletedTask;
    }
}
