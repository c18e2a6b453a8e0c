/*
 * Exposes one shared factory object from which view models and services are obtained, both as
 * instance members and as static Get* methods. A static constructor creates that object once, and
 * the static getters forward to its instance members, so both routes read the same backing fields.
 * Most properties pass their private field to Resolve, while the dispatcher, the view model config
 * and PortalVM return their field as is, and PortalVM is set by CreatePortalVM. The nested
 * ApplicationDispatcher looks up the dispatcher of the running WPF application. Warning CS1591 for
 * public members without XML comments is off for the whole file.
 */
#pragma warning disable 1591

namespace MessageLauncher {
    
    
    public partial class ViewModelFactory : IServiceLocator, LanvaNo.ViewModel.IViewModelFactory, IMailServiceLocator, ITaskFactory {
        
        /// <summary>
        /// Returns the object the static constructor stored in instance; every caller gets that
        /// same object, and the static Get* methods below also read from it.
        /// </summary>
        public static ViewModelFactory GetInstance()
        {
            return instance;
        }
        
        /// <summary>
        /// PortalVMを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.PortalVM CreatePortalVM()
        {
            // Each call builds a new PortalVM with this factory and replaces the stored one. From
            // then on the PortalVM property and GetPortalVM return the newest object, and earlier
            // ones are no longer reachable through this class.
            portalVM = new LanvaNo.ViewModel.PortalVM(this);
            return portalVM;
        }
        
        /// <summary>
        /// IAsyncTaskを作成する
        /// </summary>
        /// <returns>戻り値</returns>
        public AsyncTask CreateAsyncTask()
        {
            // Unlike SharedAsyncTask, this asks GetAsyncTask for a task on every call and passes
            // it the UI dispatcher from GetUIDispatcher.
            return GetAsyncTask(this.GetUIDispatcher());
        }
        
        /// <summary>
        /// BackgroundTaskを実行する
        /// </summary>
        /// <param name="task">処理対象オブジェクト</param>
        /// <returns>戻り値</returns>
        public System.Threading.Tasks.Task RunBackgroundTask(BackgroundTask task)
        {
            // Both int? arguments are passed as null, and the current UI dispatcher is taken at
            // call time, not stored.
            return RunBackgroundTask(this.GetUIDispatcher(), task, default(int?), default(int?));
        }
        
        public LanvaNo.ViewModel.Mail.MailEditor CreateMailEditor()
        {
            // Although named Create, this and the three methods below do not call new; they hand
            // their field to Resolve, the same route the service properties use.
            return Resolve(mailEditor);
        }
        
        public LanvaNo.ViewModel.Mail.MailViewer CreateMailViewer()
        {
            return Resolve(mailViewer);
        }
        
        public LanvaNo.ViewModel.Mail.SearchContext CreateSearchContext()
        {
            return Resolve(searchContext);
        }
        
        public LanvaNo.ViewModel.Mail.ExportContext CreateExportContext()
        {
            return Resolve(exportContext);
        }
        
        public LanvaNo.ViewModel.ViewModelConfig GetViewModelConfig()
        {
            // Returns the field directly, without Resolve, so callers see whatever the field holds
            // at that moment.
            return viewModelConfig;
        }
        
        public LanvaNo.ViewModel.ServiceConfigManager ServiceConfigManager
        {
            get {
                // Each service property from here to VsdManager has the same shape: it hands its
                // own private field to Resolve and returns the result. A new service is added the
                // same way, with a field, a property and, if needed, a static Get* method.
                return Resolve(serviceConfigManager);
            }
        }
        
        public LanvaNo.ViewModel.TaskRunner TaskRunner
        {
            get {
                return Resolve(taskRunner);
            }
        }
        
        /// <summary>
        /// Config管理を取得
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.ConfigManager ConfigManager
        {
            get {
                return Resolve(configManager);
            }
        }
        
        public LanvaNo.ViewModel.UserInterface.MessageWindowService MessageWindowService
        {
            get {
                return Resolve(messageWindowService);
            }
        }
        
