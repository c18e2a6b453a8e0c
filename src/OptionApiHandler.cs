/*
 * Exposes the options pages to a caller as named API functions: each request carries a function
 * name and a data payload, and the matching case binds that payload into a small private DTO
 * class, converts it to the view model's option type, and reads from or writes to the
 * OptionManagerVM. Run hands the work to DispatcherInvoker, and RunMethod first serves a group of
 * storage, network and sign-in functions. Every other name goes through DispatchRequest, and only
 * when the handler is not in window mode and the current thread has access to the application
 * dispatcher. The DTOs convert both ways, turning view-model enums into their names and parsing
 * those names back. SaveTask is the one piece of state that outlives a request: SaveDisplaySetting
 * stores page drafts in it when the dark-theme flag changes, and ReloadDrafts hands them back once
 * and clears it.
 */
using Jaldevo.App.Dialogs;
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo;
using LanvaNo.Dialogs;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Mma;
using LanvaNo.Types.Option;
using LanvaNo.Types.Schedule;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Option;
using LanvaNo.Windows;
using Jaldevo.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

public partial class OptionApiHandler
{
    /// <summary>
    /// View model that every request reads from or saves to; each handler below goes through it
    /// rather than touching storage directly.
    /// </summary>
    readonly OptionManagerVM Prism;
    /// <summary>
    /// Owner window for every dialog, message box and file chooser opened here. AddMailAccount
    /// casts it to OptionManagerWindow and DetectServerType tests it for BaseWindow, so the
    /// concrete type matters for those two functions.
    /// </summary>
    readonly Window Emperor;
    /// <summary>
    /// When true, RunMethod serves only its own switch and throws ArgumentException for every other
    /// function name.
    /// </summary>
    readonly bool WindowMode;

    /// <summary>
    /// Drafts for all option pages, captured by SaveDisplaySetting when the theme flag changes and
    /// consumed once by ReloadDrafts; null means nothing is pending.
    /// </summary>
    private ReloadDraftsObj? SaveTask;

    /// <summary>
    /// True from the moment SaveDisplaySetting stores drafts until ReloadDrafts takes them or a
    /// failed save clears them.
    /// </summary>
    internal bool HasPendingDrafts => SaveTask != default;
    private bool Alive => GraceTime > 1;
    private int GraceTime = 0;

    public OptionApiHandler(OptionManagerVM prism, Window emperor, 
        bool windowMode = false)
    {
        Prism = prism;
        Emperor = emperor;
        WindowMode = windowMode;
    }

    /// <summary>
    /// Passes RunMethod to DispatcherInvoker.Invoke at DispatcherPriority.Render and returns the
    /// task that call yields, so the ApiResult arrives only when the chosen handler has finished,
    /// including any dialog it shows.
    /// </summary>
    public Task<ApiResult> Run(ApiParams apiParams)
    {
        return DispatcherInvoker.Invoke(()
            => RunMethod(apiParams), DispatcherPriority.Render);
    }

    /// <summary>
    /// Serves the storage, network and sign-in functions directly, then sends any other name to
    /// DispatchRequest once the guard below passes.
    /// </summary>
    private async Task<ApiResult> RunMethod(ApiParams apiParams)
    {
        // Every case returns, so only a name missing from this switch reaches the guard; these
        // cases run even in window mode or off the dispatcher thread.
        switch (apiParams.FunctionName)
        {
            case ApiFunctions.ChooseSaveFile:
                return ChooseSaveFile(apiParams);

            case ApiFunctions.ChooseMailFolder:
                return ChooseMailFolder(apiParams);

            case ApiFunctions.SaveSignInSetting:
                await SaveSignInSetting(apiParams);
                return ApiResult.Empty;

            case ApiFunctions.ReloadStorageType:
                return StorageResult(Prism.StorageOption);

            case ApiFunctions.SaveStorageType:
                await Prism.SaveStorageOptionAsync(ReadStorage(apiParams));
                return ApiResult.Empty;

            case ApiFunctions.NetworkResult:
                return ApiResult.From(NetworkObj.From(Prism.NetworkOption));

            case ApiFunctions.SaveNetwork:
                Prism.SaveNetworkOption(ReadNetwork(apiParams));
                return ApiResult.Empty;

            case ApiFunctions.DetectServerType:
                return await DetectServerType(apiParams);
        }

        // Refuses the remaining functions in window mode, and also when the current thread has no
        // access to System.Windows.Application.Current.Dispatcher, since most of them open dialogs
        // owned by Emperor.
        if (WindowMode || !System.Windows.Application.Current.Dispatcher.CheckAccess())
        {
            throw new ArgumentException();
        }

        // Names unknown to both switches end up throwing NotSupportedException in DispatchRequest.
        return await DispatchRequest(apiParams);
    }

