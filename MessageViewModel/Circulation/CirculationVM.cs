using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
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

        /// <summary>Lists the focused folder's circulations and drafts again, as the filter's search asks.</summary>
        public Task LoadCirculationMessages(bool keepSelection, bool reload) => SetFocusedFolderVM(FocusedFolderVM);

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
