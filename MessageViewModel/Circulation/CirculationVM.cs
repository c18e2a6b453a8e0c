using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Bridge;

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>
    /// The circulation tab: the folder tree, the focused folder with its circulations and drafts.
    /// </summary>
    public class CirculationVM : ViewModelBase
    {
        private CirculationFolderVM focusedFolderVM;
        private bool isLoadingCirculation;
        private bool isCirculationLoadingFailed;
        private Exception circulationLoadingError;

        public CirculationVM(CirculationManager manager, MailCirculationManager mail)
        {
            Manager = manager;
            Mail = mail;
            Load();
        }

        public CirculationManager Manager { get; }

        public MailCirculationManager Mail { get; }

        /// <summary>Every folder of the tree; the tree nests them by FieldKey and ParentFieldKey.</summary>
        public ObservableCollection<CirculationFolderVM> TreeViewItemsSource { get; } = new ObservableCollection<CirculationFolderVM>();

        public CirculationFolderVM BaseFolderVM => TreeViewItemsSource.FirstOrDefault(f => f.IsBaseFolder);

        public CirculationFolderVM FocusedFolderVM { get => focusedFolderVM; private set => SetProperty(ref focusedFolderVM, value); }

        public CirculationFolderVM SelectedFolderVM => FocusedFolderVM;

        public bool IsLoadingCirculation { get => isLoadingCirculation; set => SetProperty(ref isLoadingCirculation, value); }

        public bool IsCirculationLoadingFailed { get => isCirculationLoadingFailed; set => SetProperty(ref isCirculationLoadingFailed, value); }

        public Exception CirculationLoadingError { get => circulationLoadingError; set => SetProperty(ref circulationLoadingError, value); }

        /// <summary>Builds the tree from the store, parents before their sub-folders.</summary>
        public void Load()
        {
            TreeViewItemsSource.Clear();
            var folders = Manager.Folders.ToList();
            foreach (var folder in folders.Where(f => f.parentId == null))
                AddTree(folder, null, folders);
        }

        private void AddTree(Types.Circulation.CirculationFolder folder, CirculationFolderVM parent, List<Types.Circulation.CirculationFolder> folders)
        {
            var folderVM = new CirculationFolderVM(this, folder, parent);
            TreeViewItemsSource.Add(folderVM);
            foreach (var child in folders.Where(f => f.parentId == folder.id))
                AddTree(child, folderVM, folders);
        }

        /// <summary>Focuses a folder and loads its circulations and drafts.</summary>
        public Task SetFocusedFolderVM(CirculationFolderVM folderVM)
        {
            FocusedFolderVM = folderVM;
            if (folderVM == null)
                return Task.CompletedTask;
            IsLoadingCirculation = true;
            IsCirculationLoadingFailed = false;
            try
            {
                folderVM.Reload();
                folderVM.Node.Status = Types.NodeStatus.None;
            }
            catch (Exception ex)
            {
                folderVM.Node.Status = Types.NodeStatus.LoadFailed;
                CirculationLoadingError = ex;
                IsCirculationLoadingFailed = true;
            }
            finally
            {
                IsLoadingCirculation = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The tab's filter (its filter edit changes it): a circulation or draft is listed when it
        /// holds each keyword (in its sender, recipients, subject or text, or the one the filter
        /// names) and was made within the dates.
        /// </summary>
        public ObservableCollection<MailFilter> Filters { get; } = new ObservableCollection<MailFilter>();

        /// <summary>
        /// Lists the focused folder's circulations and drafts again, those that meet the filter, as
        /// its search asks; with keepSelection a circulation selected before stays selected when it is
        /// listed still. The store is read on each listing, so reload asks for nothing more.
        /// </summary>
        public async Task LoadCirculationMessages(bool keepSelection, bool reload)
        {
            var selectedId = FocusedFolderVM?.SelectedCirculation?.Circulation.Id;
            await SetFocusedFolderVM(FocusedFolderVM);
            if (keepSelection && selectedId != null)
                FocusedFolderVM.SelectedCirculation = FocusedFolderVM.CirculationList.FirstOrDefault(i => i.Circulation.Id == selectedId);
        }

        internal bool Matches(string from, IEnumerable<string> to, string subject, string body, DateTime made)
        {
            foreach (var filter in Filters.Where(f => !string.IsNullOrWhiteSpace(f.Keyword)))
            {
                bool In(string text) => text != null && text.IndexOf(filter.Keyword.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
                bool holds = filter.FilterType switch
                {
                    MailFilterType.From => In(from),
                    MailFilterType.To => to.Any(In),
                    MailFilterType.Subject => In(subject),
                    MailFilterType.Body => In(body),
                    MailFilterType.All => In(from) || to.Any(In) || In(subject) || In(body),
                    MailFilterType.AfterTime => made >= new DateTime(long.Parse(filter.Keyword)),
                    MailFilterType.BeforeTime => made <= new DateTime(long.Parse(filter.Keyword)),
                    _ => true,
                };
                if (!holds)
                    return false;
            }
            return true;
        }

        public void ClearSelectedItems()
        {
            if (FocusedFolderVM != null)
                FocusedFolderVM.SelectedCirculation = null;
        }

        /// <summary>Writes what the tab changed (member order, settings) to the store.</summary>
        public void CommitPendingChanges() => Manager.Save();

        /// <summary>Moves circulations into another folder.</summary>
        public Task MoveCirculationItems(CirculationFolderVM target, List<CirculationItemVM> items)
        {
            foreach (var item in items)
            {
                item.Circulation.FolderId = target.Folder.id;
                FocusedFolderVM?.CirculationList.Remove(item);
            }
            Manager.Save();
            return Task.CompletedTask;
        }

        internal void RemoveFromTree(CirculationFolderVM folderVM)
        {
            foreach (var child in TreeViewItemsSource.Where(f => f.ParentFolderVM == folderVM).ToList())
                RemoveFromTree(child);
            TreeViewItemsSource.Remove(folderVM);
            if (FocusedFolderVM == folderVM)
                FocusedFolderVM = null;
        }
    }
}
