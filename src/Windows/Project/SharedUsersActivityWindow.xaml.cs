using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Windows;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Windows.Project;

/// <summary>
/// The window that shows the activity of the users a project message is shared with.
/// </summary>
public partial class SharedUsersActivityWindow : BaseWindow
{
    // Fields.
    private readonly ProjectMessageVM projectMessageVM;

    // Constructors.
    /// <summary>
    /// Initializes a new instance of the <see cref="SharedUsersActivityWindow"/> class.
    /// </summary>
    /// <param name="projectMessageVM">View model of a project message.</param>
    public SharedUsersActivityWindow(ProjectMessageVM projectMessageVM)
    {
        InitializeComponent();
        this.projectMessageVM = projectMessageVM;
    }

    // Events.
    // The event that occurs when a window content is rendered.
    private async void BaseWindow_ContentRendered(object sender, EventArgs e)
    {
        // Loading after the first render lets the window appear first and the indicator show while
        // data is fetched.
        await LoadActivityList();
    }

    // Close the window.
    private void BaseWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
    }

    // The event that occurs when the mouse button is pressed and then released on hyperlink.
    private async void ReloadHyperlink_Click(object sender, RoutedEventArgs e)
    {
        await LoadActivityList();
    }

    // Methods.
    // Load activity list.
    private async Task LoadActivityList()
    {
        // The grid is hidden behind the busy indicator for the whole load, so a reload click
        // cannot start a second load while one is running.
        ldLoading.IsSplashScreenShown = true;

        try
        {
            // Get data.
            GridControl gridControl = gcGridControl;
            List<ProjectMessageActivity> projectMessageActivities = await projectMessageVM.GetProjectMessageActivitiesAsync();

            // Insert data into the table.
            gridControl.ItemsSource = projectMessageActivities;
            // Hides the error from an earlier failed attempt once a reload succeeds.
            grdError.Visibility = Visibility.Collapsed;
        }
        catch (Exception exc)
        {
            // The overlay covers the grid but leaves its previous rows in place underneath; the
            // reload link calls this method again.
            grdError.Visibility = Visibility.Visible;
            tbErrorMessage.Text = exc.Message;
        }
        finally
        {
            // Cleared on success and failure alike, so a thrown exception never leaves the
            // indicator showing.
            ldLoading.IsSplashScreenShown = false;
        }
    }
}
