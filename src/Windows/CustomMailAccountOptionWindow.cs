/*
 * Backs a dialog where a mail account's custom server options are read and changed through named
 * API requests from the window's page. The constructor builds a view model from the window's mail
 * state and the given account. HandleApiRequest sends "GetCustomOption" and "ApplyCustomOption" to
 * private handlers and passes any other name to the base class. A read copies the view model into
 * a transfer object whose enum fields are names. An apply parses those names back into the
 * integers stored on each MailServer, starts registration and closes the dialog.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Mail;
using LanvaNo.WindowServices;
using Jaldevo.StringResource;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

#nullable disable
namespace LanvaNo.Windows
{
  public partial class CustomMailAccountOptionWindow : MailAccountRegisterAppWindow
  {
    public CustomMailAccountOptionWindow(MailAccount account)
      : base(T.implicitOptions)
    {
      this.viewModel = CustomMailAccountOptionVM.Create(this.mail, account);
      this.RegisterService<CustomMailAccountOptionWindowService>(new CustomMailAccountOptionWindowService(this));
    }

    public override Task<ApiResult> HandleApiRequest(ApiParams param)
    {
      // Both handlers run through AppGlobal at Normal dispatcher priority, and their result is
      // wrapped in an already completed task.
      if (param.ApiName == nameof (GetCustomOption))
        return Task.FromResult<ApiResult>(((IAppWindow) this).AppGlobal((Func<ApiResult>) (() => this.GetCustomOption()), System.Windows.Threading.DispatcherPriority.Normal));
      if (param.ApiName == "ApplyCustomOption")
        return Task.FromResult<ApiResult>(((IAppWindow) this).AppGlobal((Func<ApiResult>) (() => this.ApplyCustomOption(param)), System.Windows.Threading.DispatcherPriority.Normal));
      return base.HandleApiRequest(param);
    }

    private ApiResult GetCustomOption()
    {
      this.viewModel.Sync();
      return ApiResult.Create(CustomMailAccountOptionWindow.CustomOptionObj.From(this.viewModel));
    }

    private ApiResult ApplyCustomOption(ApiParams param)
    {
      CustomMailAccountOptionWindow.ApplyCustomOptionRequestObj customOptionRequestObj = param.CreateRequestObject<CustomMailAccountOptionWindow.ApplyCustomOptionRequestObj>();
      customOptionRequestObj.ApplyTo(this.viewModel);
      // RegisterAsync is started but not awaited, so DialogResult is set and success returned
      // without waiting for registration to end.
      this.viewModel.RegisterAsync();
      // In WPF, setting DialogResult closes a window opened with ShowDialog and makes that call
      // return true.
      this.DialogResult = new bool?(true);
      return ApiResult.Create();
    }

    private partial class CustomOptionObj
    {
      public static CustomMailAccountOptionWindow.CustomOptionObj From(CustomMailAccountOptionVM viewModel)
      {
        return new CustomMailAccountOptionWindow.CustomOptionObj()
        {
          UseCustomOption = viewModel.UseCustomOption,
          IncomingServer = CustomMailAccountOptionWindow.CustomServerObj.From((MailServer) viewModel.IncomingServer),
          OutgoingServer = CustomMailAccountOptionWindow.CustomServerObj.From((MailServer) viewModel.OutgoingServer),
          UseCustomAccount = viewModel.OutgoingServer.UseCustomAccount,
          CustomAccountId = viewModel.OutgoingServer.CustomAccountId,
          CustomAccountPassword = viewModel.CustomAccountPassword,
          IsPasswordRecoveryNeeded = viewModel.IsPasswordRecoveryNeeded,
          SslProtocols = System.Enum.GetNames(typeof (MailSslProtocol)).ToList<string>(),
          SslModes = System.Enum.GetNames(typeof (MailSslMode)).ToList<string>(),
          AuthenticationMethods = System.Enum.GetNames(typeof (MailAuthenticationMethods)).ToList<string>()
        };
      }
    }

    private partial class ApplyCustomOptionRequestObj
    {
      /// <summary>
      /// Mirrors CustomOptionObj.From field for field, except IsPasswordRecoveryNeeded and the
      /// three name lists, which are never written back.
      /// </summary>
      public void ApplyTo(CustomMailAccountOptionVM viewModel)
      {
        viewModel.UseCustomOption = this.UseCustomOption;
        this.IncomingServer.ApplyTo((MailServer) viewModel.IncomingServer);
        this.OutgoingServer.ApplyTo((MailServer) viewModel.OutgoingServer);
        viewModel.OutgoingServer.UseCustomAccount = this.UseCustomAccount;
        viewModel.OutgoingServer.CustomAccountId = this.CustomAccountId;
        viewModel.CustomAccountPassword = this.CustomAccountPassword;
      }
    }

    private partial class CustomServerObj
    {
      public static CustomMailAccountOptionWindow.CustomServerObj From(MailServer server)
      {
        return new CustomMailAccountOptionWindow.CustomServerObj()
        {
          SslProtocol = ((MailSslProtocol) server.CustomSslProtocol).ToString(),
          SslMode = ((MailSslMode) server.CustomSslMode).ToString(),
          AuthenticationMethods = ((MailAuthenticationMethods) server.CustomAuthenticationMethods).ToString()
        };
      }

      public void ApplyTo(MailServer server)
      {
        // Enum.Parse turns the page's text back into the member's integer and also accepts numeric
        // text. A null or unknown name throws, and fields assigned before the failing one keep
        // their new values.
        server.CustomSslProtocol = (int) System.Enum.Parse(typeof (MailSslProtocol), this.SslProtocol);
        server.CustomSslMode = (int) System.Enum.Parse(typeof (MailSslMode), this.SslMode);
        server.CustomAuthenticationMethods = (int) System.Enum.Parse(typeof (MailAuthenticationMethods), this.AuthenticationMethods);
      }
    }
  }
}
