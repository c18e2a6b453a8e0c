/*
 * Serves as the shared access point for the view models, models and managers of LanvaNo.ViewModel.
 * A static constructor stores the locator returned by RootInstanceFactory.Create in the static
 * instance field, and GetInstance hands out that same object. Instance properties pass their own
 * backing field to a matching resolver and return the result. Static Create and Get methods pass
 * the shared instance to a matching factory. Both routes rely on the static constructor having run
 * first, which the runtime ensures before any static member is used. The nested DispatcherAccessor
 * looks up the WPF dispatcher of the running application.
 */
using LanvaNo.ViewModel.BackgroundTask;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Vessel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

/// <summary>
/// 用以取得 LanvaNo.ViewModel 中的 ViewModel 及相關類別。
/// 
/// 使用方式：AppViewModelLocator.GetInstance().MessageWindowVM
/// </summary>
public partial class AppViewModelLocator : ViewModelLocatorBase, LanvaNo.ViewModel.IViewModelFactory, IManagerProvider, IAppLifetime {

    /// <summary>
    /// Returns the object stored by the static constructor rather than building a new one, so every
    /// caller receives whatever RootInstanceFactory.Create returned.
    /// </summary>
    public static AppViewModelLocator GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Builds a new PortalVM from this locator and keeps it in portalVM, so the PortalVM property
    /// afterwards returns this same object. A later call replaces the stored one. The static
    /// CreatePortal goes through PortalFactory instead and stores nothing.
    /// </summary>
    public LanvaNo.ViewModel.PortalVM CreatePortalVm()
    {
        portalVM = PortalVmBuilder.Build(this);
        return portalVM;
    }

    /// <summary>
    /// Resolves the message store from the host that ViewModelContextProvider gives for this
    /// locator. This route differs from the MessageStore property, which uses its backing field
    /// with MessageStoreResolver2, and from the static CreateMessageStore, which uses a factory.
    /// </summary>
    public IMessageStore GetMessageStore()
    {
        return MessageStoreResolver.Resolve(ViewModelContextProvider.GetHost(this));
    }

    /// <summary>
    /// Starts fetching the given mail item through the same host and returns the fetch task,
    /// passing null for the two trailing arguments. Callers await the returned task to learn when
    /// the fetch has completed.
    /// </summary>
    public Task LoadMailItem(IMailItem mailItem)
    {
        return MailItemFetcher.FetchAsync(ViewModelContextProvider.GetHost(this), mailItem, null, null);
    }

    /// <summary>
    /// This getter and the properties below each hand their backing field to their own resolver and
    /// return what the resolver gives, instead of returning the field directly.
    /// </summary>
    public IAddressBook GetAddressBook()
    {
        return AddressBookResolver.Resolve(addressBook);
    }

    public ICalendarService GetCalendarService()
    {
        return CalendarServiceResolver.Resolve(calendarService);
    }

    public IContactList GetContactList()
    {
        return ContactListResolver.Resolve(contactList);
    }

    public IProjectTree GetProjectTree()
    {
        return ProjectTreeResolver.Resolve(projectTree);
    }

    /// <summary>
    /// Unlike the neighbouring getters, returns the viewModelConfig field as it is, with no
    /// resolver in between.
    /// </summary>
    public LanvaNo.ViewModel.ViewModelConfig GetViewModelConfig()
    {
        return viewModelConfig;
    }

    public IMailAccountModel MailAccountModel
    {
        get { return MailAccountModelResolver.Resolve(mailAccountModel); }
    }

    public IComposeModel ComposeModel
    {
        get { return ComposeModelResolver.Resolve(composeModel); }
    }

    public ISignatureModel SignatureModel
    {
        get { return SignatureModelResolver.Resolve(signatureModel); }
    }

    public ICirculationModel CirculationModel
    {
        get { return CirculationModelResolver.Resolve(circulationModel); }
    }

    public ICirculationManager CirculationManager
    {
        get { return CirculationManagerResolver.Resolve(circulationManager); }
    }

    public IMmaModel MmaModel
    {
        get { return MmaModelResolver.Resolve(mmaModel); }
    }

    public IVesselModel VesselModel
    {
        get { return VesselModelResolver.Resolve(vesselModel); }
    }

