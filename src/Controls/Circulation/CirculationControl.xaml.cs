/*
 * Hosts the circulation screen, where a list area and a tabbed detail area sit in a grid divided
 * by a splitter. The splitter's size is saved on every resize and drag and restored on load. Which
 * definition is saved depends on the layout: the first column for vertical or unset layout, the
 * first row for horizontal, and none otherwise. In single layout the back action swaps the tab
 * area back to the list. The buttons, double-clicks and filter searches open send windows or
 * reload messages through the view model held in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.Windows.Mail;
using LanvaNo.Types.Option;
using LanvaNo.Controls;
using System.Linq;
using Mail = LanvaNo.Controls.Mail;

namespace LanvaNo.Controls.Circulation;

public partial class CirculationControl : UserControl
{
    /// <summary>
    /// A direct cast throws if DataContext is not a CirculationVM, whereas SbMakeCirculation_Click
    /// tests the type with a pattern instead.
    /// </summary>
    private CirculationVM ViewModel => (CirculationVM)DataContext;
    /// <summary>
    /// Null is handled like Split_Vertical when splitter sizes are loaded and saved.
    /// </summary>
    private LayoutOption? currentLayoutOption = null;

    public CirculationControl()
    {
        InitializeComponent();
        // Each layout option the app controller raises is handed to SetAutomaticGridLength.
        AppManager.AppController.LayoutOptionSelected += (s, e) => SetAutomaticGridLength(e);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Restores the stored splitter size once the control is part of the visual tree.
        if (IsLoaded)
            LoadGridLength();
    }

    private void LoadGridLength()
    {
        // Single layout and any other value match no case, so no size is loaded.
        switch (currentLayoutOption)
        {
            case null:
            case LayoutOption.Split_Vertical:
                var columnDefinition = grid.ColumnDefinitions.FirstOrDefault();
                if (columnDefinition != null)
                    columnDefinition.LoadLength(columnDefinition.Name);
                break;
            case LayoutOption.Split_Horizontal:
                var rowDefinition = grid.RowDefinitions.FirstOrDefault();
                if (rowDefinition != null)
                    rowDefinition.LoadLength(rowDefinition.Name);
                break;
        }
    }

    private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // XButton1 is the mouse's side back button, so it acts like the view's backward button.
        if (e.ChangedButton == MouseButton.XButton1)
            HandleBackButton();
    }

    public void HandleBackButton()
    {
        LayoutOption? option = currentLayoutOption;
        // In split layouts this does nothing; only single layout swaps the tab area back to the
        // list.
        if (option != LayoutOption.Single) return;

        gCirculationListLayout.Visibility = Visibility.Visible;
        gTab.Visibility = Visibility.Collapsed;
    }

    private void CirculationItemListControl_FocusedRowChanged(object sender, FocusedRowHandleChangedEventArgs e)
    {
        // The member list summary is refreshed on every focus change, even when the row is not a
        // circulation item.
        cmlcMemberList.MemberList_GetSummarySource();
        // The picked circulation is shown in its tab, as a picked draft is in the draft tab.
        if (e.RowData.Row is CirculationItemVM)
            ShowTab(tiCirculation);
    }

    private async void SbMakeCirculation_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not CirculationVM vm)
            return;

        var window = this.GetWin();
        // Without a mail account to send from, the user is told so and no window opens.
        if (!await Mail.MailUtil.CanSendMailwithSyncDelete(window))
            return;
        var accounts = MailAccountHelper.GetAccounts(window);
        var account = MailAccountHelper.GetDefaultAccount(window, null);
        // With no folder focused the circulation is written under the base folder, as the address
        // book's new circulation is.
        var gcf = (vm.SelectedFolderVM ?? vm.BaseFolderVM)?.Folder;
        // folderId stays null when neither folder is set, and the send window receives null.
        int? folderId = gcf?.id;

        var result = await MailUtils.ShowSendWindow(accounts, account, window, folderId);
        // Brings the returned send window to the front.
        result.Activate();
    }

    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e) => SaveGridLength();

    /// <summary>
    /// Mirrors LoadGridLength and passes the same definition Name, so a saved size is found again
    /// on load.
    /// </summary>
    private void SaveGridLength()
    {
        switch (currentLayoutOption)
        {
            case null:
            case LayoutOption.Split_Vertical:
                var columnDefinition = grid.ColumnDefinitions.FirstOrDefault();
                if (columnDefinition != null)
                    columnDefinition.SaveLength(columnDefinition.Name);
                break;
            case LayoutOption.Split_Horizontal:
                var rowDefinition = grid.RowDefinitions.FirstOrDefault();
                if (rowDefinition != null)
                    rowDefinition.SaveLength(rowDefinition.Name);
                break;
        }
    }

    private void GSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) => SaveGridLength();

    /// <summary>
    /// The model is built from a null first argument and the clicked draft, tied to that draft by
    /// ForCirculationDraft, then shown.
    /// </summary>
    private async void CdmlcDraftMailList_MailItemDoubleClick(object sender, CirculationDraftMessageVM messageVM)
    {
        (await MailSendWindow.MakeCirculationSendWindowModelAsync(null, messageVM, this.GetWin())).ForCirculationDraft(messageVM.Draft).Show();
    }

    private void MivcDraftView_BackwardButtonClick(object sender, EventArgs e) => HandleBackButton();

    private async void MfleFilter_Search(object sender, EventArgs e)
    {
        // The exception is caught here because an async void handler has no caller that could
        // catch it.
        try
        {
            await LoadDraftMessage();
        }
        catch (Exception ex)
        {
            MessageBoxUtils.ShowIntegratedErrorMessageBox(this, ex);
        }
    }

    private async Task LoadDraftMessage()
    {
        await ViewModel.LoadCirculationMessages(false, true);

        var selectedFolderVM = ViewModel.SelectedFolderVM;
        var dMessageVM = selectedFolderVM?.SelectedMessageVM;
        // With no folder or no selected message, the tab falls back to the logo page so that no
        // stale message stays shown.
        if (dMessageVM == null)
            tcTab.SelectedItem = tiLogo;
    }

    private void CdmlcDraftMailList_LayoutOptionSelected(object sender, LayoutOption option) =>
        AppManager.SetLayoutOption(option);

    public void RefreshSelectedMessage()
    {
        // The draft view takes precedence: while it is visible, the member list is not refreshed.
        if (mivcDraftView.IsVisible)
        {
            mivcDraftView.HandleLayoutOptionSelected();
            return;
        }

        if (cmlcMemberList.IsVisible)
            cmlcMemberList.HandleLayoutOptionSelected();
    }

    /// <summary>
    /// Sets both grid attached properties of the element in one call.
    /// </summary>
    internal static void SetGridCell(UIElement element, int row, int column)
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
    }

}
