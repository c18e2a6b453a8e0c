/*
 * Wraps one stored circulation draft as a row of its folder's draft list and writes changes
 * through the folder owner's manager. Starring saves the draft, then raises IsStarred. Deleting
 * removes the draft from the store and from the folder's list. Both run synchronously and return a
 * completed task.
 */
using System.Threading.Tasks;
using LanvaNo.Types.LiteDB;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>A draft of a circulation mail, a row of the draft list.</summary>
    public partial class CirculationDraftMessageVM : MessageBaseVM
    {
        private readonly CirculationFolderVM folderVM;

        public CirculationDraftMessageVM(CirculationFolderVM folderVM, CirculationDraftMessage draft)
        {
            this.folderVM = folderVM;
            Draft = draft;
        }

        public CirculationDraftMessage Draft { get; }

        public string Subject => Draft.Subject;

        public bool IsStarred => Draft.IsStarred;

        public Task SetStarred(bool starred)
        {
            Draft.IsStarred = starred;
            folderVM.Owner.Manager.SaveDraft(Draft);
            RaisePropertyChanged(nameof(IsStarred));
            return Task.CompletedTask;
        }

        /// <summary>Deletes the draft for good.</summary>
        public Task MoveToForeverDelete()
        {
            folderVM.Owner.Manager.DeleteDraft(Draft.Id);
            folderVM.DraftMessageMgr.Messages.Remove(this);
            // Keeps the list's paging total in step with the row just removed.
            folderVM.DraftMessageMgr.TotalMessageCount--;
            return Task.CompletedTask;
        }
    }
}