    public IFavoritesModel FavoritesModel
    {
        get { return FavoritesModelResolver.Resolve(favoritesModel); }
    }

    public IOptionsModel OptionsModel
    {
        get { return OptionsModelResolver.Resolve(optionsModel); }
    }

    public IMailAccountManager MailAccountManager
    {
        get { return MailAccountManagerResolver.Resolve(mailAccountManager); }
    }

    public IFavoritesBox FavoritesBox
    {
        get { return FavoritesBoxResolver.Resolve(favoritesBox); }
    }

    public IPortalModel PortalModel
    {
        get { return PortalModelResolver.Resolve(portalModel); }
    }

    public IMailConnector MailConnector
    {
        get { return MailConnectorResolver.Resolve(mailConnector); }
    }

    public IAisManager AisManager
    {
        get { return AisManagerResolver.Resolve(aisManager); }
    }

    public IScheduleModel ScheduleModel
    {
        get { return ScheduleModelResolver.Resolve(scheduleModel); }
    }

    public IMailboxModel MailboxModel
    {
        get { return MailboxModelResolver.Resolve(mailboxModel); }
    }

    public IReportModel ReportModel
    {
        get { return ReportModelResolver.Resolve(reportModel); }
    }

    public IVsdManager VsdManager
    {
        get { return VsdManagerResolver.Resolve(vsdManager); }
    }

    public IAlertModel AlertModel
    {
        get { return AlertModelResolver.Resolve(alertModel); }
    }

    public IMessageStore MessageStore
    {
        get { return MessageStoreResolver2.Resolve(messageStore); }
    }

    public IFolderModel FolderModel
    {
        get { return FolderModelResolver.Resolve(folderModel); }
    }

    public ISearchModel SearchModel
    {
        get { return SearchModelResolver.Resolve(searchModel); }
    }

    public ITaskModel TaskModel
    {
        get { return TaskModelResolver.Resolve(taskModel); }
    }

    public IDraftModel DraftModel
    {
        get { return DraftModelResolver.Resolve(draftModel); }
    }

    public IInboxModel InboxModel
    {
        get { return InboxModelResolver.Resolve(inboxModel); }
    }

    public IArchiveModel ArchiveModel
    {
        get { return ArchiveModelResolver.Resolve(archiveModel); }
    }

    public IRoleModel RoleModel
    {
        get { return RoleModelResolver.Resolve(roleModel); }
    }

    public IUserModel UserModel
    {
        get { return UserModelResolver.Resolve(userModel); }
    }

    public IGroupModel GroupModel
    {
        get { return GroupModelResolver.Resolve(groupModel); }
    }

    public IStatusModel StatusModel
    {
        get { return StatusModelResolver.Resolve(statusModel); }
    }

    /// <summary>
    /// Typed as IRequestHandler although named SyncModel; the matching static factory method is
    /// CreateSyncModel.
    /// </summary>
    public IRequestHandler SyncModel
    {
        get { return SyncModelResolver.Resolve(syncModel); }
    }

    public ILogModel LogModel
    {
        get { return LogModelResolver.Resolve(logModel); }
    }

    /// <summary>
    /// Returns the IVsdDataManager resolved from vsdData, a different type from the IVsdManager
    /// returned by the VsdManager property above.
    /// </summary>
    public IVsdDataManager VsdData
    {
        get { return VsdDataResolver.Resolve(vsdData); }
    }

    /// <summary>
    /// Returns the dispatcher field directly, with no resolver applied.
    /// </summary>
    public LanvaNo.ViewModel.UIDispatcher Dispatcher
    {
        get { return dispatcher; }
    }

    public LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM BackgroundTaskManagerVM
    {
        get { return BackgroundTaskManagerResolver.Resolve(backgroundTaskManagerVM); }
    }

    public LanvaNo.ViewModel.MailAddressListVM MailAddressListVM
    {
        get { return MailAddressListResolver.Resolve(mailAddressListVM); }
    }

    public LanvaNo.ViewModel.MessageWindowVM MessageWindowVM
    {
        get { return MessageWindowResolver.Resolve(messageWindowVM); }
    }

