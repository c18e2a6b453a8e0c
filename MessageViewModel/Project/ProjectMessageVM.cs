using Jaldevo.App.Web;
using LanvaNo.Types.Project;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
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
        }

        public ProjectItemVM ProjectItemVM { get; }

        public ProjectMail Model { get; }

        public ProjectMail ProjectMail => Model;

        /// <summary>What the project keeps of the mail, with when it was added (DateSent).</summary>
        public ProjectMail ProjectRelatedInfo => Model;

        public string Title => Model.Subject;

        public bool Seen => Model.Seen;

        public bool Starred => Model.Starred;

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