    /// <summary>
    /// Second-stage router for display, signature, mail account, anti-spam, analyzer and calendar
    /// functions. It is reached only through RunMethod after its guard.
    /// </summary>
    private async Task<ApiResult> DispatchRequest(ApiParams apiParams)
    {
        // Getter cases build a DTO from the current view-model option; setter cases bind
        // apiParams.Data, convert it to a new option object and hand it to Prism, returning
        // ApiResult.Empty.
        switch (apiParams.FunctionName)
        {
            case ApiFunctions.Reset:
                return await Reset(apiParams);

            case ApiFunctions.Reload:
                await Prism.ReloadAsync();
                return ApiResult.Empty;

            case ApiFunctions.SaveDisplaySetting:
                SaveDisplaySetting(apiParams);
                return ApiResult.Empty;

            case ApiFunctions.DisplayResult:
                return ApiResult.From(DisplayObj.From(Prism.GeneralOption));

            case ApiFunctions.ReloadDrafts:
                // One-shot read: a second call without a new theme change returns a result built
                // from null.
                return ReloadDrafts();

            case ApiFunctions.SignatureResult:
                return SignatureResult();

            case ApiFunctions.LoadSignature:
                return LoadSignature();

            case ApiFunctions.DiscardSignature:
                return DiscardSignature(apiParams);

            case ApiFunctions.AddSignature:
                return AddSignature(apiParams);

            case ApiFunctions.RenameSignature:
                return RenameSignature(apiParams);

            case ApiFunctions.DeleteSignature:
                return DeleteSignature(apiParams);

            case ApiFunctions.SaveSignature:
                return SaveSignature(apiParams);

            case ApiFunctions.OpenSignatureEditorBridge:
                return OpenSignatureEditorBridge();

            case ApiFunctions.UpdateEditorTheme:
                UpdateEditorTheme(apiParams);
                return ApiResult.Empty;

            case ApiFunctions.UpdateEditorZoom:
                return UpdateEditorZoom(apiParams);

            case ApiFunctions.RememberEditorFont:
                return RememberEditorFont(apiParams);

            case ApiFunctions.MailAccountResult:
                return MailAccountResult();

            case ApiFunctions.RefreshMailAccounts:
                return RefreshMailAccounts();

            case ApiFunctions.SaveMailAccounts:
                return await SaveMailAccounts(apiParams);

            case ApiFunctions.RemoveMailAccount:
                return await RemoveMailAccount(apiParams);

            case ApiFunctions.GetMailAccountIcon:
                return await GetMailAccountIcon(apiParams);

            case ApiFunctions.AddMailAccount:
                return await AddMailAccount(apiParams);

            case ApiFunctions.RegisterMailAccount:
                return await RegisterMailAccount(apiParams);

            case ApiFunctions.MigrateMailAccount:
                return await MigrateMailAccount(apiParams);

            case ApiFunctions.CompactMailAccount:
                return await CompactMailAccount(apiParams);

            case ApiFunctions.OpenCustomMailAccountDialog:
                return OpenCustomMailAccountDialog(apiParams);

            case ApiFunctions.TestMailAccountSearch:
                return TestMailAccountSearch(apiParams);

            case ApiFunctions.SelectCustomMailAccountFile:
                return SelectMailAccountFile(apiParams);

            case ApiFunctions.MailComposeResult:
                // Read back only; the page sends changes through SaveMailCompose.
                return ApiResult.From(MailComposeObj.From(Prism.MailComposeSettings));

            case ApiFunctions.MailComposeChoicesResult:
                // Supplies the choices for the compose page: sender accounts as Sid and Email
                // pairs, plus the installed font names.
                return ApiResult.From(MailComposeChoicesObj.From(Prism.SenderAccounts));

            case ApiFunctions.SaveMailCompose:
                // ToSettings creates a fresh MailComposeSettings from the four bound fields, and
                // nothing is read back after saving.
                Prism.SaveMailComposeSettings(RequestBinder.Bind<MailComposeObj>(apiParams.Data).ToSettings());
                return ApiResult.Empty;

            case ApiFunctions.MailDisplayResult:
                return ApiResult.From(MailDisplayObj.From(Prism.UIOption));

            case ApiFunctions.SaveMailDisplay:
                SaveMailDisplay(apiParams);
                return ApiResult.Empty;

            case ApiFunctions.AntiSpamResult:
                return AntiSpamResult();

            case ApiFunctions.SaveAntiSpam:
                return SaveAntiSpam(apiParams);

            case ApiFunctions.AddAntiSpamRule:
                return AddAntiSpamRule();

            case ApiFunctions.EditAntiSpamRule:
                return EditAntiSpamRule(apiParams);

            case ApiFunctions.CheckAntiSpamInstalled:
                return CheckAntiSpamInstalled();

            case ApiFunctions.RefreshMailForms:
                // Takes no payload and returns Empty after the forms are updated.
                MailForms.UpdateForms();
                return ApiResult.Empty;

            case ApiFunctions.MmaAccountResult:
                // Loading is awaited before conversion, so the account rows and their folder trees
                // reflect what LoadAnalyzerAccountsAsync returned.
                return ApiResult.From(MmaAccountObj.From(await Prism.LoadAnalyzerAccountsAsync()));

            case ApiFunctions.SaveMmaAccount:
                return await SaveMmaAccounts(apiParams);

            case ApiFunctions.MmaOperationResult:
                return ApiResult.From(MmaOperationObj.From(Prism.AnalysisOption));

            case ApiFunctions.SaveMmaOperation:
                // Enum fields travel as names; ToOption parses them, so an unknown name throws
                // ArgumentException before anything is saved.
                Prism.SaveAnalysisOption(RequestBinder.Bind<MmaOperationObj>(apiParams.Data).ToOption());
                return ApiResult.Empty;

            case ApiFunctions.MmaMatchingResult:
                return ApiResult.From(MmaMatchingObj.From(Prism.MatchingOption));

            case ApiFunctions.SaveMmaMatching:
                Prism.SaveMatchingOption(RequestBinder.Bind<MmaMatchingObj>(apiParams.Data).ToOption());
                return ApiResult.Empty;

            case ApiFunctions.CalendarViewResult:
                return ApiResult.From(CalendarViewObj.From(Prism.CalendarViewOption));

            case ApiFunctions.SaveCalendarView:
                // The times travel as whole minutes and the work days as a list;
                // CalendarViewObj.ToOption rebuilds the TimeSpans and per-day flags.
                Prism.SaveCalendarViewOption(RequestBinder.Bind<CalendarViewObj>(apiParams.Data).ToOption());
                return ApiResult.Empty;

            case ApiFunctions.CalendarSubscribeResult:
                return ApiResult.From(CalendarSubscribeObj.From(Prism.CalendarSubscribeOption));

            case ApiFunctions.SaveCalendarSubscribe:
                Prism.SaveCalendarSubscribeOption(RequestBinder.Bind<CalendarSubscribeObj>(apiParams.Data).ToOption());
                return ApiResult.Empty;
        }

        // Reached only for a function name that neither RunMethod nor this switch handles.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Lets the user pick a new mail directory starting from the path in the request. If the user
    /// also confirms, the mail directory is moved there. The returned storage carries the chosen
    /// path even when the move was declined, and the request's path unchanged when the dialog was
    /// cancelled.
    /// </summary>
    private ApiResult ChooseMailFolder(ApiParams apiParams)
    {
        var storage = ReadStorage(apiParams);
        using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
        {
            // The description and confirmation text come from localized resources; the numbers are
            // resource keys.
            dialog.Description = Localization.Translate(StringResourceLoader.GetString(24549));
            // Seeds the browser with the page's current, possibly unsaved, mail directory rather
            // than the saved option.
            dialog.SelectedPath = storage.MailDirectoryPath;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The path is updated before the confirmation, so declining the move still returns
                // the new path to the page without saving it.
                storage.MailDirectoryPath = dialog.SelectedPath;
                if (MessageBoxService.Confirm(Emperor, StringResourceLoader.GetString(23699)))
                {
                    Prism.MoveMailDirectory(storage, dialog.SelectedPath);
                }
            }
        }
        return StorageResult(storage);
    }

    /// <summary>
    /// Builds a new StorageOption from the bound StorageObj; every path is copied as sent,
    /// including nulls.
    /// </summary>
    private static StorageOption ReadStorage(ApiParams apiParams)
    {
        return RequestBinder.Bind<StorageObj>(apiParams.Data).ToOption();
    }

    private static ApiResult StorageResult(StorageOption option)
    {
        return ApiResult.From(StorageObj.From(option));
    }

    /// <summary>
    /// Opens a save-file chooser for one database kind and returns the chosen path, or the
    /// request's path if nothing was chosen. For Card the kind name is a localized string; for any
    /// other kind it is the enum member name, placed between two localized fragments in the title.
    /// </summary>
    private ApiResult ChooseSaveFile(ApiParams apiParams)
    {
        var (key, path) = ReadDatabaseRequest(apiParams);
        var kindName = key == CirculationCommandKind.Card
            ? StringResourceLoader.GetString(23590)
            : key.ToString();
        var selectedPath = FileChooser.ChooseSaveFile(
            string.Concat(StringResourceLoader.GetString(23570), kindName, StringResourceLoader.GetString(23578)),
            path, Emperor);
        // A null from FileChooser, as on cancel, falls back to the incoming path, so the page
        // always receives a path string.
        return ApiResult.From(selectedPath ?? path);
    }

    /// <summary>
    /// Binds the shared key-and-path payload; ParseKey throws if Key does not name a
    /// CirculationCommandKind member.
    /// </summary>
    private static (CirculationCommandKind, string) ReadDatabaseRequest(ApiParams apiParams)
    {
        var request = RequestBinder.Bind<DatabaseRequestObj>(apiParams.Data);
        return (request.ParseKey(), request.Path);
    }

    /// <summary>
    /// Resets one database after confirmation. The key is parsed before the box appears, so an
    /// invalid key throws without asking the user anything.
    /// </summary>
    private async Task<ApiResult> Reset(ApiParams apiParams)
    {
        var key = ReadKey(apiParams);
        if (MessageBoxService.Confirm(Emperor, StringResourceLoader.GetString(24459)))
        {
            await Prism.ResetDatabaseAsync(key);
        }
        return ApiResult.Empty;
    }

    private static CirculationCommandKind ReadKey(ApiParams apiParams)
    {
        return RequestBinder.Bind<DatabaseRequestObj>(apiParams.Data).ParseKey();
    }

    /// <summary>
    /// Turns the bound NetworkObj into the ITaskModel the view model expects, through
    /// CreateNetworkOption.
    /// </summary>
    private ITaskModel ReadNetwork(ApiParams apiParams)
    {
        return CreateNetworkOption(RequestBinder.Bind<NetworkObj>(apiParams.Data));
    }

    /// <summary>
    /// Saves network and storage together from one payload. Network is saved first and
    /// synchronously; if it throws, the storage option is not saved.
    /// </summary>
    private async Task SaveSignInSetting(ApiParams apiParams)
    {
        var request = RequestBinder.Bind<SaveSignInSettingRequestObj>(apiParams.Data);
        Prism.SaveNetworkOption(CreateNetworkOption(request.Network));
        await Prism.SaveStorageOptionAsync(request.Storage.ToOption());
    }