    /// <summary>
    /// Returns only what CreatePortalVm last stored in portalVM; this property never builds a
    /// portal view model itself.
    /// </summary>
    public LanvaNo.ViewModel.PortalVM PortalVM
    {
        get { return portalVM; }
    }

    public LanvaNo.ViewModel.SignInVM SignInVM
    {
        get { return SignInResolver.Resolve(signInVM); }
    }

    public LanvaNo.ViewModel.Vessel.VesselListVM VesselListVM
    {
        get { return VesselListResolver.Resolve(vesselListVM); }
    }

    /// <summary>
    /// The static factory methods from here on ignore any particular locator object and always pass
    /// the shared instance to their factory. They can therefore be called without first obtaining a
    /// reference through GetInstance.
    /// </summary>
    public static IMailAccountModel CreateMailAccountModel()
    {
        return MailAccountModelFactory.Create(instance);
    }

    public static IComposeModel CreateComposeModel()
    {
        return ComposeModelFactory.Create(instance);
    }

    public static ISignatureModel CreateSignatureModel()
    {
        return SignatureModelFactory.Create(instance);
    }

    public static ICirculationModel CreateCirculationModel()
    {
        return CirculationModelFactory.Create(instance);
    }

    /// <summary>
    /// Despite the Get prefix, this method and the other Get methods below go through a factory's
    /// Create exactly as the Create methods do.
    /// </summary>
    public static ICirculationManager GetCirculationManager()
    {
        return CirculationManagerFactory.Create(instance);
    }

    public static IMmaModel CreateMmaModel()
    {
        return MmaModelFactory.Create(instance);
    }

    public static IVesselModel CreateVesselModel()
    {
        return VesselModelFactory.Create(instance);
    }

    public static IFavoritesModel CreateFavoritesModel()
    {
        return FavoritesModelFactory.Create(instance);
    }

    public static IOptionsModel CreateOptionsModel()
    {
        return OptionsModelFactory.Create(instance);
    }

    public static IMailAccountManager GetMailAccountManager()
    {
        return MailAccountManagerFactory.Create(instance);
    }

    public static IFavoritesBox GetFavoritesBox()
    {
        return FavoritesBoxFactory.Create(instance);
    }

    public static IPortalModel CreatePortalModel()
    {
        return PortalModelFactory.Create(instance);
    }

    public static IMailConnector CreateMailConnector()
    {
        return MailConnectorFactory.Create(instance);
    }

    public static IAisManager GetAisManager()
    {
        return AisManagerFactory.Create(instance);
    }

    public static IScheduleModel CreateScheduleModel()
    {
        return ScheduleModelFactory.Create(instance);
    }

    public static IMailboxModel CreateMailboxModel()
    {
        return MailboxModelFactory.Create(instance);
    }

    public static IReportModel CreateReportModel()
    {
        return ReportModelFactory.Create(instance);
    }

    public static IVsdManager CreateVsdManager()
    {
        return VsdManagerFactory.Create(instance);
    }

    public static IAlertModel CreateAlertModel()
    {
        return AlertModelFactory.Create(instance);
    }

    public static IMessageStore CreateMessageStore()
    {
        return MessageStoreFactory.Create(instance);
    }

    public static IFolderModel CreateFolderModel()
    {
        return FolderModelFactory.Create(instance);
    }

    public static ISearchModel CreateSearchModel()
    {
        return SearchModelFactory.Create(instance);
    }

    public static ITaskModel CreateTaskModel()
    {
        return TaskModelFactory.Create(instance);
    }

    public static IDraftModel CreateDraftModel()
    {
        return DraftModelFactory.Create(instance);
    }

    public static IInboxModel CreateInboxModel()
    {
        return InboxModelFactory.Create(instance);
    }

    public static IArchiveModel CreateArchiveModel()
    {
        return ArchiveModelFactory.Create(instance);
    }

    public static IRoleModel CreateRoleModel()
    {
        return RoleModelFactory.Create(instance);
    }

    public static IUserModel CreateUserModel()
    {
        return UserModelFactory.Create(instance);
    }

    public static IGroupModel CreateGroupModel()
    {
        return GroupModelFactory.Create(instance);
    }

    public static IStatusModel CreateStatusModel()
    {
        return StatusModelFactory.Create(instance);
    }