        public LanvaNo.ViewModel.Bridge.CirculationManager CirculationManager
        {
            get {
                return Resolve(circulationManager);
            }
        }
        
        public LanvaNo.ViewModel.OptionService OptionService
        {
            get {
                // Two distinct types share the simple name OptionService: this property returns
                // the one from LanvaNo.ViewModel, and ModuleOptionService below returns the one
                // from LanvaNo.ViewModule.Option. Pick by namespace when changing either.
                return Resolve(optionService);
            }
        }
        
        public LanvaNo.ViewModel.Bridge.MailCirculationManager MailCirculationManager
        {
            get {
                return Resolve(mailCirculationManager);
            }
        }
        
        public LanvaNo.ViewModule.Option.OptionService ModuleOptionService
        {
            get {
                return Resolve(moduleOptionService);
            }
        }
        
        public LanvaNo.ViewModel.SettingsService SettingsService
        {
            get {
                return Resolve(settingsService);
            }
        }
        
        public LanvaNo.ViewModel.Mail.MailAccountManager MailAccountManager
        {
            get {
                return Resolve(mailAccountManager);
            }
        }
        
        public LanvaNo.Types.Mail.Underlying.FavoritesBox FavoritesBox
        {
            get {
                // The return type lives in the Types namespace rather than ViewModel, but it is
                // reached through Resolve like the other services.
                return Resolve(favoritesBox);
            }
        }
        
        public LanvaNo.ViewModel.Mail.MailDataManager MailDataManager
        {
            get {
                return Resolve(mailDataManager);
            }
        }
        
        public LanvaNo.ViewModel.Phishing.PhishingDetectManager PhishingDetectManager
        {
            get {
                return Resolve(phishingDetectManager);
            }
        }
        
        public LanvaNo.ViewModel.Vessel.AisManager AisManager
        {
            get {
                return Resolve(aisManager);
            }
        }
        
        public LanvaNo.ViewModel.AuthManager AuthManager
        {
            get {
                // The property is named AuthManager, while its static counterpart further down is
                // GetAuthenticationManager.
                return Resolve(authManager);
            }
        }
        
        public LanvaNo.ViewModel.NotificationService NotificationService
        {
            get {
                return Resolve(notificationService);
            }
        }
        
        /// <summary>
        /// リモートデスクトップの接続情報管理を取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.Types.Remote.RemoteConnectionConfigManager RemoteConnectionConfigManager
        {
            get {
                // Reached through Resolve like the services around it.
                return Resolve(remoteConnectionConfigManager);
            }
        }
        
        public LanvaNo.ViewModel.ClientStartupManager ClientStartupManager
        {
            get {
                return Resolve(clientStartupManager);
            }
        }
        
        public LanvaNo.ViewModule.MediaService MediaService
        {
            get {
                return Resolve(mediaService);
            }
        }
        
        public AsyncTask SharedAsyncTask
        {
            get {
                // Shared through the stored field, in contrast to CreateAsyncTask, which asks
                // GetAsyncTask on every call.
                return Resolve(sharedAsyncTask);
            }
        }
        
        public LanvaNo.ViewModel.UserInterface.FormService FormService
        {
            get {
                return Resolve(formService);
            }
        }
        
        public LanvaNo.ViewModel.Hub.MessageHubManager MessageHubManager
        {
            get {
                // The matching static getter is named GetHubManager, not GetMessageHubManager.
                return Resolve(messageHubManager);
            }
        }
        
        public LanvaNo.ViewModule.TemporaryStorageManager TemporaryStorageManager
        {
            get {
                return Resolve(temporaryStorageManager);
            }
        }
        
        public LanvaNo.ViewModel.Debug.GuiDiagnosticsManager GuiDiagnosticsManager
        {
            get {
                return Resolve(guiDiagnosticsManager);
            }
        }
        
        public LanvaNo.ViewModel.Vessel.VesselManager VesselManager
        {
            get {
                return Resolve(vesselManager);
            }
        }
        
        public LanvaNo.ViewModel.Vessel.PortManager PortManager
        {
            get {
                return Resolve(portManager);
            }
        }
        