    /// <summary>
    /// Runs server-type detection against the network settings as sent, not the saved ones. It
    /// shows the information dialog only when Emperor is a BaseWindow that is currently visible,
    /// and returns the detected ServerTypes name.
    /// </summary>
    private async Task<ApiResult> DetectServerType(ApiParams apiParams)
    {
        var serverType = await Prism.DetectServerTypeAsync(ReadNetwork(apiParams));
        if (Emperor is BaseWindow window && window.IsVisible)
        {
            MessageDialog.Show(StringResourceLoader.GetString(9207), window,
                MessageDialogType.Information, StringResourceLoader.GetString(9195),
                System.Windows.Controls.Orientation.Horizontal);
        }
        return ApiResult.From(serverType.ToString());
    }

    /// <summary>
    /// Saves the general display options. When the dark-theme flag differs from the saved one, it
    /// also keeps the drafts sent with the request so the page can restore unsaved edits through
    /// ReloadDrafts.
    /// </summary>
    private void SaveDisplaySetting(ApiParams apiParams)
    {
        var request = RequestBinder.Bind<SaveDisplayRequestObj>(apiParams.Data);
        var option = request.Display.ToOption();
        // Drafts are stored only on a theme change; toggling TrayMode alone leaves SaveTask
        // untouched.
        if (option.IsDarkTheme != Prism.GeneralOption.IsDarkTheme)
        {
            // A second theme change before ReloadDrafts has run is rejected with a localized
            // message, so the first set of drafts is not overwritten.
            if (HasPendingDrafts)
            {
                throw new InvalidOperationException(StringResourceLoader.GetString(24032));
            }
            // Set before saving, so drafts are already in place should the save cause the page to
            // reload.
            SaveTask = request.Drafts;
        }

        try
        {
            Prism.SaveGeneralOption(option);
        }
        catch
        {
            // Any failed save clears SaveTask, including drafts left by an earlier call when this
            // request did not change the theme, and then rethrows the original exception.
            SaveTask = null;
            throw;
        }
    }

    /// <summary>
    /// Takes the pending drafts and clears them in the same step, so each stored set is returned at
    /// most once.
    /// </summary>
    private ApiResult ReloadDrafts()
    {
        var drafts = SaveTask;
        SaveTask = null;
        return ApiResult.From(drafts);
    }

    /// <summary>
    /// Returns every signature in view-model order together with the position of the selected one.
    /// For standard list types, IndexOf gives -1 when the selection is not in the list.
    /// </summary>
    private ApiResult SignatureResult()
    {
        var result = new SignaturesObj
        {
            Items = Prism.Signatures.Select(SignatureObj.From).ToList(),
            SelectedIndex = Prism.Signatures.IndexOf(Prism.SelectedSignature)
        };
        return ApiResult.From(result);
    }

    /// <summary>
    /// Reloads the signatures in the view model, then reports the result without applying any
    /// payload.
    /// </summary>
    private ApiResult LoadSignature()
    {
        Prism.ReloadSignatures();
        return SignatureResult();
    }

    /// <summary>
    /// Applies the page's items and selection to the view model first, then calls ReloadSignatures,
    /// and reports the state after the reload.
    /// </summary>
    private ApiResult DiscardSignature(ApiParams apiParams)
    {
        SaveSignatures(apiParams);
        Prism.ReloadSignatures();
        return SignatureResult();
    }

    /// <summary>
    /// Pushes the page's whole signature list and selected index into the view model. Every
    /// mutating signature function calls this first, so its dialog and action work on the page's
    /// current edits.
    /// </summary>
    private void SaveSignatures(ApiParams apiParams)
    {
        var request = RequestBinder.Bind<SignaturesObj>(apiParams.Data);
        // Each SignatureObj becomes a new Signature, Id included, so the view model receives
        // copies rather than objects the page holds.
        Prism.UpdateSignatures(request.Items.Select(item => item.ToSignature()).ToList(),
            request.SelectedIndex);
    }

    /// <summary>
    /// Asks for a name in an input dialog that starts empty; a null or empty answer, as on cancel,
    /// adds nothing but still returns the current list.
    /// </summary>
    private ApiResult AddSignature(ApiParams apiParams)
    {
        SaveSignatures(apiParams);
        var name = InputDialog.Show(StringResourceLoader.GetString(23873), "", string.Empty, Emperor, null);
        if (!string.IsNullOrEmpty(name))
        {
            Prism.AddSignature(name);
        }
        return SignatureResult();
    }

    private ApiResult RenameSignature(ApiParams apiParams)
    {
        SaveSignatures(apiParams);
        // Reads SelectedSignature after SaveSignatures has passed the page's index, and offers its
        // current name as the starting text.
        var name = InputDialog.Show(StringResourceLoader.GetString(8947), "", Prism.SelectedSignature.Name, Emperor, null);
        if (!string.IsNullOrEmpty(name))
        {
            Prism.RenameSignature(name);
        }
        return SignatureResult();
    }

    private ApiResult DeleteSignature(ApiParams apiParams)
    {
        SaveSignatures(apiParams);
        // The confirmation text is built as localized prefix, signature name, localized suffix.
        if (MessageBoxService.Confirm(Emperor, string.Concat(StringResourceLoader.GetString(8887),
            Prism.SelectedSignature.Name, StringResourceLoader.GetString(8832))))
        {
            Prism.DeleteSignature();
        }
        return SignatureResult();
    }

    /// <summary>
    /// Pushes the page's edits into the view model, then has Prism save the signature.
    /// </summary>
    private ApiResult SaveSignature(ApiParams apiParams)
    {
        SaveSignatures(apiParams);
        Prism.SaveSignature();
        return SignatureResult();
    }

    /// <summary>
    /// Part must be an exact SignaturePart member name, such as "Header" or "Footer"; anything else
    /// makes Enum.Parse throw before the theme is set.
    /// </summary>
    private void UpdateEditorTheme(ApiParams apiParams)
    {
        var request = RequestBinder.Bind<EditorThemeObj>(apiParams.Data);
        var part = (OptionManagerVM.SignaturePart)Enum.Parse(typeof(OptionManagerVM.SignaturePart), request.Part);
        Prism.SetEditorTheme(part, request.Theme);
    }

    /// <summary>
    /// Gathers everything the signature editor needs in one result: the current font and size, the
    /// installed and recent font names, the header and footer themes, and the zoom.
    /// </summary>
    private ApiResult OpenSignatureEditorBridge()
    {
        var result = new SignatureEditorObj
        {
            FontName = Prism.EditorFontName,
            FontSize = Prism.EditorFontSize,
            Installed = LanvaNo.Controls.EditContent.InstalledFontNames,
            Recent = Prism.RecentFontNames,
            HeaderTheme = Prism.GetEditorTheme(OptionManagerVM.SignaturePart.Header),
            FooterTheme = Prism.GetEditorTheme(OptionManagerVM.SignaturePart.Footer),
            EditorZoom = Prism.EditorZoom
        };
        return ApiResult.From(result);
    }

    private ApiResult UpdateEditorZoom(ApiParams apiParams)
    {
        Prism.SetEditorZoom(RequestBinder.Bind<EditorZoomObj>(apiParams.Data).Zoom);
        return ApiResult.Empty;
    }

    private ApiResult RememberEditorFont(ApiParams apiParams)
    {
        Prism.AddRecentFontName(RequestBinder.Bind<RecentFontNameObj>(apiParams.Data).FontName);
        return ApiResult.Empty;
    }

    /// <summary>
    /// Lists every mail account as an AccountObj. AdminMode comes from AppSettings with false as
    /// the default; the (bool) cast throws InvalidCastException if the stored value is not a
    /// boolean.
    /// </summary>
    private ApiResult MailAccountResult()
    {
        var result = new MailAccountsObj
        {
            Accounts = Prism.MailAccounts.Select(AccountObj.From).ToList(),
            AdminMode = (bool)AppSettings.GetValue(StringResourceLoader.GetString(8788), false)
        };
        return ApiResult.From(result);
    }

    private ApiResult RefreshMailAccounts()
    {
        Prism.RefreshMailAccounts();
        return MailAccountResult();
    }

    /// <summary>
    /// Applies the page's drafts to the in-memory accounts, awaits the save, and returns the list
    /// read back afterwards.
    /// </summary>
    private async Task<ApiResult> SaveMailAccounts(ApiParams apiParams)
    {
        ApplyMailAccountDraft(apiParams);
        await Prism.SaveMailAccountsAsync();
        return MailAccountResult();
    }

