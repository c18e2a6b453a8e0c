/*
 * Builds the program's services and view models lazily. Each is held in a Lazy<T> field and
 * created on the first read of its property through Resolve, and that one instance is shared from
 * then on. The constructor creates the UI dispatcher first, because the card page factory captures
 * it. It then assigns the lazies that need instance factory methods, and finally registers global
 * hooks: the card manager accessor, the storage option listener, the schedule view model in
 * VMLocator, and two master view models for mail analysis and projects. The class is partial; the
 * contacts part adds the address book.
 */
using LanvaNo.ViewModel;
using System;
using System.Threading.Tasks;

namespace MessageLauncher
{
    /// <summary>
    /// Declares no members, so a class can implement it without adding any code.
    /// </summary>
    public interface IServiceLocator { }

    public interface IMailServiceLocator { }

    public interface ITaskFactory { }

    /// <summary>A task whose results are handed to the UI thread through its dispatcher.</summary>
    public class AsyncTask
    {
        /// <summary>
        /// The dispatcher is stored as given, with no null check.
        /// </summary>
        public AsyncTask(IUIDispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public IUIDispatcher Dispatcher { get; }
    }

    /// <summary>Work that runs away from the UI thread.</summary>
    public class BackgroundTask
    {
        /// <summary>
        /// The delegate is stored as given; RunBackgroundTask later hands it to Task.Run.
        /// </summary>
        public BackgroundTask(Func<Task> work)
        {
            Work = work;
        }

        public Func<Task> Work { get; }
    }

    /// <summary>
    /// The composition root: each service and view model is made once, when first asked for.
    /// </summary>
    public partial class ViewModelFactory
    {
        private static readonly ViewModelFactory instance;

        /// <summary>
        /// This is the single UIDispatcher shared by the card page view model and GetUIDispatcher.
        /// It is assigned before any lazy factory that captures it.
        /// </summary>
        private readonly UIDispatcher dispatcher;
        private LanvaNo.ViewModel.PortalVM portalVM;

