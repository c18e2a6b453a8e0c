/*
 * Lets the user pick folders of one mail account from a tree and returns them to the caller. The
 * constructor wraps the account in a view item, the ContentRendered handler loads its folders and
 * binds them to the tree, and the OK handler turns the highlighted tree items into SelectedFolders
 * before closing with a true result.
 */
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Windows;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LanvaNo.Dialogs;

public partial class MailAccountFolderListDialog : BaseWindow
{
    #region Properties
    public List<MailFolderVM> SelectedFolders { get; private set; } = new();
    #endregion Properties

    #region Fields
    private AnalyzerSettingAccountViewItem accountItem;
    #endregion Fields

    #region Constructors
    public MailAccountFolderListDialog(MailAccountVM accountVM)
    {
        InitializeComponent();

        accountItem = new AnalyzerSettingAccountViewItem(accountVM);
    }
    #endregion Constructors

    #region OnLoad
    /// <summary>
    /// Loading waits until the window has rendered, so the tree stays empty until LoadFoldersAsync
    /// completes.
    /// </summary>
    private async void BaseWindow_ContentRendered(object sender, System.EventArgs e)
    {
        await accountItem.LoadFoldersAsync();
        tlcFolderTree.ItemsSource = MailFolderActions.GetEntityFolders(accountItem);
    }
    #endregion OnLoad

    #region Events
    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        // The folders picked (highlighted) in the tree are taken.
        SelectedFolders = tlcFolderTree.SelectedItems.Cast<AnalyzerSettingFolderViewItem>().Select(i => i.FolderVM).ToList();
        // No folder picked leaves the dialog open with a warning; DialogResult stays unset.
        if (!SelectedFolders.Any())
        {
            this.ShowMessageBox("MessageBox_DonotSelectedFolders");
            return;
        }

        DialogResult = true;
    }
    #endregion Events

    #region Methods
    /// <summary>
    /// Walks the folder tree depth-first, yielding each item before its Children, so A with child B
    /// and sibling C gives A, B, C.
    /// </summary>
    internal static IEnumerable<AnalyzerSettingFolderViewItem> EnumerateFolderItems(IEnumerable<AnalyzerSettingFolderViewItem> folderItems)
    {
        foreach (var item in folderItems)
        {
            yield return item;

            foreach (var f in EnumerateFolderItems(item.Children))
                yield return f;
        }
    }
    #endregion Methods
}
