using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Contacts;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>
    /// A circulation as its list, information card and member tabs show it.
    /// </summary>
    public class CirculationItemVM : ViewModelBase
    {
        private readonly CirculationFolderVM folderVM;
        private CirculationMemberVM selectedMemberItem;
        private bool isAutoReceiveMail;

        public CirculationItemVM(CirculationFolderVM folderVM, Types.Circulation.Circulation circulation)
        {
            this.folderVM = folderVM;
            Circulation = circulation;
            isAutoReceiveMail = circulation.IsAutoReceiveMail;
            foreach (var member in circulation.Members)
                Members.Add(new CirculationMemberVM(member, this));
            LoadProjectDatasAsync();
        }

        public event EventHandler MemberSelected;

        public Types.Circulation.Circulation Circulation { get; }

        public CirculationFolderVM CurrentFolder => folderVM;

        public ObservableCollection<CirculationMemberVM> Members { get; } = new ObservableCollection<CirculationMemberVM>();

        public CirculationMemberVM SelectedMemberItem { get => selectedMemberItem; private set => SetProperty(ref selectedMemberItem, value); }

        public bool IsAutoReceiveMail { get => isAutoReceiveMail; set => SetProperty(ref isAutoReceiveMail, value); }

        public ObservableCollection<CirculationProjectData> ProjectDatas { get; } = new ObservableCollection<CirculationProjectData>();

        private Bridge.CirculationManager Manager => folderVM.Owner.Manager;

        /// <summary>Adds the contacts as members, after the others; a contact without an address or already a member is left out.</summary>
        public void AddMembers(IEnumerable<Contact> contacts)
        {
            foreach (var contact in contacts)
            {
                if (string.IsNullOrWhiteSpace(contact.Pid) || Circulation.Members.Any(m => string.Equals(m.Email, contact.Pid, StringComparison.OrdinalIgnoreCase)))
                    continue;
                var member = new CirculationMember { Email = contact.Pid, Name = contact.Name };
                Circulation.Members.Add(member);
                Members.Add(new CirculationMemberVM(member, this));
            }
            Manager.SaveCirculation(Circulation);
        }

        /// <summary>Moves the member at one position of the order to another.</summary>
        public Task SetMemberOrderNoAsync(int fromIndex, int toIndex)
        {
            var member = Circulation.Members[fromIndex];
            Circulation.Members.RemoveAt(fromIndex);
            Circulation.Members.Insert(toIndex, member);
            Members.Move(fromIndex, toIndex);
            Manager.SaveCirculation(Circulation);
            return Task.CompletedTask;
        }

        public Task SetCurrentCirculationMemberAsync(CirculationMemberVM member)
        {
            SelectedMemberItem = member;
            MemberSelected?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>Keeps the automatic receiving of replies switched the other way.</summary>
        public Task ModifyCirculationNoticeCHAsync()
        {
            IsAutoReceiveMail = Circulation.IsAutoReceiveMail = !Circulation.IsAutoReceiveMail;
            Manager.SaveCirculation(Circulation);
            return Task.CompletedTask;
        }

        /// <summary>Links the circulation to a project, by the project's id (null for none) and name.</summary>
        public Task LinkProjectAsync(string projectId, string projectName)
        {
            Circulation.ProjectId = projectId;
            Circulation.ProjectName = projectName;
            Manager.SaveCirculation(Circulation);
            return LoadProjectDatasAsync();
        }

        /// <summary>The circulation whose mails the information card copies into a project: this one.</summary>
        public CirculationItemVM CurrentItem => this;

        /// <summary>The mails the circulation sent, one a member a round.</summary>
        public List<CirculationMessageVM> Messages => Circulation.History.Select(h => new CirculationMessageVM(Circulation, h)).ToList();

        /// <summary>The members' replies to the circulation, read from the mail server (MailCirculationManager.ReplyPath), the oldest first.</summary>
        public async Task<List<MessageBaseVM>> GetReplyMessagesAsync() =>
            (await folderVM.Owner.Mail.GetRepliesAsync(Circulation)).Select(reply => (MessageBaseVM)ReplyMessage(reply)).ToList();

        /// <summary>A member's reply, under his last send record (the round it answers).</summary>
        private CirculationMessageVM ReplyMessage(Types.Mail.MailMessageHeader reply)
        {
            var sent = Circulation.History.LastOrDefault(h => string.Equals(h.Email, reply.From.Email, StringComparison.OrdinalIgnoreCase))
                ?? new CirculationSendData { Email = reply.From.Email, Name = reply.From.DisplayName };
            return new CirculationMessageVM(Circulation, sent, reply);
        }

        /// <summary>The mails sent to the member, each round's followed by his replies to it.</summary>
        internal async Task<List<CirculationMessageVM>> GetMemberMessagesAsync(CirculationMemberVM member)
        {
            var replies = (await folderVM.Owner.Mail.GetRepliesAsync(Circulation)).Where(r => string.Equals(r.From.Email, member.UserMail, StringComparison.OrdinalIgnoreCase));
            return Messages.Where(m => m.To == member.UserMail).Concat(replies.Select(ReplyMessage)).OrderBy(m => m.SendData.Round).ThenBy(m => m.Reply != null).ThenBy(m => m.SentAt).ToList();
        }

        public Task LoadProjectDatasAsync()
        {
            ProjectDatas.Clear();
            if (!string.IsNullOrEmpty(Circulation.ProjectId))
                ProjectDatas.Add(new CirculationProjectData { ProjectId = Circulation.ProjectId, ProjectName = Circulation.ProjectName });
            return Task.CompletedTask;
        }

        /// <summary>The circulation's mail as the send window opens it again: sender, members, subject, text and files.</summary>
        public Task<CirculationMessage> GetCirculationMessageAsync() => Task.FromResult(new CirculationMessage
        {
            From = Circulation.From,
            To = Circulation.Members.Select(m => m.Email).ToList(),
            Subject = Circulation.Subject,
            Body = Circulation.Body,
            Attachments = Circulation.Attachments.ToList(),
            CirculationSubject = CirculationSubject.SEND.ToString(),
        });

        /// <summary>
        /// Sends the circulation's mail to each member in order, one mail a member, through the
        /// mail send path, and keeps each member's result in the history as a new round. A member
        /// whose mail fails doesn't stop the others.
        /// </summary>
        public async Task<List<CirculationSendData>> SendAsync()
        {
            if (Circulation.Members.Count == 0)
                throw new InvalidOperationException("The circulation has no members.");
            int round = Circulation.History.Count == 0 ? 1 : Circulation.History.Max(h => h.Round) + 1;
            var results = new List<CirculationSendData>();
            foreach (var member in Circulation.Members)
            {
                var result = new CirculationSendData { Round = round, Email = member.Email, Name = member.Name };
                try
                {
                    await folderVM.Owner.Mail.SendAsync(new CirculationMail
                    {
                        From = Circulation.From,
                        To = member.Email,
                        Subject = Circulation.Subject,
                        Body = Circulation.Body,
                        Attachments = Circulation.Attachments,
                    });
                    result.Succeeded = member.IsApproved = true;
                }
                catch (Exception ex)
                {
                    result.Error = ex.Message;
                }
                result.SentAt = DateTime.Now;
                results.Add(result);
            }
            Circulation.History.AddRange(results);
            Manager.SaveCirculation(Circulation);
            foreach (var memberVM in Members)
                memberVM.Refresh();
            return results;
        }
    }
}