        /// <summary>
        /// A Lazy with no factory uses the type's public parameterless constructor. The default
        /// thread-safe mode lets only one of several concurrent first reads create the instance.
        /// </summary>
        private readonly Lazy<ServiceConfigManager> serviceConfigManager = new Lazy<ServiceConfigManager>();
        private readonly Lazy<TaskRunner> taskRunner = new Lazy<TaskRunner>();
        private readonly Lazy<ConfigManager> configManager = new Lazy<ConfigManager>();
        private readonly Lazy<LanvaNo.ViewModel.UserInterface.MessageWindowService> messageWindowService = new Lazy<LanvaNo.ViewModel.UserInterface.MessageWindowService>();
        private readonly Lazy<LanvaNo.ViewModel.Bridge.CirculationManager> circulationManager = new Lazy<LanvaNo.ViewModel.Bridge.CirculationManager>();
        private readonly Lazy<OptionService> optionService = new Lazy<OptionService>();
        /// <summary>
        /// Built through a factory so that SendPath and ReplyPath are set to the static methods
        /// before anyone receives the manager.
        /// </summary>
        private readonly Lazy<LanvaNo.ViewModel.Bridge.MailCirculationManager> mailCirculationManager = new Lazy<LanvaNo.ViewModel.Bridge.MailCirculationManager>(
            () => new LanvaNo.ViewModel.Bridge.MailCirculationManager
            {
                SendPath = LanvaNo.ViewModel.Bridge.MailCirculationManager.SendThroughAccountAsync,
                ReplyPath = LanvaNo.ViewModel.Bridge.MailCirculationManager.ReadRepliesThroughAccountAsync,
            });
        private readonly Lazy<LanvaNo.ViewModule.Option.OptionService> moduleOptionService = new Lazy<LanvaNo.ViewModule.Option.OptionService>();
        private readonly Lazy<SettingsService> settingsService = new Lazy<SettingsService>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.MailAccountManager> mailAccountManager = new Lazy<LanvaNo.ViewModel.Mail.MailAccountManager>();
        private readonly Lazy<LanvaNo.Types.Mail.Underlying.FavoritesBox> favoritesBox = new Lazy<LanvaNo.Types.Mail.Underlying.FavoritesBox>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.MailDataManager> mailDataManager = new Lazy<LanvaNo.ViewModel.Mail.MailDataManager>();
        private readonly Lazy<LanvaNo.ViewModel.Phishing.PhishingDetectManager> phishingDetectManager = new Lazy<LanvaNo.ViewModel.Phishing.PhishingDetectManager>();
        private readonly Lazy<LanvaNo.ViewModel.Vessel.AisManager> aisManager = new Lazy<LanvaNo.ViewModel.Vessel.AisManager>();
        private readonly Lazy<AuthManager> authManager = new Lazy<AuthManager>();
        private readonly Lazy<NotificationService> notificationService = new Lazy<NotificationService>();
        private readonly Lazy<LanvaNo.Types.Remote.RemoteConnectionConfigManager> remoteConnectionConfigManager = new Lazy<LanvaNo.Types.Remote.RemoteConnectionConfigManager>();
        private readonly Lazy<ClientStartupManager> clientStartupManager = new Lazy<ClientStartupManager>();
        private readonly Lazy<LanvaNo.ViewModule.MediaService> mediaService = new Lazy<LanvaNo.ViewModule.MediaService>();
        /// <summary>
        /// Fields without an initializer are filled in the constructor, because their factories are
        /// instance methods, which a field initializer cannot reference.
        /// </summary>
        private readonly Lazy<AsyncTask> sharedAsyncTask;
        private readonly Lazy<LanvaNo.ViewModel.UserInterface.FormService> formService = new Lazy<LanvaNo.ViewModel.UserInterface.FormService>();
        private readonly Lazy<LanvaNo.ViewModel.Hub.MessageHubManager> messageHubManager = new Lazy<LanvaNo.ViewModel.Hub.MessageHubManager>();
        private readonly Lazy<LanvaNo.ViewModule.TemporaryStorageManager> temporaryStorageManager = new Lazy<LanvaNo.ViewModule.TemporaryStorageManager>();
        private readonly Lazy<LanvaNo.ViewModel.Debug.GuiDiagnosticsManager> guiDiagnosticsManager = new Lazy<LanvaNo.ViewModel.Debug.GuiDiagnosticsManager>();
        private readonly Lazy<LanvaNo.ViewModel.Vessel.VesselManager> vesselManager = new Lazy<LanvaNo.ViewModel.Vessel.VesselManager>();
        private readonly Lazy<LanvaNo.ViewModel.Vessel.PortManager> portManager = new Lazy<LanvaNo.ViewModel.Vessel.PortManager>();
        private readonly Lazy<LanvaNo.ViewModel.Calendar.CalendarManager> calendarManager = new Lazy<LanvaNo.ViewModel.Calendar.CalendarManager>();
        private readonly Lazy<LanvaNo.ViewModel.Calendar.ScheduleManager> scheduleManager = new Lazy<LanvaNo.ViewModel.Calendar.ScheduleManager>();
        private readonly Lazy<LanvaNo.ViewModel.Seal.SealManager> sealManager = new Lazy<LanvaNo.ViewModel.Seal.SealManager>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.AttachmentManager> attachmentManager = new Lazy<LanvaNo.ViewModel.Mail.AttachmentManager>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.SignatureManager> signatureManager = new Lazy<LanvaNo.ViewModel.Mail.SignatureManager>();
        private readonly Lazy<LanvaNo.ViewModel.Web.WebViewManager> webViewManager = new Lazy<LanvaNo.ViewModel.Web.WebViewManager>();
        private readonly Lazy<LanvaNo.ViewModel.Vessel.VsdManager> vsdManager = new Lazy<LanvaNo.ViewModel.Vessel.VsdManager>();
        private readonly Lazy<ThemeService> themeService = new Lazy<ThemeService>();
        private readonly Lazy<ClipboardService> clipboardService = new Lazy<ClipboardService>();
        private readonly Lazy<PrintService> printService = new Lazy<PrintService>();
        private readonly Lazy<LogService> logService = new Lazy<LogService>();
        private readonly Lazy<UpdateService> updateService = new Lazy<UpdateService>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.MailEditor> mailEditor = new Lazy<LanvaNo.ViewModel.Mail.MailEditor>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.MailViewer> mailViewer = new Lazy<LanvaNo.ViewModel.Mail.MailViewer>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.SearchContext> searchContext = new Lazy<LanvaNo.ViewModel.Mail.SearchContext>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.ExportContext> exportContext = new Lazy<LanvaNo.ViewModel.Mail.ExportContext>();
        private readonly Lazy<LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM> backgroundTaskManagerVM;
        private readonly Lazy<MailAddressListVM> mailAddressListVM;
        private readonly Lazy<MessageWindowVM> messageWindowVM;
        private readonly Lazy<SignInVM> signInVM;
        private readonly Lazy<LanvaNo.ViewModel.Vessel.VesselListVM> vesselListVM;
        /// <summary>
        /// Created eagerly with the factory, unlike the lazy fields around it.
        /// </summary>
        private readonly ViewModelConfig viewModelConfig = new ViewModelConfig();
        private readonly Lazy<LanvaNo.ViewModel.Card.CardPageVM> cardPageVM;
        /// <summary>
        /// Also read by the card manager built for the card page and by the storage option
        /// listener.
        /// </summary>
        private readonly Lazy<LanvaNo.ViewModel.Vessel.VesselManagerVM> vesselManagerVM = new Lazy<LanvaNo.ViewModel.Vessel.VesselManagerVM>();
        private readonly Lazy<LanvaNo.ViewModel.Area.AreaManagerVM> areaManagerVM = new Lazy<LanvaNo.ViewModel.Area.AreaManagerVM>();
        private readonly Lazy<LanvaNo.ViewModel.Project.ProjectVM> projectVM = new Lazy<LanvaNo.ViewModel.Project.ProjectVM>();
        private readonly Lazy<LanvaNo.ViewModel.Mail.MailVM> mailVM = new Lazy<LanvaNo.ViewModel.Mail.MailVM>();

