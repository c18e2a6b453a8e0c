using Jaldevo.App.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The notices that the back-end server publishes (api/notices); a notice counts as read once it
    /// was shown in this run of the program.
    /// </summary>
    public class NoticeService
    {
        public static NoticeService Instance { get; } = new NoticeService();

        private readonly HashSet<int> shownIds = new HashSet<int>();
        private List<Notice> notices = new List<Notice>();

        /// <summary>Raised after an update that found notices not shown yet.</summary>
        public event EventHandler NewNoticeReceived;

        public async Task UpdateNoticeAsync()
        {
            notices = await WebClient.GetInstance().GetAsync<List<Notice>>("api/notices") ?? new List<Notice>();
            if (ShouldBeNotified())
                NewNoticeReceived?.Invoke(this, EventArgs.Empty);
        }

        public bool ShouldBeNotified() => notices.Any(n => !shownIds.Contains(n.Id));

        /// <summary>The notices not shown yet, which count as shown from now on.</summary>
        public List<Notice> TakeUnread()
        {
            var unread = notices.Where(n => shownIds.Add(n.Id)).ToList();
            return unread;
        }
    }

    public class Notice
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
    }
}
