/*
 * Shows one folder of the circulation tree, with its circulations and drafts, on top of the
 * owner's manager, which does the storing, and the owner's Matches filter. Circulations and drafts
 * are listed in pages. Each fetch reads the folder's whole filtered list, sets the total from it
 * and appends the slice past what is already listed. Folder edits call the manager first, then
 * update the tree or this view model. CirculationDraftMessageManager holds the listed drafts and
 * their total; draft rows also lower that total when they are deleted.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LanvaNo.Types;
using LanvaNo.Types.Circulation;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.LiteDB;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>
    /// A folder of the circulation tree with its circulations and drafts.
    /// </summary>
    public class CirculationFolderVM : ViewModelBase
    {
        /// <summary>
        /// Page size for LoadMore, and for the first draft fetch in Reload.
        /// </summary>
        private const int PageSize = 50;

        private readonly CirculationVM owner;
        private string title;
        private CirculationItemVM selectedCirculation;
        private int totalCirculationCount;
        private CirculationDraftMessageVM selectedMessageVM;

        public CirculationFolderVM(CirculationVM owner, CirculationFolder folder, CirculationFolderVM parent)
        {
            this.owner = owner;
            Folder = folder;
            ParentFolderVM = parent;
            // Starts from the stored name. ChangeFolderName sets it again after a rename.
            title = folder.name;
        }

        public CirculationFolder Folder { get; }

        /// <summary>
        /// Only MoveTo changes this, so IsDescendantOf follows the new parent.
        /// </summary>
        public CirculationFolderVM ParentFolderVM { get; private set; }

        public int Id => Folder.id;

        public int FieldKey => Folder.id;

        /// <summary>Whether the folder's circulations and drafts could be read (LoadFailed when not).</summary>
        public NodeStatusData Node { get; } = new NodeStatusData();

        /// <summary>
        /// A root folder, whose parentId is null, gets the key 0.
        /// </summary>
        public int ParentFieldKey => Folder.parentId ?? 0;

        /// <summary>The name that the tree shows and edits; ChangeFolderName keeps it.</summary>
        public string Title { get => title; set => SetProperty(ref title, value); }

        public bool IsBaseFolder => Folder.parentId == null;

        public bool IsInactive => false;

        public ObservableCollection<CirculationItemVM> CirculationList { get; } = new ObservableCollection<CirculationItemVM>();

        public int TotalCirculationCount { get => totalCirculationCount; private set => SetProperty(ref totalCirculationCount, value); }

        public CirculationItemVM SelectedCirculation { get => selectedCirculation; set => SetProperty(ref selectedCirculation, value); }

        /// <summary>The draft that the draft list selected, shown beside it.</summary>
        public CirculationDraftMessageVM SelectedMessageVM { get => selectedMessageVM; set => SetProperty(ref selectedMessageVM, value); }

        public CirculationDraftMessageManager DraftMessageMgr { get; } = new CirculationDraftMessageManager();

        internal CirculationVM Owner => owner;

        public bool IsDescendantOf(CirculationFolderVM folderVM)
        {
            // Walks up from the parent, so a folder is never its own descendant, and a root folder
            // answers false. Example: with C under B under A, C.IsDescendantOf(A) checks B, then
            // A, and returns true.
            for (var parent = ParentFolderVM; parent != null; parent = parent.ParentFolderVM)
                if (parent == folderVM)
                    return true;
            return false;
        }

        public Task ChangeFolderName(string name)
        {
            // The manager renames first. If it throws, Title keeps the old name.
            owner.Manager.RenameFolder(Folder.id, name);
            Title = name;
            return Task.CompletedTask;
        }

        public Task<CirculationFolderVM> CreateChildFolder(string name)
        {
            // The new view model wraps the folder the manager created and takes this folder as its
            // parent. It goes into the owner's flat tree source, which places it by its
            // ParentFieldKey.
            var folderVM = new CirculationFolderVM(owner, owner.Manager.CreateFolder(Folder.id, name), this);
            owner.TreeViewItemsSource.Add(folderVM);
            return Task.FromResult(folderVM);
        }

        /// <summary>Deletes a sub-folder with what it holds.</summary>
        public Task DeleteFolder(CirculationFolderVM child)
        {
            owner.Manager.DeleteFolder(child.Folder.id);
            owner.RemoveFromTree(child);
            return Task.CompletedTask;
        }

        public Task MoveTo(CirculationFolderVM target)
        {
            owner.Manager.MoveFolder(Folder.id, target.Folder.id);
            ParentFolderVM = target;
            // ParentFieldKey is computed from Folder.parentId and has no setter, so its change is
            // announced here.
            RaisePropertyChanged(nameof(ParentFieldKey));
            return Task.CompletedTask;
        }

        /// <summary>Lists the folder's first circulations and drafts again.</summary>
        public void Reload()
        {
            // Both lists are cleared first. FetchMoreMessages skips as many drafts as are already
            // listed, so clearing makes both fetches start from the top.
            CirculationList.Clear();
            DraftMessageMgr.Messages.Clear();
            SelectedCirculation = null;
            SelectedMessageVM = null;
            LoadMore(0);
            FetchMoreMessages(PageSize);
        }

        /// <summary>Lists the next circulations from the given position of the folder's list.</summary>
        public Task LoadMore(int offset)
        {
            // Reads and filters the folder's whole list on every call. Matches gets the sender,
            // each member's email and name, the subject, the body and the creation time.
            var circulations = owner.Manager.GetCirculations(Folder.id)
                .Where(c => owner.Matches(c.From, c.Members.SelectMany(m => new[] { m.Email, m.Name }), c.Subject, c.Body, c.Created)).ToList();
            // The total counts every match, not only the listed rows. Example: with 120 matches
            // and offset 100, rows 100 to 119 are added.
            TotalCirculationCount = circulations.Count;
            foreach (var circulation in circulations.Skip(offset).Take(PageSize))
                CirculationList.Add(new CirculationItemVM(this, circulation));
            return Task.CompletedTask;
        }

        public Task SelectCirculation(CirculationItemVM item)
        {
            SelectedCirculation = item;
            return Task.CompletedTask;
        }

        public Task Delete(List<CirculationItemVM> items)
        {
            owner.Manager.DeleteCirculations(items.Select(i => i.Circulation.Id));
            foreach (var item in items)
                CirculationList.Remove(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A new circulation in this folder to the given contacts, sent at once: one mail a member.
        /// </summary>
        public async Task<CirculationItemVM> SendNewCirculationAsync(string from, string subject, string body, IEnumerable<string> attachments, IEnumerable<Contact> members)
        {
            // A null attachment list becomes an empty one.
            var item = new CirculationItemVM(this, new Types.Circulation.Circulation
            {
                FolderId = Folder.id,
                From = from,
                Subject = subject,
                Body = body,
                Attachments = attachments?.ToList() ?? new List<string>(),
                Created = System.DateTime.Now,
            });
            item.AddMembers(members);
            // The row is listed and counted before sending, so it shows while the mails go out.
            CirculationList.Insert(0, item);
            TotalCirculationCount++;
            await item.SendAsync();
            return item;
        }

        /// <summary>Lists the folder's next drafts.</summary>
        public Task FetchMoreMessages(int count)
        {
            // The flag is set and cleared around a fetch that runs synchronously.
            DraftMessageMgr.IsFetchingMessages = true;
            var drafts = owner.Manager.GetDrafts(Folder.id).Where(d => owner.Matches(d.From, d.To, d.Subject, d.Body, d.Saved)).ToList();
            DraftMessageMgr.TotalMessageCount = drafts.Count;
            // Skips what is already listed. Example: with 30 listed, count 50 and 45 matches, 15
            // drafts are added.
            foreach (var draft in drafts.Skip(DraftMessageMgr.MessageCount).Take(count))
                DraftMessageMgr.Messages.Add(new CirculationDraftMessageVM(this, draft));
            DraftMessageMgr.IsFetchingMessages = false;
            return Task.CompletedTask;
        }

        /// <summary>Keeps a circulation mail as a draft of this folder and lists it first.</summary>
        public Task<CirculationDraftMessageVM> KeepDraftAsync(CirculationDraftMessage draft)
        {
            // Folder and save time are set before saving, so the stored draft belongs to this
            // folder.
            draft.FolderId = Folder.id;
            draft.Saved = System.DateTime.Now;
            owner.Manager.SaveDraft(draft);
            // A draft that is already listed by Id loses its old row instead of being listed
            // twice. The total grows only for a new draft.
            var existing = DraftMessageMgr.Messages.FirstOrDefault(m => m.Draft.Id == draft.Id);
            if (existing != null)
                DraftMessageMgr.Messages.Remove(existing);
            else
                DraftMessageMgr.TotalMessageCount++;
            var draftVM = new CirculationDraftMessageVM(this, draft);
            // The kept draft always goes to the top of the list, whatever its place in the store.
            DraftMessageMgr.Messages.Insert(0, draftVM);
            return Task.FromResult(draftVM);
        }
    }

    /// <summary>The drafts of a folder that the draft list shows.</summary>
    public class CirculationDraftMessageManager : ViewModelBase
    {
        private int totalMessageCount;

        /// <summary>How many drafts the folder holds, listed or not; the draft list pages up to it.</summary>
        public int TotalMessageCount { get => totalMessageCount; set => SetProperty(ref totalMessageCount, value); }

        public ObservableCollection<CirculationDraftMessageVM> Messages { get; } = new ObservableCollection<CirculationDraftMessageVM>();

        public int MessageCount => Messages.Count;

        /// <summary>
        /// A plain property, so changing it raises no change notice.
        /// </summary>
        public bool IsFetchingMessages { get; set; }
    }
}
