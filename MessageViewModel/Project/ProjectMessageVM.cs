using Jaldevo.App.Web;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Project
{
    /// <summary>
    /// A mail kept in a project. The mail itself stays in its account; the project keeps where it
    /// is (account, folder, UID, message id) and what the lists show.
    /// </summary>
    public partial class ProjectMessageVM : MessageBaseVM
    {
        public ProjectMessageVM(ProjectItemVM projectItemVM, ProjectMail projectMail)
        {
            ProjectItemVM = projectItemVM;
            Model = projectMail;
            foreach (var label in MailStore.Active.Labels.Where(label => projectMail.Labels.Contains(label.Id)))
                Labels.Add(label);
        }

        public ProjectItemVM ProjectItemVM { get; }

        public ProjectMail Model { get; }

        public ProjectMail ProjectMail => Model;

        /// <summary>What the project keeps of the mail, with when it was added (DateSent).</summary>
        public ProjectMail ProjectRelatedInfo => Model;

        public string Title => Model.Subject;

        public bool Seen => Model.Seen;

        public bool Starred => Model.Starred;

        private MailMessageBody mailBody;

        /// <summary>The mail as its account holds it, once read (LoadMailBody).</summary>
        public override MailMessageBody MailBody => mailBody;

        /// <summary>
        /// Reads the project's own copy of the mail, else the mail from its folder in its account; a
        /// mail in no account of the program (a circulation's, or its account removed) has what the
        /// project keeps of it.
        /// </summary>
        public override async Task LoadMailBodyAsync(string charsetName = null)
        {
            var copy = await CopyAsync();
            if (System.IO.File.Exists(copy))
            {
                var kept = new EmlFile.EmlFileVM(copy);
                await kept.LoadMailBodyAsync(charsetName);
                mailBody = kept.MailBody;
                return;
            }
            var account = Account;
            if (account == null)
            {
                mailBody = new MailMessageBody { From = Model.Sender, Subject = Model.Subject, Html = "", IsHtml = false };
                return;
            }
            var message = await MailService.Instance.GetMessageAsync(account, Model.FolderName, Model.Uid.ToString());
            var part = message.BodyParts.OfType<TextPart>().Where(text => !text.IsAttachment).OrderBy(text => text.IsHtml ? 0 : 1).FirstOrDefault();
            mailBody = new MailMessageBody
            {
                From = message.From.ToString(),
                Subject = message.Subject,
                Html = part?.Text ?? "",
                IsHtml = part?.IsHtml ?? false,
                Charset = part?.ContentType.Charset,
            };
        }

        /// <summary>The mail as the project's copy or its account keeps it (view source); empty for a mail in neither.</summary>
        public async Task<string> GetSourceAsync()
        {
            var copy = await CopyAsync();
            if (System.IO.File.Exists(copy))
                return await System.IO.File.ReadAllTextAsync(copy);
            var account = Account;
            if (account == null)
                return string.Empty;
            var message = await MailService.Instance.GetMessageAsync(account, Model.FolderName, Model.Uid.ToString());
            return message.ToString();
        }

        /// <summary>
        /// The whole mail, as the project's copy or its account keeps it (a reply or forward quotes
        /// it); for a mail in neither, what the project keeps of it.
        /// </summary>
        public async Task<MimeMessage> GetMessageAsync()
        {
            var copy = await CopyAsync();
            if (System.IO.File.Exists(copy))
                return await MimeMessage.LoadAsync(copy);
            var account = Account;
            if (account != null)
                return await MailService.Instance.GetMessageAsync(account, Model.FolderName, Model.Uid.ToString());
            var kept = new MimeMessage { Subject = Model.Subject, Date = Model.Date };
            if (MailboxAddress.TryParse(Model.Sender ?? "", out var sender))
                kept.From.Add(sender);
            return kept;
        }

        /// <summary>The account of the user's that holds the mail; null when none does.</summary>
        private MailAccount Account => MailStore.Active.Accounts.FirstOrDefault(a => a.Sid == Model.AccountId);

        /// <summary>
        /// Where the project keeps its copy of the mail. A shared project's mail that no account of
        /// the user holds is read from the server (the owner's client sent it there when the
        /// project was shared, <see cref="ProjectItemVM.PublishAsync"/>) and kept as the copy.
        /// </summary>
        internal async Task<string> CopyAsync()
        {
            var copy = ProjectItemVM.ProjectVM.Store.MailPath(Model);
            if (System.IO.File.Exists(copy) || Account != null || ProjectItemVM.Item.Sharing == SharingStatus.None)
                return copy;
            var content = await WebClient.GetInstance().PostAsync<string>("api/projects/mails", new { projectId = ProjectItemVM.Item.ProjectItemId, messageId = Model.ProjectMessageId });
            if (content != null)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
                await System.IO.File.WriteAllBytesAsync(copy, System.Convert.FromBase64String(content));
            }
            return copy;
        }

        /// <summary>Marks the mail read or unread; the users of a shared project see it in its activity.</summary>
        public async Task SetSeenAsync(bool seen)
        {
            Model.Seen = seen;
            RaisePropertyChanged(nameof(Seen));
            ProjectItemVM.ProjectVM.Store.Save();
            await RecordAsync(seen ? "Read" : "Unread");
        }

        public async Task SetStarredAsync(bool starred)
        {
            Model.Starred = starred;
            RaisePropertyChanged(nameof(Starred));
            ProjectItemVM.ProjectVM.Store.Save();
            await RecordAsync(starred ? "Starred" : "Unstarred");
        }

        /// <summary>Keeps the mail's labels in the project's store (MessageLabels sets them).</summary>
        internal void KeepLabels()
        {
            Model.Labels = Labels.Select(label => label.Id).ToList();
            ProjectItemVM.ProjectVM.Store.Save();
        }

        private async Task RecordAsync(string action)
        {
            if (ProjectItemVM.Item.Sharing != SharingStatus.None)
                await WebClient.GetInstance().PostAsync<JObject>("api/projects/activity", new { projectId = ProjectItemVM.Item.ProjectItemId, messageId = Model.ProjectMessageId, action });
        }

        /// <summary>What the users of the shared project did with this mail.</summary>
        public Task<List<ProjectMessageActivity>> GetProjectMessageActivitiesAsync() =>
            WebClient.GetInstance().PostAsync<List<ProjectMessageActivity>>("api/projects/activities", new { projectId = ProjectItemVM.Item.ProjectItemId, messageId = Model.ProjectMessageId });
    }
}