    /// <summary>
    /// Copies draft values onto the view model's accounts matched by Sid. An account missing from
    /// the draft is left as it is, and a draft whose Sid matches no account is ignored. With
    /// duplicate Sids the first draft wins. The bound request is returned so callers can read
    /// SelectedSid.
    /// </summary>
    private MailAccountsObj ApplyMailAccountDraft(ApiParams apiParams)
    {
        var request = RequestBinder.Bind<MailAccountsObj>(apiParams.Data);
        foreach (var item in Prism.MailAccounts)
        {
            var account = request.Accounts.FirstOrDefault(draft => draft.Sid == item.Sid);
            if (account != null)
            {
                account.ApplyTo(item);
            }
        }
        return request;
    }

    /// <summary>
    /// The drafts are applied before the confirmation, so in-memory edits stay applied even if the
    /// user declines the removal.
    /// </summary>
    private async Task<ApiResult> RemoveMailAccount(ApiParams apiParams)
    {
        var item = FindMailAccount(ApplyMailAccountDraft(apiParams).SelectedSid);
        if (MessageBoxService.Confirm(Emperor, StringResourceLoader.GetString(23623)))
        {
            await Prism.RemoveMailAccountAsync(item);
        }
        return MailAccountResult();
    }

    /// <summary>
    /// Uses First, so a SelectedSid matching no account throws InvalidOperationException rather
    /// than returning null.
    /// </summary>
    private OptionAccountViewItem FindMailAccount(string sid)
    {
        return Prism.MailAccounts.First(item => item.Sid == sid);
    }

    /// <summary>
    /// The payload is a bare Sid string. An unknown Sid yields the placeholder avatar instead of an
    /// error, and the result is the image's data URL.
    /// </summary>
    private async Task<ApiResult> GetMailAccountIcon(ApiParams apiParams)
    {
        var sid = RequestBinder.Bind<string>(apiParams.Data);
        var item = Prism.MailAccounts.FirstOrDefault(account => account.Sid == sid);
        AvatarImage image;
        if (item == null)
        {
            image = AvatarImage.Placeholder;
        }
        else
        {
            image = await item.LoadAvatarAsync();
        }
        return ApiResult.From(image.DataUrl);
    }

    /// <summary>
    /// Drafts are applied first so pending edits on other accounts survive the refreshed list. The
    /// cast throws InvalidCastException when Emperor is not an OptionManagerWindow.
    /// </summary>
    private async Task<ApiResult> AddMailAccount(ApiParams apiParams)
    {
        ApplyMailAccountDraft(apiParams);
        var window = (OptionManagerWindow)Emperor;
        await window.AddMailAccountAsync(Prism, window.ReportMailAccountRegistrationProgress);
        return MailAccountResult();
    }

    /// <summary>
    /// Reauthenticate returns null on cancel, and then nothing is re-registered; either way the
    /// refreshed list is returned.
    /// </summary>
    private async Task<ApiResult> RegisterMailAccount(ApiParams apiParams)
    {
        var item = FindMailAccount(ApplyMailAccountDraft(apiParams).SelectedSid);
        var account = MailAccountDialogs.Reauthenticate(Emperor, item);
        if (account != null)
        {
            await Prism.ReregisterMailAccountAsync(item, account);
        }
        return MailAccountResult();
    }

    /// <summary>
    /// Opens the custom account window modally for the selected account and returns the account
    /// list after it closes, so any changes made there show up in the page.
    /// </summary>
    private ApiResult OpenCustomMailAccountDialog(ApiParams apiParams)
    {
        var window = new CustomMailAccountOptionWindow(FindMailAccount(ApplyMailAccountDraft(apiParams).SelectedSid));
        window.Owner = Emperor;
        window.ShowDialog();
        return MailAccountResult();
    }

    /// <summary>
    /// Same modal flow as the custom account window, but opens the IMAP connection test window for
    /// the selected account.
    /// </summary>
    private ApiResult TestMailAccountSearch(ApiParams apiParams)
    {
        var window = new ImapConnectionTestWindow(FindMailAccount(ApplyMailAccountDraft(apiParams).SelectedSid));
        window.Owner = Emperor;
        window.ShowDialog();
        return MailAccountResult();
    }

