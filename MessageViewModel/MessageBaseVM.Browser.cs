using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// What the message view (MailMessageBrowserControl) asks of a message: its body, its thread,
    /// its memo and the cards made from it.
    /// </summary>
    public abstract partial class MessageBaseVM
    {
        private readonly SortedObservableCollection<MessageBaseVM> threadMessageList = new SortedObservableCollection<MessageBaseVM>();
        private ObservableCollection<ICardItem> cardItems;

        /// <summary>The messages of this message's thread, oldest first.</summary>
        public virtual SortedObservableCollection<MessageBaseVM> ThreadMessageList => threadMessageList;

        public SortedObservableCollection<MessageBaseVM> MessageList => ThreadMessageList;

        /// <summary>How many messages the thread has.</summary>
        public int? Order => ThreadMessageList.Count;

        public int LastThreadMessageSerialNo => ThreadMessageList.Count;

        /// <summary>True for a message that heads a thread of several messages.</summary>
        public virtual bool IsFirstMessage => false;

        /// <summary>Reads the messages of this message's thread.</summary>
        public virtual Task LoadThreadMessages() => Task.CompletedTask;

        /// <summary>A thread is read whole, so there is never more of it to read.</summary>
        public Task FetchMoreThreadMessages() => Task.CompletedTask;

        /// <summary>The whole message, once read from its server.</summary>
        public MimeMessage Message => (this as MailMessageVM)?.Message;

        /// <summary>The message as the common reading jobs take it.</summary>
        public MessageBaseVM MessageCommon => this;

        public MailMessageVM MailMessageVM => this as MailMessageVM;

        /// <summary>The body once read, null before.</summary>
        public virtual MailMessageBody MailBody => null;

        public MailMessageBody GetMailMessageBody() => MailBody;

        /// <summary>The message when its body has been read, for printing; null before.</summary>
        public MessageBaseVM GetSuccessMessage() => MailBody == null ? null : this;

        /// <summary>Reads the body unless it has been read already; reload reads it again.</summary>
        public Task LoadMailBody(bool reload) => reload || MailBody == null ? LoadMailBodyAsync() : Task.CompletedTask;

        public async Task<MailMessageBody> LoadBodyAsync()
        {
            await LoadMailBody(false);
            return MailBody;
        }

        /// <summary>Reads who the message went to; the headers are read with the body.</summary>
        public Task FetchMembers() => LoadMailBody(false);

        public virtual Task MarkAsRead() => Task.CompletedTask;

        /// <summary>The message's subject, whichever kind of message it is.</summary>
        public string Subject => this switch
        {
            MailMessageVM mail => mail.Subject,
            Project.ProjectMessageVM project => project.Title,
            Circulation.CirculationMessageVM circulation => circulation.Subject,
            EmlFile.EmlFileVM file => file.Subject,
            _ => null,
        };

        /// <summary>True for a message on which the user may keep a memo (an account's message).</summary>
        public bool IsApproved => MailMessageVM?.CanEditMemo == true;

        /// <summary>The message's star: an account's message's \Flagged, a project mail's star.</summary>
        public virtual bool Flagged => false;

        public virtual Task SetFlaggedAsync(bool flagged) => Task.CompletedTask;

        /// <summary>The message's place in the program: unique for its account, folder and server id.</summary>
        public virtual string GetHappenNo() => GetHashCode().ToString();

        /// <summary>The memo the user keeps on the message (the page shows it as its alarm).</summary>
        public string Alarm => Memo;

        public virtual string Memo => null;

        /// <summary>The cards made from this message, as the program keeps them (Card.CardManager.Current).</summary>
        public ObservableCollection<ICardItem> CardItems
        {
            get
            {
                if (cardItems == null)
                {
                    var mailInfo = CreateCardMailInfo();
                    var kept = mailInfo?.IsValid() == true ? Card.CardManager.Current?.Invoke()?.GetMailRecords(mailInfo) : null;
                    cardItems = new ObservableCollection<ICardItem>(kept?.Select(Card.CardManager.ToCardItem) ?? Enumerable.Empty<ICardItem>());
                    cardItems.CollectionChanged += (s, e) => CardItemChanged?.Invoke(this, e);
                }
                return cardItems;
            }
        }

        public event NotifyCollectionChangedEventHandler CardItemChanged;

        /// <summary>Where a card made from this message links back to; null for a message that no card can come from.</summary>
        public virtual CardMailInfo CreateCardMailInfo() => null;
    }
}