        public LanvaNo.ViewModel.Calendar.CalendarManager CalendarManager
        {
            get {
                return Resolve(calendarManager);
            }
        }
        
        public LanvaNo.ViewModel.Calendar.ScheduleManager ScheduleManager
        {
            get {
                return Resolve(scheduleManager);
            }
        }
        
        public LanvaNo.ViewModel.Seal.SealManager SealManager
        {
            get {
                return Resolve(sealManager);
            }
        }
        
        public LanvaNo.ViewModel.Mail.AttachmentManager AttachmentManager
        {
            get {
                return Resolve(attachmentManager);
            }
        }
        
        public LanvaNo.ViewModel.Mail.SignatureManager SignatureManager
        {
            get {
                return Resolve(signatureManager);
            }
        }
        
        public LanvaNo.ViewModel.Web.WebViewManager WebViewManager
        {
            get {
                return Resolve(webViewManager);
            }
        }
        
        public LanvaNo.ViewModel.Vessel.VsdManager VsdManager
        {
            get {
                return Resolve(vsdManager);
            }
        }
        
        /// <summary>
        /// IUIDispatcherを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.UIDispatcher Dispatcher
        {
            get {
                // Returns the stored field as it is. GetCurrentUIDispatcher instead calls
                // GetUIDispatcher, so the two are separate routes to a dispatcher.
                return dispatcher;
            }
        }
        
        /// <summary>
        /// BackgroundTaskManagerVMを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM BackgroundTaskManagerVM
        {
            get {
                // The view model properties from here down go through Resolve on their own fields,
                // except PortalVM. The private Create* methods near the end build instances of
                // these same types.
                return Resolve(backgroundTaskManagerVM);
            }
        }
        
        /// <summary>
        /// MailAddressListVMを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.MailAddressListVM MailAddressListVM
        {
            get {
                return Resolve(mailAddressListVM);
            }
        }
        
        /// <summary>
        /// MessageWindowVMを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.MessageWindowVM MessageWindowVM
        {
            get {
                return Resolve(messageWindowVM);
            }
        }
        
        /// <summary>
        /// PortalVMを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.PortalVM PortalVM
        {
            get {
                // No Resolve here: the field is the one CreatePortalVM assigns, so its value
                // depends on whether and when that method has run.
                return portalVM;
            }
        }
        
        /// <summary>
        /// SignInVMを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.SignInVM SignInVM
        {
            get {
                // Reached through Resolve on its field, like the other view model properties.
                return Resolve(signInVM);
            }
        }
        
        /// <summary>
        /// VesselListVMを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public LanvaNo.ViewModel.Vessel.VesselListVM VesselListVM
        {
            get {
                return Resolve(vesselListVM);
            }
        }
        
        public static LanvaNo.ViewModel.ServiceConfigManager GetServiceConfigManager()
        {
            // Each static getter from here on forwards to the matching member of instance, so
            // static and instance access use the same backing fields and follow the same Resolve
            // or direct-field path.
            return instance.ServiceConfigManager;
        }
        
        public static LanvaNo.ViewModel.TaskRunner GetTaskRunner()
        {
            return instance.TaskRunner;
        }
        
        /// <summary>
        /// Config管理を取得
        /// </summary>
        /// <returns>戻り値</returns>
        public static LanvaNo.ViewModel.ConfigManager GetConfigManager()
        {
            return instance.ConfigManager;
        }
        
        public static LanvaNo.ViewModel.UserInterface.MessageWindowService GetMessageWindowService()
        {
            return instance.MessageWindowService;
        }
        
        /// <summary>
        /// CirculationManagerを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public static LanvaNo.ViewModel.Bridge.CirculationManager GetCirculationManager()
        {
            return instance.CirculationManager;
        }
        
        public static LanvaNo.ViewModel.OptionService GetOptionService()
        {
            return instance.OptionService;
        }
        
        public static LanvaNo.ViewModel.Bridge.MailCirculationManager GetMailCirculationManager()
        {
            return instance.MailCirculationManager;
        }
        
        public static LanvaNo.ViewModule.Option.OptionService GetModuleOptionService()
        {
            return instance.ModuleOptionService;
        }
        