        /// <summary>
        /// Private, so instances can be made only from inside this class.
        /// </summary>
        private ViewModelFactory()
        {
            // The view models reach the UI thread through WPF's dispatcher of the running application.
            dispatcher = new UIDispatcher(action =>
            {
                // With no application dispatcher, or on the thread that owns it, the action runs
                // at once on the calling thread. Any other thread is marshalled through Invoke,
                // which blocks until the UI thread has run the action.
                var wpfDispatcher = ApplicationDispatcher.current.GetApplicationDispatcher();
                if (wpfDispatcher == null || wpfDispatcher.CheckAccess())
                    action();
                else
                    wpfDispatcher.Invoke(action);
            });
            sharedAsyncTask = new Lazy<AsyncTask>(CreateAsyncTask);
            backgroundTaskManagerVM = new Lazy<LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM>(CreateBackgroundTaskManagerVM);
            mailAddressListVM = new Lazy<MailAddressListVM>(CreateMailAddressListVM);
            messageWindowVM = new Lazy<MessageWindowVM>(CreateMessageWindowVM);
            signInVM = new Lazy<SignInVM>(CreateSignInVM);
            vesselListVM = new Lazy<LanvaNo.ViewModel.Vessel.VesselListVM>(CreateVesselListVM);
            // The user's cards are kept in the storage page's card database.
            cardPageVM = new Lazy<LanvaNo.ViewModel.Card.CardPageVM>(() => new LanvaNo.ViewModel.Card.CardPageVM(
                new LanvaNo.ViewModel.Card.CardManagerVM(new LanvaNo.ViewModel.Card.CardManager(new LanvaNo.ViewModel.Card.CardStore(
                    () => LanvaNo.ViewModule.Option.OptionService.Instance.GetOption().CardDbFilePath)) { Vessels = VesselManagerVM }), dispatcher));
            // ListenForCardMail receives the lazy assigned just above, and the field is replaced
            // by what it returns. This must follow that assignment, and CardPageVM resolves the
            // returned lazy.
            cardPageVM = ListenForCardMail(cardPageVM);
            // The mail list and view read the cards made from mails from the card tab's manager.
            LanvaNo.ViewModel.Card.CardManager.Current = () => CardPageVM.CardManagerVM.CardManager;
            // Reads the storage option now, so the first comparison is made against the values
            // current at construction.
            FollowStorageOption();
            // Unlike the lazy services, the schedule view model is created with the factory and
            // stored in VMLocator, where ScheduleManagerVM reads it back.
            VMLocator.ScheduleManager = new LanvaNo.ViewModel.Schedule.ScheduleManagerVM(ScheduleManager);
            // Mail analysis: one view model, which the analysis page's handler finds as the master.
            LanvaNo.ViewModel.Mma.ViewModelSource.SetMasterViewModel(new LanvaNo.ViewModel.Mma.MmaManagerVM(
                new LanvaNo.ViewModel.Mma.MmaManager(new LanvaNo.ViewModel.Mma.MmaService())).FollowAnalyzedAccounts().FollowThreadCriteria());
            // The projects, found the same way by the mail rules that keep mails in a project.
            LanvaNo.ViewModel.Mma.ViewModelSource.SetMasterViewModel(ProjectVM);
        }

        /// <summary>
        /// The first read runs the factory above, which builds the card store, manager and view
        /// model and also resolves VesselManagerVM.
        /// </summary>
        public LanvaNo.ViewModel.Card.CardPageVM CardPageVM => Resolve(cardPageVM);

