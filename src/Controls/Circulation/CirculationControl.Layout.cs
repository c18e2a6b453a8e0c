using System.Windows;
using System.Windows.Controls;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Circulation;

namespace LanvaNo.Controls.Circulation;

public partial class CirculationControl
{
    /// <summary>Shows the draft that the draft list selected in the draft tab (in place of the list, in the Single layout).</summary>
    private void CdmlcDraftMailList_MailItemSelected(object sender, CirculationDraftMessageVM messageVM)
    {
        if (ViewModel.FocusedFolderVM != null)
            ViewModel.FocusedFolderVM.SelectedMessageVM = messageVM;
        if (messageVM == null)
            return;
        mivcDraftView.Show(messageVM);
        ShowTab(tiDraft);
    }

    /// <summary>In the Single layout the tabs' Back button gives the list its place again.</summary>
    private void SbBack_Click(object sender, RoutedEventArgs e) => HandleBackButton();

    /// <summary>The tree picked another folder: its list shows, and the tabs go back to the logo.</summary>
    public void SetCirculationDocumentList()
    {
        tcTab.SelectedItem = tiLogo;
        HandleBackButton();
    }

    /// <summary>Selects the tab; in the Single layout the tabs take the list's place.</summary>
    private void ShowTab(DevExpress.Xpf.Core.DXTabItem tab)
    {
        tcTab.SelectedItem = tab;
        if (currentLayoutOption == LayoutOption.Single)
        {
            gCirculationListLayout.Visibility = Visibility.Collapsed;
            gTab.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Places the list and the tabs as the chosen layout says: side by side (Split_Vertical, as the
    /// XAML has them), the tabs below the list (Split_Horizontal), or the list alone, which the
    /// tabs replace while an item is open (Single); then gives the list its kept length.
    /// </summary>
    private void SetAutomaticGridLength(LayoutOption option)
    {
        currentLayoutOption = option;
        cdmlcDraftMailList.MessageLayoutOption = option;
        grid.ColumnDefinitions.Clear();
        grid.RowDefinitions.Clear();
        bool single = option == LayoutOption.Single;
        bool below = option == LayoutOption.Split_Horizontal;
        gSplitter.Visibility = single ? Visibility.Collapsed : Visibility.Visible;
        gCirculationListLayout.Visibility = Visibility.Visible;
        gTab.Visibility = single ? Visibility.Collapsed : Visibility.Visible;
        sbBack.Visibility = single ? Visibility.Visible : Visibility.Collapsed;
        SetGridCell(bCirculationList, 0, 0);
        if (single)
        {
            SetGridCell(gTab, 0, 0);
            return;
        }
        for (int i = 0; i < 3; i++)
        {
            var length = i == 1 ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
            if (below)
                grid.RowDefinitions.Add(new RowDefinition { Height = length, Name = i == 0 ? "CirculationRowDefinition" : "" });
            else
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = length, Name = i == 0 ? "CirculationColumnDefinition" : "" });
        }
        SetGridCell(gSplitter, below ? 1 : 0, below ? 0 : 1);
        SetGridCell(gTab, below ? 2 : 0, below ? 0 : 2);
        gSplitter.Width = below ? double.NaN : 5;
        gSplitter.Height = below ? 5 : double.NaN;
        gSplitter.ResizeDirection = below ? GridResizeDirection.Rows : GridResizeDirection.Columns;
        LoadGridLength();
    }
}
