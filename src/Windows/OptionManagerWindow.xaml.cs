/*
 * Hosts the options dialog page and controls when it opens. The static ShowDialog lets only one
 * opening run at a time, waits for the mail state to have an online account and then shows the
 * window modally. DialogUrl passes the start-up state to the page as a query string. Once the
 * dialog is open, page API requests go to a handler object, and registration progress is broadcast
 * back as named events.
 */
using Jaldevo.App.Web;
using LanvaNo.Helpers;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using LanvaNo.WindowServices;
using Jaldevo.StringResource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;


namespace LanvaNo.Windows
{
  public partial class OptionManagerWindow : ApiWindowBase
  {
    protected override string DialogUrl
    {
      get
      {
        Dictionary<string, string> query = new Dictionary<string, string>()
        {
          {
            nameof (isWelcomeOrFirstLogin),
            this.isWelcomeOrFirstLogin ? "true" : "false"
          },
          {
            nameof (initialPage),
            this.initialPage.ToString()
          }
        };
        // The account id is added only when it is set, so the query carries either two keys or
        // three.
        if (this.initialAccountSid != null)
          query.Add(nameof (initialAccountSid), this.initialAccountSid);
        return QueryStringHelper.Create(query);
      }
    }
    
    public static async Task ShowDialog(MailVM mailVM, MailAccountVM accountVM, Window owner, OptionPage page = OptionPage.GeneralDisplay)
    {
      // A static flag drops any call made while another is still waiting or showing the dialog;
      // the finally block clears it even when waiting or showing throws.
      if (OptionManagerWindow.isLoading)
        return;
      OptionManagerWindow.isLoading = true;
      try
      {
        // Waits until the mail state has an online account, checking every 100 ms; the loop also
        // exits if the owner is a main window that has been closed.
        await WindowTaskRunner2.RunAsync(owner, (Func<Task>) (async () =>
        {
          while (!mailVM.HasOnlineAccount && !IsOwnerMainWindowClosed())
            await Task.Delay(100);
        }), null);
        // The dialog opens only when the owner is not a main window that has been closed.
        if (!IsOwnerMainWindowClosed())
          new OptionManagerWindow(mailVM, accountVM, owner, page).ShowDialog();
      }
      finally
      {
        OptionManagerWindow.isLoading = false;
      }

      bool IsOwnerMainWindowClosed()
      {
        // Owners that are not a MainWindow count as never closed, so for them only the
        // online-account check ends the wait.
        MainWindow mainWindow = owner as MainWindow;
        if (mainWindow != null)
          return mainWindow.IsClosed;
        return false;
      }
    }

    internal void ReportMailAccountRegistrationProgress(bool visible)
    {
      // A closed window broadcasts nothing; otherwise visible true sends RegistrationStarted and
      // false sends RegistrationFinished.
      if (((AppWindowBase) this).IsClosed)
        return;
        ((IAppWindow) this).AppBroadcast((ApiParamsData) new ApiParams(!visible ? "MailAccountRegistration.RegistrationFinished" : "MailAccountRegistration.RegistrationStarted"));
    }

    public override Task<ApiResult> HandleApiRequest(ApiParams param)
    {
      return this.handler.Receive(param);
    }

    private void WindowSizeChanged(object sender, SizeChangedEventArgs args)
    {
      ClientWindow.AppAdapterForWindowEvents.SetMinMaximizeBoundsMarginIfMaximized(this);
    }
  }
}
