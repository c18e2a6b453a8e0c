/*
 * Serves a web-based mail account registration page: each named operation in a request is passed
 * to the registration view model, and a small object is sent back as the result. Run moves each
 * call onto the WPF dispatcher, and RunMethod picks a handler by the operation string. The nested
 * Obj classes shape data in both directions: From builds a result out of view model state, and
 * ApplyTo writes request values into the view model. Operations that finish a page end in
 * AcceptResult, which asks the view model for the next page. The handler-wide token source, the
 * per-refresh token source, the refresh id counter and the option-dialog flag are state shared
 * across requests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Mail.Graph;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows;

public partial class MailAccountRegisterHandler {

    /// <summary>
    /// Compared with the request's App value in MatchesRequestName to decide whether this handler
    /// serves the request.
    /// </summary>
    public const string ApiSource = "MailAccountRegister";

    private readonly MailAccountRegisterVM viewModel;
    private readonly BaseWindow Window;
    /// <summary>
    /// Registration, account creation in manual mode and group mailbox status refresh await this
    /// task before calling the view model, so they cannot run before it finishes.
    /// </summary>
    private readonly Task completed;

    /// <summary>
    /// Set while the account option dialog is open, so a second open request returns an empty
    /// result instead of opening another dialog.
    /// </summary>
    private bool optionWindowOpen;

    /// <summary>
    /// Highest refresh or cancel id seen so far. A refresh request must carry a larger id, so after
    /// id 5 a refresh with id 5 or 4 throws.
    /// </summary>
    private long reloadCheckBase;

    /// <summary>
    /// Source for the server refresh now running, or null when none is running; CancelCurrentTask
    /// cancels it and clears it.
    /// </summary>
    private CancellationTokenSource refreshTokenSource;
    /// <summary>
    /// Cancelled only by Cancel. AcceptResult checks it, the view model's long-running calls
    /// receive its token, and each refresh source is linked to it.
    /// </summary>
    private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

    public MailAccountRegisterHandler(MailAccountRegisterVM viewModel, BaseWindow window, Task completed) {
        this.viewModel = viewModel;
        this.Window = window;
        this.completed = completed;
    }

    public bool MatchesRequestName(ApiParams apiParams) {
        return apiParams.App.ToString() == ApiSource;
    }

    /// <summary>
    /// Dispatcher.Invoke runs the async lambda on the UI thread and returns its task. Continuations
    /// after each await resume through the dispatcher, so view model updates and dialogs happen on
    /// the UI thread.
    /// </summary>
    public Task<ApiResult> Run(ApiParams apiParams) {
        return System.Windows.Application.Current.Dispatcher.Invoke(
            async () => await RunMethod(apiParams), DispatcherPriority.Render);
    }

    /// <summary>
    /// The operation string selects one handler; an unrecognised operation throws a plain
    /// Exception, which fails the request.
    /// </summary>
    private async Task<ApiResult> RunMethod(ApiParams apiParams) {
        switch (apiParams.Operation) {
            case "get_initial_data":
                return GetInitialData();
            case "change_receiving_period":
                return ChangeReceivingPeriod(apiParams);
            case "choose_data_file":
                return ChooseDataFile();
            case "show_use_customer_managed_azure_app":
                return ShowUseCustomerManagedAzureApp();
            case "get_group_mailbox_host_candidates":
                return GetGroupMailboxHostCandidates();
            case "get_group_mailbox_candidates":
                return GetGroupMailboxCandidates();
            case "get_group_mailbox_group_candidates":
                return await GetGroupMailboxGroupCandidates(apiParams);
            case "select_group_mailbox":
                return await SelectGroupMailbox(apiParams);
            case "refresh_group_mailbox_status":
                return await RefreshGroupMailboxStatus();
            case "test_manual_connection":
                return await TestManualConnection();
            case "refresh_manual_servers":
                return await RefreshManualServers(apiParams);
            case "cancel_manual_server_refresh":
                return CancelManualServerRefresh(apiParams);
            case "open_manual_account_option":
                return OpenManualAccountOption(apiParams);
            case "start_manual_account_creating":
                return await StartManualAccountCreating(apiParams);
            case "get_exchange_server_account":
                return GetExchangeServerAccount();
            case "test_exchange_server_connection":
                return await TestExchangeServerConnection(apiParams);
            case "load_mock_settings":
                return await LoadMockSettings(apiParams);
            case "retry_create_account_page":
                return await RetryCreateAccountPage(apiParams);
            case "register":
                return await StartRegistration(apiParams);
            case "create_account_manual_mode":
                return await ExecCreateAccountManualMode(apiParams);
            case "get_shared_mailbox_candidates":
                return GetSharedMailboxCandidates();
            case "select_shared_mailbox":
                return await SelectSharedMailbox(apiParams);
            case "add_shared_mailbox":
                return await AddSharedMailbox(apiParams);
            default:
                throw new Exception();
        }
    }

    /// <summary>
    /// Payload for get_initial_data, sent once so the page can build its first screen.
    /// </summary>
    private class InitialDataObj {
        public string StartPage { get; set; }
        public bool IsReconnectMode { get; set; }
        public string ReconnectEmail { get; set; }
        public List<ReceivingPeriodObj> ReceivingPeriods { get; set; }
        public bool MockEnabled { get; set; }
        public MockAccountObj MockAccount { get; set; }
    }

    private class ReceivingPeriodObj {
        public string Value { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Value is the enum member name, which ChangeReceivingPeriod later parses back. Text comes
        /// from the member's DisplayAttribute Description, so every public static field of the enum
        /// must carry that attribute, or the lookup yields null and reading Description throws.
        /// </summary>
        public static ReceivingPeriodObj From(FieldInfo period) {
            return new ReceivingPeriodObj { 
                Value = period.Name, 
                Text = period.GetCustomAttribute<DisplayAttribute>().Description, 
            };
        }
    }

    private class RegisterPageObj {
        public string Page { get; set; }
        public string ReceivingPeriod { get; set; }
        public string DataFilePath { get; set; }

        /// <summary>
        /// Pairs the page chosen by the view model with the receiving period and data file path, so
        /// the page can refresh those fields after each step.
        /// </summary>
        public static RegisterPageObj From(MailAccountRegisterPage page, MailAccountRegisterVM viewModel) {
            return new RegisterPageObj {
                Page = page.ToString(),
                ReceivingPeriod = viewModel.ReceivingPeriod.ToString(),
                DataFilePath = viewModel.DataFilePath,
            };
        }
    }

    private class MailboxHostObj {
        public string Sid { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Sid is the host key that group and shared mailbox requests send back as HostSid.
        /// </summary>
        public static MailboxHostObj From(MailAccount host) {
            return new MailboxHostObj {
                Sid = host.Sid,
                Email = host.Email,
            };
        }
    }

    private class GroupMailboxObj {
        public List<MailboxHostObj> Hosts { get; set; }
        public string SelectedHostSid { get; set; }
        public List<GroupMailboxCandidateObj> Groups { get; set; }
        public string SelectedGroupId { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// SelectedHostSid and SelectedGroupId are null when nothing is selected, through the
        /// null-conditional access.
        /// </summary>
        public static GroupMailboxObj From(GroupMailboxRegistration groupMailbox) {
            return new GroupMailboxObj {
                Hosts = groupMailbox.HostCandidates
                    .Select(MailboxHostObj.From).ToList(),
                SelectedHostSid = groupMailbox.SelectedHost?.Sid,
                Groups = groupMailbox.Candidates
                    .Select(GroupMailboxCandidateObj.From).ToList(),
                SelectedGroupId = groupMailbox.SelectedGroup?.Id,
                Status = groupMailbox.Status,
            };
        }
    }

    private class GroupMailboxCandidateObj {
        public string Id { get; set; }
        public string DisplayText { get; set; }

        public static GroupMailboxCandidateObj From(GroupMailboxCandidate group) {
            return new GroupMailboxCandidateObj {
                Id = group.Id,
                DisplayText = group.DisplayText,
            };
        }
    }

    /// <summary>
    /// Request shape shared by the group candidate and group select operations; both ids are passed
    /// to GroupMailbox.Select.
    /// </summary>
    private class GroupMailboxRequestObj {
        public string HostSid { get; set; }
        public string GroupId { get; set; }
    }

    private class ManualAccountObj {
        public string Email { get; set; }
        public bool HasSavedPassword { get; set; }
        public string ServerType { get; set; }
        public List<string> AvailableServerTypes { get; set; }
        public ManualServerObj IncomingServer { get; set; }
        public ManualServerObj OutgoingServer { get; set; }

        /// <summary>
        /// Sends only HasSavedPassword, never the password text; the server type list is turned
        /// into names the page can return in ServerType.
        /// </summary>
        public static ManualAccountObj From(MailAccountRegisterVM viewModel) {
            var account = viewModel.ManualAccount;
            return new ManualAccountObj {
                Email = account.Email,
                HasSavedPassword = viewModel.HasSavedManualPassword,
                ServerType = account.ServerType.ToString(),
                AvailableServerTypes = viewModel.AvailableManualServerTypes
                    .Select(type => type.ToString()).ToList(),
                IncomingServer = ManualServerObj.From(account.IncomingServer),
                OutgoingServer = ManualServerObj.From(account.OutgoingServer),
            };
        }
    }

    /// <summary>
    /// Id orders refresh requests against reloadCheckBase, so a slower, older request cannot
    /// replace a newer one.
    /// </summary>
    private class ManualServerRefreshRequestObj {
        public long Id { get; set; }
        public ManualAccountRequestObj Account { get; set; }
    }

    private class ManualAccountRequestObj {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ServerType { get; set; }
        public ManualServerObj IncomingServer { get; set; }
        public ManualServerObj OutgoingServer { get; set; }

        /// <summary>
        /// Enum.Parse throws when ServerType is null or not a MailServerType name. IncomingServer
        /// and OutgoingServer must be present. A null Password leaves any saved password as it is.
        /// </summary>
        public void ApplyTo(MailAccountRegisterVM viewModel) {
            var account = viewModel.ManualAccount;
            account.Email = this.Email;
            account.ServerType = (MailServerType)Enum.Parse(typeof(MailServerType), ServerType);
            this.IncomingServer.ApplyTo(account.IncomingServer);
            this.OutgoingServer.ApplyTo(account.OutgoingServer);
            if (Password != null) {
                viewModel.SetManualPassword(Password);
            }
        }
    }

    private class ExchangeServerAccountObj {
        public string Email { get; set; }
        public string EwsUrl { get; set; }
        public string EwsUserName { get; set; }

        public static ExchangeServerAccountObj From(MailAccountRegisterVM viewModel) {
            return new ExchangeServerAccountObj {
                Email = viewModel.ManualAccount.Email,
                EwsUrl = viewModel.ManualEwsUrl,
                EwsUserName = viewModel.ManualEwsUserName,
            };
        }
    }

    private class TestExchangeServerRequestObj {
        public string Email { get; set; }
        public string Password { get; set; }
        public string EwsUrl { get; set; }
        public string EwsUserName { get; set; }

        /// <summary>
        /// Unlike the manual account request, the password is passed on even when null.
        /// </summary>
        public void ApplyTo(MailAccountRegisterVM viewModel) {
            viewModel.ManualAccount.Email = this.Email;
            viewModel.ManualEwsUrl = this.EwsUrl;
            viewModel.ManualEwsUserName = this.EwsUserName;
            viewModel.SetManualPassword(Password);
        }
    }

    private class ManualServerObj {
        public string Server { get; set; }
        public int Port { get; set; }
        public bool IsSslConnection { get; set; }
        public bool UseStartTlsIfSupported { get; set; }

        /// <summary>
        /// Copies the four server settings; ApplyTo copies the same four back onto an existing
        /// MailServer.
        /// </summary>
        public static ManualServerObj From(MailServer server) {
            return new ManualServerObj {
                Server = server.Server,
                Port = server.Port,
                IsSslConnection = server.IsSslConnection,
                UseStartTlsIfSupported = server.UseStartTlsIfSupported,
            };
        }

        public void ApplyTo(MailServer server) {
            server.Server = Server;
            server.Port = Port;
            server.IsSslConnection = IsSslConnection;
            server.UseStartTlsIfSupported = UseStartTlsIfSupported;
        }
    }

    private class MockAccountObj {
        public int SourceCount { get; set; }
        public int MailCount { get; set; }

        /// <summary>
        /// Carries only the two counts that LoadMockSettings needs.
        /// </summary>
        public static MockAccountObj From(MailAccountRegisterVM viewModel) {
            return new MockAccountObj {
                SourceCount = viewModel.SourceCount,
                MailCount = viewModel.MailCount,
            };
        }

        public void ApplyTo(MailAccountRegisterVM viewModel) {
            viewModel.SourceCount = SourceCount;
            viewModel.MailCount = MailCount;
        }
    }

    private class SharedMailboxObj {
        public List<MailboxHostObj> Hosts { get; set; }
        public string SelectedHostSid { get; set; }

        /// <summary>
        /// Only hosts and the selected host are returned; the shared mailbox address is not echoed
        /// back.
        /// </summary>
        public static SharedMailboxObj From(MailAccountRegisterVM viewModel) {
            return new SharedMailboxObj {
                Hosts = viewModel.SharedMailboxHostCandidates
                    .Select(MailboxHostObj.From).ToList(),
                SelectedHostSid = viewModel.SelectedSharedMailboxHost?.Sid,
            };
        }
    }

    private class SharedMailboxRequestObj {
        public string HostSid { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// ReceivingPeriods has one entry for each public static field of MailReceivingPeriod, that is,
    /// for each enum member. MockAccount is filled even when mock mode is off.
    /// </summary>
    private ApiResult GetInitialData() {
        var result = new InitialDataObj {
            StartPage = viewModel.Page.ToString(),
            IsReconnectMode = viewModel.IsReconnectMode,
            ReconnectEmail = viewModel.ReconnectAccount?.Email,
            ReceivingPeriods = typeof(MailReceivingPeriod)
                .GetFields(BindingFlags.Static | BindingFlags.Public)
                .Select(ReceivingPeriodObj.From).ToList(),
            MockEnabled = viewModel.MockEnabled,
            MockAccount = MockAccountObj.From(viewModel),
        };

        return result.ToApiResult();
    }

    /// <summary>
    /// Params holds a member name such as a ReceivingPeriodObj.Value; an unknown name makes
    /// Enum.Parse throw before the view model changes.
    /// </summary>
    private ApiResult ChangeReceivingPeriod(ApiParams apiParams) {
        viewModel.ReceivingPeriod = (MailReceivingPeriod)Enum.Parse(
            typeof(MailReceivingPeriod), apiParams.Params.ToObject<string>());
        return AcceptResult(MailAccountRegisterPage.ReceivingPeriodInput);
    }

    /// <summary>
    /// CheckFileExists is off, so a new, not yet existing file can be named. An existing path fills
    /// in the starting folder and file name. If the dialog is cancelled, the path stays as it was,
    /// and that path is returned.
    /// </summary>
    private ApiResult ChooseDataFile() {
        using (var dialog = new OpenFileDialog()) {
            dialog.CheckFileExists = false;
            dialog.Title = StringResourceLoader.GetString(12116);
            dialog.Multiselect = false;
            if (!string.IsNullOrEmpty(viewModel.DataFilePath)) {
                dialog.InitialDirectory = Path.GetDirectoryName(viewModel.DataFilePath);
                dialog.FileName = Path.GetFileName(viewModel.DataFilePath);
            }

            if (dialog.ShowDialog(this.Window) == DialogResult.OK) {
                viewModel.DataFilePath = dialog.FileName;
            }
        }

        return viewModel.DataFilePath.ToApiResult();
    }

    private ApiResult ShowUseCustomerManagedAzureApp()
        => AcceptResult(MailAccountRegisterPage.UseCustomerManagedAzureApp);

    /// <summary>
    /// ProcessEndPage takes the page just finished and returns the page to show next. If Cancel was
    /// called earlier, OperationCanceledException is thrown first and the view model is not
    /// advanced. Canceled marks the window's close as handled. ManualInput first shows a message,
    /// then clears that mark.
    /// </summary>
    private ApiResult AcceptResult(MailAccountRegisterPage info)
    {
        tokenSource.Token.ThrowIfCancellationRequested();
        var resultPage = viewModel.ProcessEndPage(info);

        if (resultPage == MailAccountRegisterPage.Canceled)
        {
            BaseWindow.SetCancelCloseStatusAtHandled(this.Window, true);
        }
        else if (resultPage == MailAccountRegisterPage.ManualInput)
        {
            System.Windows.MessageBox.Show(this.Window, StringResourceLoader.GetString(11631));
            BaseWindow.SetCancelCloseStatusAtHandled(this.Window, false);
        }

        return RegisterPageObj.From(resultPage, viewModel).ToApiResult();
    }

    /// <summary>
    /// Cancels the shared token, which stops running view model calls and linked refreshes and
    /// makes every later AcceptResult throw.
    /// </summary>
    public void Cancel() {
        tokenSource.Cancel();
    }

    /// <summary>
    /// The view model prepares the host list before the group mailbox state is read back.
    /// </summary>
    private ApiResult GetGroupMailboxHostCandidates() {
        viewModel.ShowGroupMailboxHost();
        return GroupMailboxObj.From(viewModel.GroupMailbox).ToApiResult();
    }

    private ApiResult GetGroupMailboxCandidates() {
        viewModel.ShowGroupMailboxGroup();
        return GroupMailboxObj.From(viewModel.GroupMailbox).ToApiResult();
    }

    /// <summary>
    /// The selection is applied before loading, so candidates load for the host the page just
    /// chose.
    /// </summary>
    private async Task<ApiResult> GetGroupMailboxGroupCandidates(ApiParams apiParams) {
        ApplyGroupMailboxRequest(apiParams);
        await viewModel.LoadGroupMailboxCandidatesAsync(tokenSource.Token);
        return GroupMailboxObj.From(viewModel.GroupMailbox).ToApiResult();
    }

    private void ApplyGroupMailboxRequest(ApiParams apiParams) {
        var request = apiParams.Params.ToObject<GroupMailboxRequestObj>();
        viewModel.GroupMailbox.Select(request.HostSid, request.GroupId);
    }

    /// <summary>
    /// Applies the same host and group selection, registers that group, then advances from the
    /// GroupMailbox page.
    /// </summary>
    private async Task<ApiResult> SelectGroupMailbox(ApiParams apiParams) {
        ApplyGroupMailboxRequest(apiParams);
        await viewModel.RegisterGroupMailboxAsync(tokenSource.Token);
        return AcceptResult(MailAccountRegisterPage.GroupMailbox);
    }

    /// <summary>
    /// Waits for the completed task before refreshing, then advances from the GroupMailbox page
    /// again, so the next page can reflect the new status.
    /// </summary>
    private async Task<ApiResult> RefreshGroupMailboxStatus() {
        await completed;
        await viewModel.RefreshGroupMailboxStatusAsync(tokenSource.Token);
        return AcceptResult(MailAccountRegisterPage.GroupMailbox);
    }

    /// <summary>
    /// Returns the whole manual account state, so the page can show any values the test changed.
    /// </summary>
    private async Task<ApiResult> TestManualConnection() {
        await viewModel.TestAccountSettingAsync();
        return ManualAccountObj.From(viewModel).ToApiResult();
    }

    /// <summary>
    /// Order matters. The id is checked and recorded first. Then any earlier refresh is cancelled,
    /// and only then do this request's values overwrite the account. The linked source lets both a
    /// later request and Cancel stop this refresh.
    /// </summary>
    private async Task<ApiResult> RefreshManualServers(ApiParams apiParams) {
        var apiParamsObj = apiParams.Params.ToObject<ManualServerRefreshRequestObj>();
        if (apiParamsObj.Id <= reloadCheckBase) {
            throw new Exception();
        }
        reloadCheckBase = apiParamsObj.Id;
        CancelCurrentTask();
        var cts = CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token);
        try {
            refreshTokenSource = cts;
            try {
                apiParamsObj.Account.ApplyTo(viewModel);
                await viewModel.RefreshRecommendedServers(cts.Token);
                return ManualAccountObj.From(viewModel).ToApiResult();
            } finally {
                // While this refresh was awaited, a newer one may have stored its own source; only
                // a source that is still this one is cleared.
                if (refreshTokenSource == cts) {
                    refreshTokenSource = null;
                }
            }
        } finally {
            cts?.Dispose();
        }
    }

    /// <summary>
    /// Uses &gt;=, so cancelling with the running refresh's own id stops it. For example, with
    /// refresh 7 running, cancel 7 stops it and a late refresh 7 is then rejected, while cancel 6
    /// is ignored.
    /// </summary>
    private ApiResult CancelManualServerRefresh(ApiParams apiParams) {
        var id = apiParams.Params.ToObject<long>();
        if (id >= reloadCheckBase) {
            reloadCheckBase = id;
            CancelCurrentTask();
        }
        return new ApiResult();
    }

    /// <summary>
    /// Clearing the field after cancelling lets the refresh's own finally block see that it was
    /// replaced.
    /// </summary>
    private void CancelCurrentTask() {
        refreshTokenSource?.Cancel();
        refreshTokenSource = null;
    }

    /// <summary>
    /// Any server refresh still running is cancelled before the request's values overwrite the
    /// manual account.
    /// </summary>
    private void SetManualAccountFromRequest(ApiParams apiParams)
    {
        CancelCurrentTask();
        apiParams.Params.ToObject<ManualAccountRequestObj>().ApplyTo(viewModel);
    }

    /// <summary>
    /// ShowDialog runs a nested message loop, so a second request can reach this method while the
    /// dialog is open. The flag turns that request into an empty result, and the finally block
    /// resets the flag even when the dialog throws.
    /// </summary>
    private ApiResult OpenManualAccountOption(ApiParams apiParams) {
        if (optionWindowOpen) {
            return new ApiResult();
        }
        optionWindowOpen = true;
        try {
            SetManualAccountFromRequest(apiParams);
            var option = new CustomMailAccountOptionWindow(viewModel.AccountOptionDialogVM);
            option.SetOwnerWithSameMonitor(this.Window);
            option.ShowDialog();
        } finally {
            optionWindowOpen = false;
        }
        return new ApiResult();
    }

    /// <summary>
    /// Applies the submitted values, then validates them before leaving the manual server input
    /// page.
    /// </summary>
    private Task<ApiResult> StartManualAccountCreating(ApiParams apiParams) {
        SetManualAccountFromRequest(apiParams);
        return ValidateManualInputAndAccept(MailAccountRegisterPage.ManualServerInput);
    }

    private ApiResult GetExchangeServerAccount() {
        // The view model is switched to the Exchange input first, so the Email, EWS URL and user
        // name read back match that mode.
        viewModel.ShowExchangeServerInput();
        return ExchangeServerAccountObj.From(viewModel).ToApiResult();
    }

    private Task<ApiResult> TestExchangeServerConnection(ApiParams apiParams) {
        apiParams.Params.ToObject<TestExchangeServerRequestObj>().ApplyTo(viewModel);
        return ValidateManualInputAndAccept(MailAccountRegisterPage.ExchangeServerInput);
    }

    /// <summary>
    /// ManualInputException becomes an ApiException. Its message template is formatted with the
    /// exception's arguments; for example, "{0} is required" with argument "Port" gives "Port is
    /// required". The failing field's name is stored in Data under a key taken from the string
    /// resources. The page is only advanced when validation passes.
    /// </summary>
    private async Task<ApiResult> ValidateManualInputAndAccept(MailAccountRegisterPage page) {
        try {
            await viewModel.ValidateManualInputAsync();
        } catch (ManualInputException e) {
            var error = new ApiException(string.Format(e.Message, e.Arguments));
            error.Data[StringResourceLoader.GetString(11999)] = e.Field.ToString();
            throw error;
        }
        return AcceptResult(page);
    }

    /// <summary>
    /// The submitted counts are written before LoadMockSettings runs, so the mock data uses the
    /// values the user entered.
    /// </summary>
    private async Task<ApiResult> LoadMockSettings(ApiParams apiParams) {
        apiParams.Params.ToObject<MockAccountObj>().ApplyTo(viewModel);
        await viewModel.LoadMockSettings();
        return AcceptResult(MailAccountRegisterPage.MockAccount);
    }

    /// <summary>
    /// Params is a single string, passed with the shared token to ExecEvidenceEmail once the
    /// completed task has finished.
    /// </summary>
    private async Task<ApiResult> StartRegistration(ApiParams apiParams) {
        await completed;
        await viewModel.ExecEvidenceEmail(apiParams.Params.ToObject<string>(), tokenSource.Token);
        return AcceptResult(MailAccountRegisterPage.CreateAccountPage);
    }

    /// <summary>
    /// Same order as StartRegistration: wait for the completed task, run the manual-mode step with
    /// the request string, then advance from CreateAccountManualMode.
    /// </summary>
    private async Task<ApiResult> ExecCreateAccountManualMode(ApiParams apiParams)
    {
        await completed;
        await viewModel.ExecCreateAccountManualMode(apiParams.Params.ToObject<string>(), tokenSource.Token);
        return AcceptResult(MailAccountRegisterPage.CreateAccountManualMode);
    }

    /// <summary>
    /// The view model prepares the shared mailbox hosts before they are read back.
    /// </summary>
    private ApiResult GetSharedMailboxCandidates() {
        viewModel.ShowSharedMailboxes();
        return SharedMailboxObj.From(viewModel).ToApiResult();
    }

    /// <summary>
    /// Both shared mailbox operations pass the chosen host id and mailbox address to the view model
    /// before acting.
    /// </summary>
    private void ApplySharedMailboxRequestObject(ApiParams apiParams) { 
        var request = apiParams.Params.ToObject<SharedMailboxRequestObj>();
        viewModel.SetSharedMailbox(request.HostSid, request.Email);
    }

    /// <summary>
    /// Selecting returns the refreshed host list and stays on the page; AddSharedMailbox is the
    /// step that advances through AcceptResult.
    /// </summary>
    private async Task<ApiResult> SelectSharedMailbox(ApiParams apiParams) {
        ApplySharedMailboxRequestObject(apiParams);
        await viewModel.SelectSharedMailbox();
        return SharedMailboxObj.From(viewModel).ToApiResult();
    }

    private async Task<ApiResult> AddSharedMailbox(ApiParams apiParams) {
        ApplySharedMailboxRequestObject(apiParams);
        await viewModel.AddSharedMailbox();
        return AcceptResult(MailAccountRegisterPage.SharedMailboxes);
    }
}
