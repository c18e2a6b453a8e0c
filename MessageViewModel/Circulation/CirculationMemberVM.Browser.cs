using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>The member's mails as the message view shows them (CirculationRefreshData).</summary>
    public partial class CirculationMemberVM
    {
        /// <summary>The mails of the circulation to this member and his replies, as FetchRows reads them.</summary>
        public SortedObservableCollection<MessageBaseVM> MessageList { get; } = new SortedObservableCollection<MessageBaseVM>();

        /// <summary>How many of the member's mails there are.</summary>
        public int MessageRowId => MessageList.Count;

        /// <summary>Adds up to count more of the member's mails (sent to him, and his replies from the mail server) to the list, each round's mail before his replies to it.</summary>
        public async Task FetchRows(int count)
        {
            var messages = await circulation.GetMemberMessagesAsync(this);
            foreach (var message in messages.Skip(MessageList.Count).Take(count))
                MessageList.Add(message);
        }
    }
}