        public static LanvaNo.ViewModel.SettingsService GetSettingsService()
        {
            return instance.SettingsService;
        }
        
        /// <summary>
        /// MailAccountManagerを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public static LanvaNo.ViewModel.Mail.MailAccountManager GetMailAccountManager()
        {
            return instance.MailAccountManager;
        }
        
        /// <summary>
        /// お気に入り箱を取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public static LanvaNo.Types.Mail.Underlying.FavoritesBox GetFavoritesBox()
        {
            return instance.FavoritesBox;
        }
        
        /// <summary>
        /// MailDataManagerを取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public static LanvaNo.ViewModel.Mail.MailDataManager GetMailDataManager()
        {
            return instance.MailDataManager;
        }
        
        public static LanvaNo.ViewModel.Phishing.PhishingDetectManager GetPhishingDetectManager()
        {
            return instance.PhishingDetectManager;
        }
        
        /// <summary>
        /// AisManagerを取得
        /// </summary>
        /// <returns>戻り値</returns>
        public static LanvaNo.ViewModel.Vessel.AisManager GetAisManager()
        {
            return instance.AisManager;
        }
        
        public static LanvaNo.ViewModel.AuthManager GetAuthenticationManager()
        {
            // The name differs from the property it forwards to, AuthManager.
            return instance.AuthManager;
        }
        
        public static LanvaNo.ViewModel.NotificationService GetNotificationService()
        {
            return instance.NotificationService;
        }
        
        /// <summary>
        /// リモートデスクトップの接続情報管理を取得する
        /// </summary>
        /// <returns>戻り値</returns>
        public static LanvaNo.Types.Remote.RemoteConnectionConfigManager GetRemoteConnectionConfigManager()
        {
            return instance.RemoteConnectionConfigManager;
        }
        
        public static LanvaNo.ViewModel.ClientStartupManager GetClientStartupManager()
        {
            return instance.ClientStartupManager;
        }
        
        public static LanvaNo.ViewModule.MediaService GetMediaService()
        {
            return instance.MediaService;
        }
        
        public static AsyncTask GetSharedAsyncTask()
        {
            return instance.SharedAsyncTask;
        }
        
        public static LanvaNo.ViewModel.UserInterface.FormService GetFormService()
        {
            return instance.FormService;
        }
        
        public static LanvaNo.ViewModel.Hub.MessageHubManager GetHubManager()
        {
            // Forwards to the MessageHubManager property even though the method name says
            // HubManager.
            return instance.MessageHubManager;
        }
        
        public static LanvaNo.ViewModule.TemporaryStorageManager GetTemporaryStorageManager()
        {
            return instance.TemporaryStorageManager;
        }
        
        public static LanvaNo.ViewModel.Debug.GuiDiagnosticsManager GetGuiDiagnosticsManager()
        {
            return instance.GuiDiagnosticsManager;
        }
        
        public static LanvaNo.ViewModel.Vessel.VesselManager GetVesselManager()
        {
            return instance.VesselManager;
        }
        
        public static LanvaNo.ViewModel.Vessel.PortManager GetPortManager()
        {
            return instance.PortManager;
        }
        
        public static LanvaNo.ViewModel.Calendar.CalendarManager GetCalendarManager()
        {
            return instance.CalendarManager;
        }
        
        public static LanvaNo.ViewModel.Calendar.ScheduleManager GetScheduleManager()
        {
            return instance.ScheduleManager;
        }
        
        public static LanvaNo.ViewModel.Seal.SealManager GetSealManager()
        {
            return instance.SealManager;
        }
        
        public static LanvaNo.ViewModel.Mail.AttachmentManager GetAttachmentManager()
        {
            return instance.AttachmentManager;
        }
        
        public static LanvaNo.ViewModel.Mail.SignatureManager GetSignatureManager()
        {
            return instance.SignatureManager;
        }
        
        public static LanvaNo.ViewModel.Vessel.VsdManager GetVsdManager()
        {
            return instance.VsdManager;
        }
        
