/*
 * Handles this MainWindow's closing, its side tab buttons and the sign-in dialogs. Each navigation
 * button is paired with a tab item. A click checks that button, unchecks the others, and then
 * either selects the paired tab or, for SbVessel and SbMailAnalyzer, calls a dedicated open
 * method. Sign-in, user information and re-sign-in dialogs are shown modally over this window.
 * When a re-sign-in is cancelled, the window closes, and Window_Closed decides how the program
 * continues from the sign-out and tray-quit flags.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Controls.BackgroundTask;
using LanvaNo.ViewModel;

namespace LanvaNo.Windows;

public partial class MainWindow : BaseWindow
{
    private SignInVM SignInVM => viewModel.SignInVM;

    private void Window_Closed(object sender, EventArgs e)
    {
        // The flag is set before disposing the view model and saving the layout, so handlers that
        // run during teardown can see that the window is already closed.
        isClosed = true;
        viewModel.Dispose();
        SaveLayout();
        // After a sign-out the program goes back to the sign-in window (App).
        if (isSignOutClosing)
        {
            return;
        }
        // After a quit from the tray, the whole process is ended with exit code -1 instead of a
        // normal shutdown. The exit is queued at Render priority so that pending work at higher
        // priority runs first.
        if (isTrayQuit)
        {
            Dispatcher.BeginInvoke((Action)(() => Environment.Exit(-1)), DispatcherPriority.Render);
            return;
        }
        WindowsStore.Shutdown();
    }

    private void SaveLayout()
    {
        mailControl.SaveLayout();
    }

    private void UIOptionManager_NotificationDurationSecondsChanged(object sender, int durationSeconds)
    {
        NotificationService.CustomNotificationDuration = TimeSpan.FromSeconds(durationSeconds);
    }

    private async void TcMain_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
    {
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Escape on the TiVesselManager tab reopens sign-in fixed to the current user. Marking the
        // key handled stops it from being processed further.
        if (e.Key == Key.Escape && TcMain.SelectedItem == TiVesselManager)
        {
            SignInAgain(fixedUserId: SignInVM.CurrentSignInModel.UserId);
            e.Handled = true;
        }
    }

    private async void SbOption_Click(object sender, RoutedEventArgs e)
    {
        // Clicks are ignored while the loading splash from ExecuteWithLoadingDecorator is showing.
        if (ldLoading.IsSplashScreenShown == true)
        {
            return;
        }

        await OptionWindow.ShowDialog(viewModel.MailVM, viewModel.MailVM.ActiveAccount, this);
    }

    private void SbButton_Click(object sender, RoutedEventArgs e)
    {
        // Any sender that is not a SimpleButton throws InvalidCastException here.
        var button = (SimpleButton)sender;

        // The check state is updated before branching, so SbVessel and SbMailAnalyzer also become
        // the only checked button.
        CheckTabButton(button);

        if (ReferenceEquals(button, SbVessel))
        {
            OpenVesselManager();
            return;
        }

        if (ReferenceEquals(button, SbMailAnalyzer))
        {
            OpenMailAnalyzer();
            return;
        }

        // First throws InvalidOperationException if the button is not in the pair table.
        // SbMailAnalyzer appears twice in the table, but it never gets here because it returns
        // earlier.
        TcMain.SelectedItem = GetButtonTabs().First(x => ReferenceEquals(x.Item1, button)).Item2;

        if (ReferenceEquals(button, SbMail))
        {
            RefreshMailView();
        }
    }

    private void CheckTabButton(SimpleButton button)
    {
        // Exactly the given button ends up checked. SbMailAnalyzer's two table entries both get
        // the same value.
        foreach (var buttonTab in GetButtonTabs())
        {
            buttonTab.Item1.IsChecked = ReferenceEquals(button, buttonTab.Item1);
        }
    }

    private void CheckTabButtonOf(object tabItem)
    {
        // TiMailAnalyzer and TiMmaPromotion both map to SbMailAnalyzer. A tab that is not in the
        // table throws InvalidOperationException.
        CheckTabButton(GetButtonTabs().First(x => ReferenceEquals(x.Item2, tabItem)).Item1);
    }

    private (SimpleButton, DXTabItem)[] GetButtonTabs()
    {
        // A new array is built on each call. The lookups above search it in order and take the
        // first match.
        return new[] { (SbMail, TiMail), (SbSchedule, TiSchedule), (SbContact, TiContact), (SbCard, TiCardManager), (SbVessel, TiVesselManager), (SbMailAnalyzer, TiMailAnalyzer), (SbMailAnalyzer, TiMmaPromotion), (SbProject, TiProject), (SbCirculation, TiCirculation) };
    }

    public void ShowMailTab()
    {
        // Each Show method routes through the click handler, so check state and the special vessel
        // and analyzer handling match a real click.
        SbButton_Click(SbMail, new RoutedEventArgs());
    }
    
    public void ShowScheduleTab()
    {
        SbButton_Click(SbSchedule, new RoutedEventArgs());
    }
    
    public void ShowContactTab()
    {
        SbButton_Click(SbContact, new RoutedEventArgs());
    }
    
    public void ShowCardManagerTab()
    {
        SbButton_Click(SbCard, new RoutedEventArgs());
    }
    
    public void ShowVesselTab()
    {
        SbButton_Click(SbVessel, new RoutedEventArgs());
    }
    
    public void ShowMmaTab()
    {
        SbButton_Click(SbMailAnalyzer, new RoutedEventArgs());
    }

    public static MainWindow GetCurrentWindow()
    {
        // Returns null when no MainWindow instance is open.
        return GetInstances().OfType<MainWindow>().FirstOrDefault();
    }

    public BackgroundTaskMinimizedControl GetBackgroundTaskMinimizedControl()
    {
        return mailControl.GetBackgroundTaskMinimizedControl();
    }

    private void WndWindow_LocationChanged(object sender, EventArgs e)
    {
        SignInWindow.RelocationWindow(this);
    }

    public bool ShowSignInWindow(WindowPosition windowPosition = null, string fixedUserId = null)
    {
        var viewModel1 = viewModel.SignInVM;
        var position = windowPosition ?? this.GetWindowPosition();

        // A dialog closed without a true result, whether false or null, counts as not signed in.
        bool? result = new SignInWindow(viewModel1, position, fixedUserId).ShowDialog();

        return result == true;
    }

    private void SbHelp_Click(object sender, RoutedEventArgs e)
    {
        var position = this.GetWindowPosition(WindowStartupLocation.CenterOwner);

        new HelpWindow(position).ShowDialog();
    }

    private void SbSign_Click(object sender, RoutedEventArgs e)
    {
        if (viewModel.SignInVM.IsSignedIn)
        {
            ShowUserInformationWindow();
        }
        else
        {
            ShowSignInWindow();
        }
    }

    private void ShowUserInformationWindow()
    {
        var window = new UserInformationWindow(viewModel.SignInVM, this.GetWindowPosition());

        bool? result = window.ShowDialog();
        // A true result from the user information window is a sign-out.
        if (result == true)
        {
            CloseForSignOut();
        }
    }

    private void SignInVM_SignedOutWithSessionError(object sender, SignedOutWithSessionErrorEventArgs e)
    {
        // The user id is read first, so the re-sign-in below is fixed to the same user.
        var userId = viewModel.SignInVM.GetLoggedInUserId();

        // The view switches to the mail tab before the error is shown and mail work is stopped.
        TcMain.SelectedItem = TiMail;

        MessageDialog.Show(e.FirstHtmlDecode(), this, MessageDialogType.Error);

        mailControl.StopMailTask();
        
        SignInAgain(userId);
    }

    private void SignInAgain(string fixedUserId)
    {
        var viewModel1 = viewModel;

        viewModel1.ClearLastLoginInformation();

        if (ShowSignInWindow(this.GetWindowPosition(WindowStartupLocation.CenterOwner), fixedUserId))
        {
            // On success the view model is refreshed. On cancel the window closes.
            viewModel.RefreshAfterSignIn();
            return;
        }
        Close();
    }

    private void SignInVM_SignedIn(object sender, EventArgs e)
    {
        // If the analyzer button was checked when sign-in finished, its click is replayed so
        // OpenMailAnalyzer runs again for the new session.
        if (SbMailAnalyzer.IsChecked == true)
        {
            SbButton_Click(SbMailAnalyzer, new RoutedEventArgs());
        }
    }

    private void ExecuteWithLoadingDecorator(Action action)
    {
        ldLoading.IsSplashScreenShown = true;
        try
        {
            // The finally block hides the splash even if the action throws. A null action only
            // toggles the splash.
            action?.Invoke();
        }
        finally
        {
            ldLoading.IsSplashScreenShown = false;
        }
    }

    private void SbServerInformation_Click(object sender, RoutedEventArgs e)
    {
        // An already open ServerInformationWindow is reused. The owner is set only when a new one
        // is created.
        var window = GetInstances().OfType<ServerInformationWindow>().FirstOrDefault();
        if (window == null)
        {
            window = new ServerInformationWindow();
            window.SetOwnerWindowHandle(this);
        }
        window.ShowModal();
    }

    public bool TrySignIn(WindowPosition windowPosition = null)
    {
        // && binds tighter than ||. A user who has signed in before but is now signed out gets
        // false with no dialog. Only someone who has never signed in is prompted.
        return viewModel.SignInVM.IsSignedIn || !viewModel.SignInVM.IsEverSignedIn && ShowSignInWindow(windowPosition);
    }
}