        /// <summary>
        /// Once the storage page puts the card or vessel database elsewhere, the cards and vessels
        /// are read from there, and the vessel page is told (ServiceLoader).
        /// </summary>
        private void FollowStorageOption()
        {
            // Captured by the handler's closure and replaced on each storage save, so every save
            // is compared with the previous one.
            var storage = LanvaNo.ViewModule.Option.OptionService.Instance.GetOption();
            LanvaNo.Types.Option.OptionStore.Saved += (name, option) =>
            {
                // Saves of any other option type are ignored.
                if (option is not LanvaNo.Types.Option.StorageOption saved)
                    return;
                var old = storage;
                // The handler keeps saved.Clone() rather than saved itself as the baseline for the
                // next comparison.
                storage = (LanvaNo.Types.Option.StorageOption)saved.Clone();
                // Example: the card path changes from A to B before the card page was ever opened.
                // IsValueCreated is false, so no refresh runs and the save does not create the
                // card page.
                if (saved.CardDbFilePath != old.CardDbFilePath && cardPageVM.IsValueCreated)
                    CardPageVM.CardManagerVM.CardManager.Refresh();
                // A vessel path change always refreshes VesselManagerVM, creating it if needed,
                // and passes the old and new paths on.
                if (saved.VesselDbFilePath != old.VesselDbFilePath)
                {
                    VesselManagerVM.Refresh();
                    // The returned task is discarded, so the handler does not wait for it and does
                    // not observe its failure.
                    _ = LanvaNo.Controls.Vessel.ServiceLoader.Default.RaiseVesselPathChanged(old.VesselDbFilePath, saved.VesselDbFilePath);
                }
            };
        }

        public ThemeService ThemeService => Resolve(themeService);
        public ClipboardService ClipboardService => Resolve(clipboardService);
        public PrintService PrintService => Resolve(printService);
        public LogService LogService => Resolve(logService);
        public UpdateService UpdateService => Resolve(updateService);
        public LanvaNo.ViewModel.Vessel.VesselManagerVM VesselManagerVM => Resolve(vesselManagerVM);
        public LanvaNo.ViewModel.Area.AreaManagerVM AreaManagerVM => Resolve(areaManagerVM);
        /// <summary>The project tab's view model; the tab loads it (LoadAsync) once the user has signed in.</summary>
        public LanvaNo.ViewModel.Project.ProjectVM ProjectVM => Resolve(projectVM);
        /// <summary>The schedule tab's view model (the one that the schedule page's handler reaches through VMLocator).</summary>
        public LanvaNo.ViewModel.Schedule.ScheduleManagerVM ScheduleManagerVM => VMLocator.ScheduleManager;
        /// <summary>The mail view model, made once, that the schedule tab opens the options with.</summary>
        public LanvaNo.ViewModel.Mail.MailVM MailVM => Resolve(mailVM);

        /// <summary>
        /// For lazies built with a factory delegate, an exception thrown by that factory is cached
        /// and rethrown on every later read.
        /// </summary>
        private static T Resolve<T>(Lazy<T> service) => service.Value;

        /// <summary>
        /// Always the dispatcher made in the constructor.
        /// </summary>
        private IUIDispatcher GetUIDispatcher() => dispatcher;

        /// <summary>
        /// Makes a new AsyncTask on each call, unlike sharedAsyncTask, which holds one.
        /// </summary>
        private static AsyncTask GetAsyncTask(IUIDispatcher uiDispatcher) => new AsyncTask(uiDispatcher);

        /// <summary>
        /// Runs the task's work on the thread pool after an optional delay; with a timeout, the
        /// returned task fails when the work takes longer.
        /// </summary>
        private static async Task RunBackgroundTask(IUIDispatcher uiDispatcher, BackgroundTask task, int? delayMilliseconds, int? timeoutMilliseconds)
        {
            // The delay finishes before Task.Run, so the work does not start until it has elapsed.
            // Task.Delay rejects negative values other than -1, which waits forever.
            if (delayMilliseconds.HasValue)
                await Task.Delay(delayMilliseconds.Value);
            // The Task.Run overload for Func<Task> unwraps, so this task completes when the
            // asynchronous work itself completes.
            var work = Task.Run(task.Work);
            if (timeoutMilliseconds.HasValue)
                await work.WaitAsync(TimeSpan.FromMilliseconds(timeoutMilliseconds.Value));
            else
                await work;
        }

        internal sealed partial class ApplicationDispatcher
        {
            internal static readonly ApplicationDispatcher current;
        }
    }
}
