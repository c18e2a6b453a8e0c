using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>A folder of an account as the mail analysis folder list shows it, with its sub-folders.</summary>
    public class AnalyzerSettingFolderViewItem
    {
        public AnalyzerSettingFolderViewItem(MailFolderVM folderVM)
        {
            FolderVM = folderVM;
            Children = folderVM.SubFolders.Select(folder => new AnalyzerSettingFolderViewItem(folder)).ToList();
        }

        public MailFolderVM FolderVM { get; }

        public string Name => FolderVM.Name;

        public List<AnalyzerSettingFolderViewItem> Children { get; }
    }

    /// <summary>The folder list of an account on the mail analysis page.</summary>
    public static class MailFolderActions
    {
        /// <summary>Reads the account's folders from its server.</summary>
        public static Task<bool> LoadFoldersAsync(this AnalyzerSettingAccountViewItem accountItem) => accountItem.AccountVM.LoadFoldersAsync();

        /// <summary>The account's top folders, each with its sub-folders.</summary>
        public static List<AnalyzerSettingFolderViewItem> GetEntityFolders(AnalyzerSettingAccountViewItem accountItem)
            => accountItem.AccountVM.SubFolders.Select(folder => new AnalyzerSettingFolderViewItem(folder)).ToList();
    }
}