    /// <summary>
    /// Lets the user choose the selected account's data file. CheckFileExists is off so a new file
    /// name can be entered. On OK only the in-memory DataFilePath changes; it is saved later
    /// through SaveMailAccounts.
    /// </summary>
    private ApiResult SelectMailAccountFile(ApiParams apiParams)
    {
        var item = FindMailAccount(ApplyMailAccountDraft(apiParams).SelectedSid);
        using (var dialog = new System.Windows.Forms.OpenFileDialog())
        {
            dialog.Filter = StringResourceLoader.GetString(9199);
            dialog.CheckFileExists = false;
            // Seeds the dialog from the current path; for example "D:\mail\box.dat" opens in
            // "D:\mail" with "box.dat" filled in. An empty path leaves both defaults.
            if (!string.IsNullOrEmpty(item.DataFilePath))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(item.DataFilePath);
                dialog.FileName = Path.GetFileName(item.DataFilePath);
            }
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                item.DataFilePath = dialog.FileName;
            }
        }
        return MailAccountResult();
    }

    private ApiResult AntiSpamResult()
    {
        return ApiResult.From(AntiSpamObj.From(Prism.AntiSpamOption));
    }

    /// <summary>
    /// Saves the whole blacklist as sent, then returns the option read back from the view model.
    /// </summary>
    private ApiResult SaveAntiSpam(ApiParams apiParams)
    {
        Prism.SaveAntiSpamOption(RequestBinder.Bind<AntiSpamObj>(apiParams.Data).ToOption());
        return AntiSpamResult();
    }

    /// <summary>
    /// A null rule opens the dialog for a new entry; the result is the new rule or null.
    /// </summary>
    private ApiResult AddAntiSpamRule()
    {
        return ShowAntiSpamRuleDialog(new AntiSpamRuleDialog(Emperor, StringResourceLoader.GetString(8994), null));
    }

    private ApiResult EditAntiSpamRule(ApiParams apiParams)
    {
        var rule = RequestBinder.Bind<RuleObj>(apiParams.Data).ToRule();
        return ShowAntiSpamRuleDialog(new AntiSpamRuleDialog(Emperor, StringResourceLoader.GetString(8977), rule));
    }

    /// <summary>
    /// ShowDialog returns a nullable bool; GetValueOrDefault treats both false and null as cancel,
    /// and the page then receives null instead of a rule.
    /// </summary>
    private static ApiResult ShowAntiSpamRuleDialog(AntiSpamRuleDialog dialog)
    {
        var result = dialog.ShowDialog();
        return ApiResult.From(result.GetValueOrDefault() ? RuleObj.From(dialog.Rule) : null);
    }

    /// <summary>
    /// Returns only the user's answer to the confirmation; nothing is checked or installed here.
    /// </summary>
    private ApiResult CheckAntiSpamInstalled()
    {
        return ApiResult.From(MessageBoxService.Confirm(Emperor, StringResourceLoader.GetString(8961)));
    }

    /// <summary>
    /// Unlike the other savers, this writes the bound values onto the object returned by
    /// Prism.UIOption and saves that object, so UIOption members not carried by MailDisplayObj keep
    /// their current values.
    /// </summary>
    private void SaveMailDisplay(ApiParams apiParams)
    {
        var option = Prism.UIOption;
        RequestBinder.Bind<MailDisplayObj>(apiParams.Data).ApplyTo(option);
        Prism.SaveUIOption(option);
    }

    /// <summary>
    /// Saves analyzer settings by handing SaveAnalyzerAccountsAsync a callback that updates each
    /// account from the request row with the same account Sid. Accounts without a row are left
    /// unchanged, and the saved accounts are returned. ToDictionary throws ArgumentException if two
    /// rows share a Sid.
    /// </summary>
    private async Task<ApiResult> SaveMmaAccounts(ApiParams apiParams)
    {
        var request = RequestBinder.Bind<MmaAccountObj>(apiParams.Data);
        var accountsBySid = request.Accounts.ToDictionary(account => account.Sid);
        var accounts = await Prism.SaveAnalyzerAccountsAsync(account =>
        {
            if (accountsBySid.TryGetValue(account.MailAccountVM.AccountData.Sid, out var row))
            {
                account.IsAnalyzableAccount = row.IsAnalyzable;
                // Folder flags are applied only under an account that matched a row.
                ApplyMmaFolders(account.Folders, row.Folders);
            }
        });
        return ApiResult.From(MmaAccountObj.From(accounts));
    }

    /// <summary>
    /// Walks the folder tree alongside the request rows, one level at a time. Each folder is
    /// matched by Sid only among the rows at its own level, and its children only against that
    /// row's Folders. For example, a child folder whose Sid appears only in another parent's rows
    /// stays unchanged. A nested row list that is null makes ToDictionary throw.
    /// </summary>
    private static void ApplyMmaFolders(IEnumerable<AnalyzerSettingFolderViewItem> folders, List<MmaFolderObj> rows)
    {
        var rowsBySid = rows.ToDictionary(folder => folder.Sid);
        foreach (var folder in folders)
        {
            if (rowsBySid.TryGetValue(folder.MailFolderVM.FolderSid, out var row))
            {
                folder.IsAnalyzableFolder = row.IsAnalyzable;
                ApplyMmaFolders(folder.ChildFolders, row.Folders);
            }
        }
    }

    /// <summary>
    /// Returns the migration task without awaiting it, so its result or exception surfaces to
    /// whoever awaits the returned task.
    /// </summary>
    private Task MigrateAccount(MailAccountVM account)
    {
        return MailAccountDialogs.MigrateAsync(Emperor, account);
    }

    /// <summary>
    /// Returns the compaction task unawaited, like MigrateAccount, with Emperor as the owner
    /// window.
    /// </summary>
    private Task CompactAccount(MailAccountVM account)
    {
        return MailAccountDialogs.CompactAsync(Emperor, account);
    }

    /// <summary>
    /// Asks the user to confirm an account action with a localized message and returns the answer.
    /// </summary>
    private bool ConfirmAccountAction()
    {
        return MessageBoxService.Confirm(Emperor, StringResourceLoader.GetString(8399));
    }

    /// <summary>
    /// Calendar view settings in page form, with times as whole minutes and the work week as a list
    /// of days.
    /// </summary>
    private class CalendarViewObj
    {
        public DayOfWeek FirstDayOfWeek { get; set; }
        public int TimeScaleMinutes { get; set; }
        public int WorkingStartMinutes { get; set; }
        public int WorkingEndMinutes { get; set; }
        public List<DayOfWeek> WorkDays { get; set; } = null!;

        /// <summary>
        /// The cast truncates fractional minutes; for example, a 90.5-minute working start becomes
        /// 90.
        /// </summary>
        public static CalendarViewObj From(CalendarViewOption option) => new CalendarViewObj
        {
            FirstDayOfWeek = option.FirstDayOfTheWeek,
            TimeScaleMinutes = (int)option.TimeScale.TotalMinutes,
            WorkingStartMinutes = (int)option.WorkingStartTime.TotalMinutes,
            WorkingEndMinutes = (int)option.WorkingEndTime.TotalMinutes,
            WorkDays = option.GetWorkDayOfWeekList()
        };

        /// <summary>
        /// Each weekday flag is true only if that day is in WorkDays. For example, Monday to Friday
        /// sets five flags and leaves Saturday and Sunday false. A null WorkDays throws.
        /// </summary>
        public CalendarViewOption ToOption() => new CalendarViewOption
        {
            FirstDayOfTheWeek = FirstDayOfWeek,
            TimeScale = TimeSpan.FromMinutes(TimeScaleMinutes),
            WorkingStartTime = TimeSpan.FromMinutes(WorkingStartMinutes),
            WorkingEndTime = TimeSpan.FromMinutes(WorkingEndMinutes),
            ShowSundayInWorkWeek = WorkDays.Contains(DayOfWeek.Sunday),
            ShowMondayInWorkWeek = WorkDays.Contains(DayOfWeek.Monday),
            ShowTuesdayInWorkWeek = WorkDays.Contains(DayOfWeek.Tuesday),
            ShowWednesdayInWorkWeek = WorkDays.Contains(DayOfWeek.Wednesday),
            ShowThursdayInWorkWeek = WorkDays.Contains(DayOfWeek.Thursday),
            ShowFridayInWorkWeek = WorkDays.Contains(DayOfWeek.Friday),
            ShowSaturdayInWorkWeek = WorkDays.Contains(DayOfWeek.Saturday)
        };
    }

    /// <summary>
    /// Carries the subscription interval as its enum name; ToOption parses it back and throws on a
    /// name that is not a ScheduleSubscribeInterval member.
    /// </summary>
    private class CalendarSubscribeObj
    {
        public string SubscribeInterval { get; set; } = null!;

        public static CalendarSubscribeObj From(CalendarSubscribeOption option) => new CalendarSubscribeObj
        {
            SubscribeInterval = option.SubscribeInterval.ToString()
        };

        public CalendarSubscribeOption ToOption() => new CalendarSubscribeOption
        {
            SubscribeInterval = (ScheduleSubscribeInterval)Enum.Parse(typeof(ScheduleSubscribeInterval), SubscribeInterval)
        };
    }

    /// <summary>
    /// Snapshot of every options page's unsaved state, stored as received by SaveDisplaySetting and
    /// returned unchanged by ReloadDrafts.
    /// </summary>
    private class ReloadDraftsObj
    {
        public CalendarViewObj CalendarView { get; set; } = null!;
        public CalendarSubscribeObj CalendarSubscribe { get; set; } = null!;
        public MmaAccountObj MmaAccount { get; set; } = null!;
        public MmaOperationObj MmaOperation { get; set; } = null!;
        public MmaMatchingObj MmaMatching { get; set; } = null!;
        public StorageObj Storage { get; set; } = null!;
        public NetworkObj Network { get; set; } = null!;
        public MailAccountsObj MailAccount { get; set; } = null!;
        public SignaturesObj MailSignature { get; set; } = null!;
        public MailComposeObj MailCompose { get; set; } = null!;
        public MailDisplayObj MailDisplay { get; set; } = null!;
        public AntiSpamObj MailAntiSpam { get; set; } = null!;

    }

    /// <summary>
    /// Payload of SaveDisplaySetting; Drafts is kept only when the theme flag changes.
    /// </summary>
    private class SaveDisplayRequestObj
    {
        public DisplayObj Display { get; set; } = null!;
        public ReloadDraftsObj Drafts { get; set; } = null!;
    }

    /// <summary>
    /// Payload of SaveSignInSetting, which saves network and storage together.
    /// </summary>
    private class SaveSignInSettingRequestObj
    {
        public NetworkObj Network { get; set; } = null!;
        public StorageObj Storage { get; set; } = null!;
    }

    /// <summary>
    /// Shared payload for database requests; Path is used only by ChooseSaveFile.
    /// </summary>
    private class DatabaseRequestObj
    {
        public string Key { get; set; } = null!;
        public string Path { get; set; } = null!;

        /// <summary>
        /// Enum.Parse is case-sensitive and throws ArgumentException for an unmatched name and
        /// ArgumentNullException for a null Key.
        /// </summary>
        public CirculationCommandKind ParseKey()
        {
            return (CirculationCommandKind)Enum.Parse(typeof(CirculationCommandKind), Key);
        }
    }

    /// <summary>
    /// Carries only the dark-theme and tray-mode flags of GeneralOption.
    /// </summary>
    private class DisplayObj
    {
        public bool IsDarkTheme { get; set; }
        public bool TrayMode { get; set; }

        public static DisplayObj From(GeneralOption option) => new DisplayObj
        {
            IsDarkTheme = option.IsDarkTheme,
            TrayMode = option.TrayMode
        };

        /// <summary>
        /// Builds a new GeneralOption with only these two members set; any other member keeps
        /// whatever a new GeneralOption starts with.
        /// </summary>
        public GeneralOption ToOption() => new GeneralOption
        {
            IsDarkTheme = IsDarkTheme,
            TrayMode = TrayMode
        };
    }

    /// <summary>
    /// Mail directory and database file paths, copied field for field in both directions with no
    /// checks.
    /// </summary>
    private class StorageObj
    {
        public string MailDirectoryPath { get; set; } = null!;
        public string ProjectDbFilePath { get; set; } = null!;
        public string CirculationDbFilePath { get; set; } = null!;
        public string ContactDbFilePath { get; set; } = null!;
        public string CardDbFilePath { get; set; } = null!;
        public string VesselDbFilePath { get; set; } = null!;
        public string MmaDbFilePath { get; set; } = null!;
        public string ScheduleDbFilePath { get; set; } = null!;

        public static StorageObj From(StorageOption option) => new StorageObj
        {
            MailDirectoryPath = option.MailDirectoryPath,
            ProjectDbFilePath = option.ProjectDbFilePath,
            CirculationDbFilePath = option.CirculationDbFilePath,
            ContactDbFilePath = option.ContactDbFilePath,
            CardDbFilePath = option.CardDbFilePath,
            VesselDbFilePath = option.VesselDbFilePath,
            MmaDbFilePath = option.MmaDbFilePath,
            ScheduleDbFilePath = option.ScheduleDbFilePath
        };

        public StorageOption ToOption() => new StorageOption
        {
            MailDirectoryPath = MailDirectoryPath,
            ProjectDbFilePath = ProjectDbFilePath,
            CirculationDbFilePath = CirculationDbFilePath,
            ContactDbFilePath = ContactDbFilePath,
            CardDbFilePath = CardDbFilePath,
            VesselDbFilePath = VesselDbFilePath,
            MmaDbFilePath = MmaDbFilePath,
            ScheduleDbFilePath = ScheduleDbFilePath
        };
    }

    /// <summary>
    /// Network settings in page form; the proxy authentication scheme, firewall type and server
    /// type travel as enum names.
    /// </summary>
    private class NetworkObj
    {
        public bool ProxyAutoDetect { get; set; }
        public string ProxyAuthScheme { get; set; } = null!;
        public string ProxyServer { get; set; } = null!;
        public int? ProxyPort { get; set; }
        public string ProxyUser { get; set; } = null!;
        public string ProxyPassword { get; set; } = null!;
        public bool FirewallAutoDetect { get; set; }
        public string FirewallType { get; set; } = null!;
        public string FirewallHost { get; set; } = null!;
        public int? FirewallPort { get; set; }
        public string FirewallUser { get; set; } = null!;
        public string FirewallPassword { get; set; } = null!;
        public bool ServerAutoDetect { get; set; }
        public string ServerType { get; set; } = null!;
        public bool AdminMode { get; set; }
        public string CustomServerHost { get; set; } = null!;
        public int NetworkTimeout { get; set; }

        /// <summary>
        /// Enums are written with ToString, so the page receives member names that ApplyTo can
        /// parse back.
        /// </summary>
        public static NetworkObj From(ITaskModel option) => new NetworkObj
        {
            ProxyAutoDetect = option.ProxyAutoDetect,
            ProxyAuthScheme = option.ProxyAuthScheme.ToString(),
            ProxyServer = option.ProxyServer,
            ProxyPort = option.ProxyPort,
            ProxyUser = option.ProxyUser,
            ProxyPassword = option.ProxyPassword,
            FirewallAutoDetect = option.FirewallAutoDetect,
            FirewallType = option.FirewallType.ToString(),
            FirewallHost = option.FirewallHost,
            FirewallPort = option.FirewallPort,
            FirewallUser = option.FirewallUser,
            FirewallPassword = option.FirewallPassword,
            ServerAutoDetect = option.ServerAutoDetect,
            ServerType = option.ServerType.ToString(),
            AdminMode = option.AdminMode,
            CustomServerHost = option.CustomServerHost,
            NetworkTimeout = option.NetworkTimeout
        };

        /// <summary>
        /// Writes the page values into an existing ITaskModel. A name that matches no member of its
        /// enum throws from Enum.Parse partway through, after the earlier fields have already been
        /// written.
        /// </summary>
        public void ApplyTo(ITaskModel option)
        {
            option.ProxyAutoDetect = ProxyAutoDetect;
            option.ProxyAuthScheme = (Jaldevo.App.Net.ProxyAuthSchemes)Enum.Parse(typeof(Jaldevo.App.Net.ProxyAuthSchemes), ProxyAuthScheme);
            option.ProxyServer = ProxyServer;
            option.ProxyPort = ProxyPort;
            option.ProxyUser = ProxyUser;
            option.ProxyPassword = ProxyPassword;
            option.FirewallAutoDetect = FirewallAutoDetect;
            option.FirewallType = (Jaldevo.App.Net.FirewallTypes)Enum.Parse(typeof(Jaldevo.App.Net.FirewallTypes), FirewallType);
            option.FirewallHost = FirewallHost;
            option.FirewallPort = FirewallPort;
            option.FirewallUser = FirewallUser;
            option.FirewallPassword = FirewallPassword;
            option.ServerAutoDetect = ServerAutoDetect;
            option.ServerType = (ServerTypes)Enum.Parse(typeof(ServerTypes), ServerType);
            option.CustomServerHost = CustomServerHost;
            option.NetworkTimeout = NetworkTimeout;
        }
    }

    /// <summary>
    /// Whole signature list plus the selected position, used both for replies and for the page's
    /// edits.
    /// </summary>
    private class SignaturesObj
    {
        public List<SignatureObj> Items { get; set; } = null!;
        public int SelectedIndex { get; set; }
    }

    /// <summary>
    /// Read-only snapshot for the signature editor; nothing here is bound back.
    /// </summary>
    private class SignatureEditorObj
    {
        public string FontName { get; set; } = null!;
        public int FontSize { get; set; }
        public IReadOnlyList<string> Installed { get; set; } = null!;
        public IReadOnlyList<string> Recent { get; set; } = null!;
        public string HeaderTheme { get; set; } = null!;
        public string FooterTheme { get; set; } = null!;
        public double EditorZoom { get; set; }
    }

    private class EditorThemeObj
    {
        public string Part { get; set; } = null!;
        public string Theme { get; set; } = null!;
    }

    private class EditorZoomObj
    {
        public double Zoom { get; set; }
    }

    private class RecentFontNameObj
    {
        public string FontName { get; set; } = null!;
    }

    /// <summary>
    /// Signature fields copied one for one in both directions, Id included, so the view model can
    /// match edited items.
    /// </summary>
    private class SignatureObj
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        public string SendDisplayName { get; set; } = null!;
        public string SendEmail { get; set; } = null!;
        public string ReplyToDisplayName { get; set; } = null!;
        public string ReplyToEmail { get; set; } = null!;
        public string HeaderContent { get; set; } = null!;
        public string FooterContent { get; set; } = null!;

        public static SignatureObj From(Signature item) => new SignatureObj
        {
            Id = item.Id,
            Name = item.Name,
            SendDisplayName = item.SendDisplayName,
            SendEmail = item.SendEmail,
            ReplyToDisplayName = item.ReplyToDisplayName,
            ReplyToEmail = item.ReplyToEmail,
            HeaderContent = item.HeaderContent,
            FooterContent = item.FooterContent
        };

        public Signature ToSignature() => new Signature
        {
            Id = Id,
            Name = Name,
            SendDisplayName = SendDisplayName,
            SendEmail = SendEmail,
            ReplyToDisplayName = ReplyToDisplayName,
            ReplyToEmail = ReplyToEmail,
            HeaderContent = HeaderContent,
            FooterContent = FooterContent
        };
    }

    /// <summary>
    /// Account list payload. SelectedSid names the account a dialog action targets, and AdminMode
    /// is filled only in replies.
    /// </summary>
    private class MailAccountsObj
    {
        public List<AccountObj> Accounts { get; set; } = null!;
        public string SelectedSid { get; set; } = null!;
        public bool AdminMode { get; set; }
    }

    /// <summary>
    /// One mail account in page form, combining editable settings with read-only state such as
    /// status, capabilities and type.
    /// </summary>
    private class AccountObj
    {
        public string Sid { get; set; } = null!;
        public string Email { get; set; } = null!;
        public string AccountType { get; set; } = null!;
        public string ServerType { get; set; } = null!;
        public bool CanSend { get; set; }
        public bool IsGroup { get; set; }
        public bool CanMigrate { get; set; }
        public bool LoginError { get; set; }
        public string? Status { get; set; }
        public string? StatusText { get; set; }
        public string SendDisplayName { get; set; } = null!;
        public string DataFilePath { get; set; } = null!;
        public int PollingIntervalMinutes { get; set; }
        public string ReceivingPeriod { get; set; } = null!;
        public string SavingPeriod { get; set; } = null!;
        public bool AutoSaveContact { get; set; }
        public bool KeepMessageStateLocalOnly { get; set; }
        public bool ShowMailNotification { get; set; }

        public ServerObj IncomingServer { get; set; } = null!;
        public ServerObj OutgoingServer { get; set; } = null!;

        public bool UseStartTlsIfSupported { get; set; }

        /// <summary>
        /// Maps one account item. Status fields stay null when the item has no status data.
        /// </summary>
        public static AccountObj From(OptionAccountViewItem item)
        {
            var statusData = item.StatusData;

            return new AccountObj
            {
                Sid = item.Sid,
                Email = item.Email,
                AccountType = item.AccountType.ToString(),
                ServerType = item.ServerType.ToString(),
                CanSend = item.GetAccountVM().CanSendMail,
                IsGroup = item.IsGroupMailbox,
                CanMigrate = item.CanMigrateToGraph || item.CanMigrateSharedMailboxToGraph,
                LoginError = statusData?.Status == NodeStatus.AuthenticationError,
                Status = statusData == null ? null : ConvertStatus(statusData.Status),
                StatusText = statusData == null ? null : BuildStatusText(statusData),
                SendDisplayName = item.SendDisplayName,
                DataFilePath = item.DataFilePath,
                PollingIntervalMinutes = item.PollingIntervalMinutes,
                ReceivingPeriod = item.ReceivingPeriod.ToString(),
                SavingPeriod = item.SavingPeriod.ToString(),
                AutoSaveContact = item.AutoSaveContact,
                KeepMessageStateLocalOnly = item.KeepMessageStateLocalOnly,
                ShowMailNotification = item.ShowMailNotification,
                IncomingServer = ServerObj.From(item.IncomingServer!),
                OutgoingServer = ServerObj.From(item.OutgoingServer!),
                UseStartTlsIfSupported = item.OutgoingServer?.UseStartTlsIfSupported ?? false
            };
        }

        /// <summary>
        /// Any of the four error bits gives "Error", a status exactly equal to Normal gives
        /// "Valid", and anything else gives null. For example, ConnectionError combined with
        /// SmtpError gives "Error".
        /// </summary>
        private static string? ConvertStatus(NodeStatus status)
        {
            if (HasSettingError(status))
            {
                return "Error";
            }
            else if (status == NodeStatus.Normal)
            {
                return "Valid";
            }
            return null;
        }

        /// <summary>
        /// Bitwise test: true if the status has at least one of the four error flags set, whatever
        /// other flags it has.
        /// </summary>
        private static bool HasSettingError(NodeStatus status)
        {
            return (status & (NodeStatus.AuthenticationError
                | NodeStatus.ConnectionError
                | NodeStatus.SmtpError
                | NodeStatus.StorageError)) != 0;
        }

        /// <summary>
        /// When several error flags are set, the first match in the order storage, authentication,
        /// SMTP, connection chooses the text. For example, AuthenticationError with ConnectionError
        /// gives the authentication text. The detail message follows after a blank line.
        /// </summary>
        private static string? BuildStatusText(NodeStatusData statusData)
        {
            if (statusData.Status.HasFlag(NodeStatus.StorageError))
            {
                return "Storage File Error. Please assign new file path.\n\nDetail: "
                    + statusData.Message;
            }
            else if (statusData.Status.HasFlag(NodeStatus.AuthenticationError))
            {
                return "Authentication Error. Please reauthenticate\n\nDetail: "
                    + statusData.Message;
            }
            else if (statusData.Status.HasFlag(NodeStatus.SmtpError))
            {
                return "SMTP Settings Error. Please check SMTP settings.\n\nDetail: "
                    + statusData.Message;
            }
            else if (statusData.Status.HasFlag(NodeStatus.ConnectionError))
            {
                return "Connection Error. Please check your connection.\n\nDetail: "
                       + statusData.Message;
            }
            else if (statusData.Status == NodeStatus.Normal)
            {
                return "Valid Connection";
            }

            return null;
        }

        /// <summary>
        /// Copies the editable fields onto the account item. Sid, type and status are not written
        /// back. The polling interval goes through ChangePollingInterval rather than a property.
        /// </summary>
        public void ApplyTo(OptionAccountViewItem item)
        {
            item.SendDisplayName = SendDisplayName;
            item.DataFilePath = DataFilePath;
            item.ChangePollingInterval(PollingIntervalMinutes);

            // Both periods are parsed from their enum names, so an unknown name throws after the
            // three fields above are already set.
            item.ReceivingPeriod = (MailReceivingPeriod)Enum.Parse(typeof(MailReceivingPeriod), ReceivingPeriod);
            item.SavingPeriod = (MailSavingPeriod)Enum.Parse(typeof(MailSavingPeriod), SavingPeriod);
            item.AutoSaveContact = AutoSaveContact;
            item.KeepMessageStateLocalOnly = KeepMessageStateLocalOnly;
            item.ShowMailNotification = ShowMailNotification;

            // Server settings apply only to IMAP accounts; for other types the incoming and
            // outgoing values from the page are ignored.
            if (item.AccountType == MailAccountType.ImapAccount)
            {
                IncomingServer?.ApplyTo(item.IncomingServer);
                OutgoingServer?.ApplyTo(item.OutgoingServer);
                if (item.OutgoingServer != null)
                {
                    // Written only when the item has an outgoing server.
                    item.OutgoingServer.UseStartTlsIfSupported = UseStartTlsIfSupported;
                }
            }
        }
    }

    private class ServerObj
    {
        public string Server { get; set; } = null!;
        public int Port { get; set; }
        public bool IsSslConnection { get; set; }

        /// <summary>
        /// Returns null for a null server, so a missing server reaches the page as null rather than
        /// an empty object.
        /// </summary>
        public static ServerObj? From(MailServer? server)
        {
            if (server != null)
            {
                return new ServerObj
                {
                    Server = server.Server,
                    Port = server.Port,
                    IsSslConnection = server.IsSslConnection
                };
            }
            return null;
        }

        /// <summary>
        /// Overwrites host, port and SSL flag on the given server.
        /// </summary>
        public void ApplyTo(MailServer server)
        {
            server.Server = Server;
            server.Port = Port;
            server.IsSslConnection = IsSslConnection;
        }
    }

    /// <summary>
    /// Compose defaults copied field for field in both directions.
    /// </summary>
    private class MailComposeObj
    {
        public string DefaultSenderSid { get; set; } = null!;
        public string DefaultFontName { get; set; } = null!;
        public int DefaultFontSize { get; set; }
        public bool DoNotIncludeOriginalMessageForReply { get; set; }

        public static MailComposeObj From(MailComposeSettings settings) => new MailComposeObj
        {
            DefaultSenderSid = settings.DefaultSenderSid,
            DefaultFontName = settings.DefaultFontName,
            DefaultFontSize = settings.DefaultFontSize,
            DoNotIncludeOriginalMessageForReply = 
                settings.DoNotIncludeOriginalMessageForReply
        };

        public MailComposeSettings ToSettings() => new MailComposeSettings
        {
            DefaultSenderSid = DefaultSenderSid,
            DefaultFontName = DefaultFontName,
            DefaultFontSize = DefaultFontSize,
            DoNotIncludeOriginalMessageForReply =
                DoNotIncludeOriginalMessageForReply
        };
    }

    private class MailComposeChoicesObj
    {
        public List<SenderObj> Senders { get; set; } = null!;
        public IReadOnlyList<string> InstalledFonts { get; set; } = null!;

        /// <summary>
        /// Reduces each sender account to its Sid and Email and adds the installed font names for
        /// the font picker.
        /// </summary>
        public static MailComposeChoicesObj From(List<MailAccount> senders)
        {
            return new MailComposeChoicesObj
            {
                Senders = senders.Select(account => new SenderObj
                {
                    Sid = account.Sid,
                    Email = account.Email
                }).ToList(),
                InstalledFonts = LanvaNo.Controls.EditContent.InstalledFontNames
            };
        }
    }

    private class SenderObj
    {
        public string Sid { get; set; } = null!;
        public string Email { get; set; } = null!;
    }

    /// <summary>
    /// Mail list display settings; the two layout options travel as LayoutOption names.
    /// </summary>
    private class MailDisplayObj
    {
        public bool ShowMessageAsThread { get; set; }
        public bool ShowProjectMessageAsThread { get; set; }
        public bool ShowThreadCount { get; set; }
        public string MailMessageLayoutOption { get; set; } = null!;
        public string ProjectMessageLayoutOption { get; set; } = null!;
        public int NotificationDurationSeconds { get; set; }

        public static MailDisplayObj From(UIOption option) => new MailDisplayObj
        {
            ShowMessageAsThread = option.ShowMessageAsThread,
            ShowProjectMessageAsThread = option.ShowProjectMessageAsThread,
            ShowThreadCount = option.ShowThreadCount,
            MailMessageLayoutOption = option.MailMessageLayoutOption.ToString(),
            ProjectMessageLayoutOption = option.ProjectMessageLayoutOption.ToString(),
            NotificationDurationSeconds = option.NotificationDurationSeconds
        };

        /// <summary>
        /// Writes onto an existing UIOption; a layout name that matches no member throws after the
        /// three thread flags are already set.
        /// </summary>
        public void ApplyTo(UIOption option)
        {
            option.ShowMessageAsThread = ShowMessageAsThread;
            option.ShowProjectMessageAsThread = ShowProjectMessageAsThread;
            option.ShowThreadCount = ShowThreadCount;
            option.MailMessageLayoutOption = (LayoutOption)Enum.Parse(typeof(LayoutOption), MailMessageLayoutOption);
            option.ProjectMessageLayoutOption = (LayoutOption)Enum.Parse(typeof(LayoutOption), ProjectMessageLayoutOption);
            option.NotificationDurationSeconds = NotificationDurationSeconds;
        }
    }

    /// <summary>
    /// Blacklist rules in page form.
    /// </summary>
    private class AntiSpamObj
    {
        public List<RuleObj> BlackList { get; set; } = null!;

        public static AntiSpamObj From(AntiSpamOption option) => new AntiSpamObj
        {
            BlackList = option.BlackList.Select(RuleObj.From).ToList()
        };

        /// <summary>
        /// Wraps the converted rules in a new ObservableCollection in the order received.
        /// </summary>
        public AntiSpamOption ToOption() => new AntiSpamOption
        {
            BlackList = new System.Collections.ObjectModel
                .ObservableCollection<AntiSpamRule>(BlackList.Select(rule => rule.ToRule()))
        };
    }

    /// <summary>
    /// One blacklist rule; Id, Name and Email are copied as sent.
    /// </summary>
    private class RuleObj
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        public string Email { get; set; } = null!;

        public static RuleObj From(AntiSpamRule rule) => new RuleObj
        {
            Id = rule.Id,
            Name = rule.Name,
            Email = rule.Email
        };

        public AntiSpamRule ToRule() => new AntiSpamRule
        {
            Id = Id,
            Name = Name,
            Email = Email
        };
    }

    /// <summary>
    /// Flattens analyzer accounts into rows, each with its account Sid, name, analyzable flag and
    /// folder tree.
    /// </summary>
    private class MmaAccountObj
    {
        public List<MmaAccountRowObj> Accounts { get; set; } = null!;

        public static MmaAccountObj From(IEnumerable<AnalyzerSettingAccountViewItem> accounts) => new MmaAccountObj
        {
            Accounts = accounts.Select(account => new MmaAccountRowObj
            {
                Sid = account.MailAccountVM.AccountData.Sid,
                Name = account.MailAccountVM.Name,
                IsAnalyzable = account.IsAnalyzableAccount,
                Folders = account.Folders.Select(MmaFolderObj.From).ToList()
            }).ToList()
        };
    }
    /// <summary>
    /// One account row. SaveMmaAccounts matches it by Sid and uses IsAnalyzable and Folders; Name
    /// is only displayed.
    /// </summary>
    private class MmaAccountRowObj
    {
        public string Sid { get; set; } = null!;
        public string Name { get; set; } = null!;
        public bool IsAnalyzable { get; set; }
        public List<MmaFolderObj> Folders { get; set; } = null!;
    }

    /// <summary>
    /// Folder node that nests to any depth through Folders, matching the view model's ChildFolders.
    /// </summary>
    private class MmaFolderObj
    {
        public string Sid { get; set; } = null!;
        public string Name { get; set; } = null!;
        public bool IsAnalyzable { get; set; }
        public List<MmaFolderObj> Folders { get; set; } = null!;

        /// <summary>
        /// Recurses through ChildFolders with the same method, so the whole subtree is copied; a
        /// leaf folder gets an empty list.
        /// </summary>
        public static MmaFolderObj From(AnalyzerSettingFolderViewItem folder)
        {
            return new MmaFolderObj
            {
                Sid = folder.MailFolderVM.FolderSid,
                Name = folder.MailFolderVM.Name,
                IsAnalyzable = folder.IsAnalyzableFolder,
                Folders = folder.ChildFolders.Select(From).ToList()
            };
        }
    }

    /// <summary>
    /// Analyzer operation settings; the periods and thread criteria travel as enum names, and the
    /// performance numbers are copied without range checks here.
    /// </summary>
    private class MmaOperationObj
    {
        public string CardSavingPeriod { get; set; } = null!;
        public string TonnageHistorySavingPeriod { get; set; } = null!;
        public string TonnageThreadCriteria { get; set; } = null!;
        public int MinPerformance { get; set; }
        public int MaxPerformance { get; set; }
        public int CpuPerformance { get; set; }

        public static MmaOperationObj From(AnalysisOption option) => new MmaOperationObj
        {
            CardSavingPeriod = option.CardSavingPeriod.ToString(),
            TonnageHistorySavingPeriod = option.TonnageHistorySavingPeriod.ToString(),
            TonnageThreadCriteria = option.TonnageThreadCriteria.ToString(),
            MinPerformance = option.MinPerformance,
            MaxPerformance = option.MaxPerformance,
            CpuPerformance = option.CpuPerformance
        };

        /// <summary>
        /// Each enum is parsed by its full type name; any unknown name throws before the option is
        /// built.
        /// </summary>
        public AnalysisOption ToOption() => new AnalysisOption
        {
            CardSavingPeriod = (LanvaNo.Types.Card.CardSavingPeriod)Enum.Parse(typeof(LanvaNo.Types.Card.CardSavingPeriod), CardSavingPeriod),
            TonnageHistorySavingPeriod = (LanvaNo.Types.Mma.TonnageHistorySavingPeriod)Enum.Parse(typeof(LanvaNo.Types.Mma.TonnageHistorySavingPeriod), TonnageHistorySavingPeriod),
            TonnageThreadCriteria = (LanvaNo.Types.Mma.TonnageThreadCriteria)Enum.Parse(typeof(LanvaNo.Types.Mma.TonnageThreadCriteria), TonnageThreadCriteria),
            MinPerformance = MinPerformance,
            MaxPerformance = MaxPerformance,
            CpuPerformance = CpuPerformance
        };
    }

    /// <summary>
    /// Matching ranges for the analyzer; only MatchingRange is an enum name, and the two numeric
    /// ranges are copied as sent.
    /// </summary>
    private class MmaMatchingObj
    {
        public int DwtOrQuantityRange { get; set; }
        public int DateRange { get; set; }
        public string MatchingRange { get; set; } = null!;

        public static MmaMatchingObj From(MatchingOption option) => new MmaMatchingObj
        {
            DwtOrQuantityRange = option.DwtOrQuantityRange,
            DateRange = option.DateRange,
            MatchingRange = option.MatchingRange.ToString()
        };
        public MatchingOption ToOption() => new MatchingOption
        {
            DwtOrQuantityRange = DwtOrQuantityRange,
            DateRange = DateRange,
            MatchingRange = (CardMatchingRange)Enum.Parse(typeof(CardMatchingRange), MatchingRange)
        };
    }
}