        public static LanvaNo.ViewModel.ThemeService GetThemeService()
        {
            // Forwards to the ThemeService member of instance, like the getters around it.
            return instance.ThemeService;
        }
        
        public static LanvaNo.ViewModel.IUIDispatcher GetCurrentUIDispatcher()
        {
            // Typed as the IUIDispatcher interface and backed by GetUIDispatcher rather than by
            // the Dispatcher property.
            return instance.GetUIDispatcher();
        }
        
        public static LanvaNo.ViewModel.ClipboardService GetClipboardService()
        {
            return instance.ClipboardService;
        }
        
        public static LanvaNo.ViewModel.PrintService GetPrintService()
        {
            return instance.PrintService;
        }
        
        public static LanvaNo.ViewModel.LogService GetLogService()
        {
            return instance.LogService;
        }
        
        public static LanvaNo.ViewModel.UpdateService GetUpdateService()
        {
            return instance.UpdateService;
        }
        
        public static LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM GetBackgroundTaskManagerVM()
        {
            return instance.BackgroundTaskManagerVM;
        }
        
        public static LanvaNo.ViewModel.MailAddressListVM GetMailAddressListVM()
        {
            return instance.MailAddressListVM;
        }
        
        public static LanvaNo.ViewModel.MessageWindowVM GetMessageWindowVM()
        {
            return instance.MessageWindowVM;
        }
        
        public static LanvaNo.ViewModel.PortalVM GetPortalVM()
        {
            // Returns the same field as the PortalVM property, set by the latest CreatePortalVM
            // call.
            return instance.PortalVM;
        }
        
        public static LanvaNo.ViewModel.SignInVM GetSignInVM()
        {
            return instance.SignInVM;
        }
        
        public static LanvaNo.ViewModel.Vessel.VesselListVM GetVesselListVM()
        {
            return instance.VesselListVM;
        }
        
        static ViewModelFactory()
        {
            // The CLR runs a static constructor once, before the first static member is used or
            // the first instance is made. So instance is set before GetInstance or any static Get*
            // method reads it.
            instance = new ViewModelFactory();
        }
        
        private LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM CreateBackgroundTaskManagerVM()
        {
            // Each private Create* method from here builds a new view model and passes this
            // factory to its constructor.
            return new LanvaNo.ViewModel.BackgroundTask.BackgroundTaskManagerVM(this);
        }
        
        private LanvaNo.ViewModel.MailAddressListVM CreateMailAddressListVM()
        {
            return new LanvaNo.ViewModel.MailAddressListVM(this);
        }
        
        private LanvaNo.ViewModel.MessageWindowVM CreateMessageWindowVM()
        {
            return new LanvaNo.ViewModel.MessageWindowVM(this);
        }
        
        private LanvaNo.ViewModel.SignInVM CreateSignInVM()
        {
            return new LanvaNo.ViewModel.SignInVM(this);
        }
        
        private LanvaNo.ViewModel.Vessel.VesselListVM CreateVesselListVM()
        {
            // Builds a new VesselListVM and passes this factory to it, like the Create* methods
            // above.
            return new LanvaNo.ViewModel.Vessel.VesselListVM(this);
        }
        
        [System.Serializable]
        internal sealed partial class ApplicationDispatcher {
            
            static ApplicationDispatcher()
            {
                // The type initializer stores one ApplicationDispatcher in current the first time
                // the nested class is used.
                current = new ApplicationDispatcher();
            }
            
            /// <summary>
            /// The public parameterless constructor has no body, so creating an instance sets no
            /// state.
            /// </summary>
            public ApplicationDispatcher()
            {
            }
            
            internal System.Windows.Threading.Dispatcher GetApplicationDispatcher()
            {
                // Application.Current is null when no WPF Application object exists in the
                // AppDomain.
                System.Windows.Application app = System.Windows.Application.Current;
                if ((app == null))
                {
                    // Callers must handle null here, since there is then no application dispatcher
                    // to return.
                    return null;
                }
                else
                {
                    // The dispatcher of the running Application, which is bound to the thread that
                    // created the application object.
                    return app.Dispatcher;
                }
            }
        }
    }
}
#pragma warning restore 1591