    public static IRequestHandler CreateSyncModel()
    {
        return SyncModelFactory.Create(instance);
    }

    /// <summary>
    /// Returns an IVsdDataManager from VsdDataFactory, the same type as the VsdData property; the
    /// IVsdManager kind comes from CreateVsdManager.
    /// </summary>
    public static IVsdDataManager GetVsdManager()
    {
        return VsdDataFactory.Create(instance);
    }

    public static ISettingsModel CreateSettingsModel()
    {
        return SettingsModelFactory.Create(instance);
    }

    /// <summary>
    /// Gives static callers the same host lookup that GetMessageStore and LoadMailItem use, applied
    /// to the shared instance.
    /// </summary>
    public static IDispatcherHost CreateDispatcherHost()
    {
        return ViewModelContextProvider.GetHost(instance);
    }

    public static IPrintModel CreatePrintModel()
    {
        return PrintModelFactory.Create(instance);
    }

    public static IExportModel CreateExportModel()
    {
        return ExportModelFactory.Create(instance);
    }

    public static IImportModel CreateImportModel()
    {
        return ImportModelFactory.Create(instance);
    }

    public static IBackupModel CreateBackupModel()
    {
        return BackupModelFactory.Create(instance);
    }

    public static LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM CreateBackgroundTaskManager()
    {
        return BackgroundTaskManagerFactory.Create(instance);
    }

    public static LanvaNo.ViewModel.MailAddressListVM CreateMailAddressList()
    {
        return MailAddressListFactory.Create(instance);
    }

    public static LanvaNo.ViewModel.MessageWindowVM CreateMessageWindow()
    {
        return MessageWindowFactory.Create(instance);
    }

    /// <summary>
    /// Builds a PortalVM through PortalFactory and returns it without storing it, so the PortalVM
    /// property does not see this object.
    /// </summary>
    public static LanvaNo.ViewModel.PortalVM CreatePortal()
    {
        return PortalFactory.Create(instance);
    }

    public static LanvaNo.ViewModel.SignInVM CreateSignIn()
    {
        return SignInFactory.Create(instance);
    }

    public static LanvaNo.ViewModel.Vessel.VesselListVM CreateVesselList()
    {
        return VesselListFactory.Create(instance);
    }

    /// <summary>
    /// Runs once, before the first use of any static member, so every static factory method above
    /// finds instance already set to the RootInstanceFactory result.
    /// </summary>
    static AppViewModelLocator()
    {
        instance = RootInstanceFactory.Create();
    }

    /// <summary>
    /// These private builders pass this locator rather than the shared instance. Their result goes
    /// back to the caller and is not kept in a field, unlike the result of CreatePortalVm.
    /// </summary>
    private LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM BuildBackgroundTaskManagerVm()
    {
        return BackgroundTaskManagerBuilder.Build(this);
    }

    private LanvaNo.ViewModel.MailAddressListVM BuildMailAddressListVm()
    {
        return MailAddressListBuilder.Build(this);
    }

    private LanvaNo.ViewModel.MessageWindowVM BuildMessageWindowVm()
    {
        return MessageWindowBuilder.Build(this);
    }

    private LanvaNo.ViewModel.SignInVM BuildSignInVm()
    {
        return SignInBuilder.Build(this);
    }

    private LanvaNo.ViewModel.Vessel.VesselListVM BuildVesselListVm()
    {
        return VesselListBuilder.Build(this);
    }

    [Serializable]
    internal sealed partial class DispatcherAccessor
    {
        /// <summary>
        /// Sets the static provider once for the nested class, before its first use.
        /// </summary>
        static DispatcherAccessor()
        {
            provider = DispatcherProvider.Create();
        }

        public DispatcherAccessor()
        {
        }

        /// <summary>
        /// Looks up the current WPF Application through ActiveWindowProvider and asks
        /// DispatcherAccess for that application's dispatcher.
        /// </summary>
        internal System.Windows.Threading.Dispatcher GetDispatcher()
        {
            Application application = ActiveWindowProvider.GetApplication();
            // When no application is found the method returns null instead of failing, so callers
            // must check for null before dispatching work.
            if (application == null)
            {
                return null;
            }
            return DispatcherAccess.GetDispatcher(application);
        }
    }
}
