// The services and view models that the composition root (MessageLauncher.ViewModelFactory) names.
// Each one gets its members as the part of the program that uses it joins the build.

namespace LanvaNo.ViewModel
{
    public class ServiceConfigManager { }
    public class TaskRunner { }
    public class ConfigManager { }
    /// <summary>
    /// This OptionService is a different type from LanvaNo.ViewModule.Option.OptionService; code
    /// that imports both namespaces must qualify the name to avoid an ambiguous reference.
    /// </summary>
    public class OptionService { }
    public class SettingsService { }
    public class NotificationService { }
    public class ClientStartupManager { }
    public class ThemeService { }
    public class ClipboardService { }
    public class PrintService { }
    public class LogService { }
    public class ViewModelConfig { }
    /// <summary>
    /// Derives from ViewModelBase, so views bound to it can listen on PropertyChanged; it takes one
    /// IViewModelFactory in its constructor, the same shape as VesselListVM.
    /// </summary>
    public class MessageWindowVM : LanvaNo.ViewModel.ViewModelBase
    {
        public MessageWindowVM(LanvaNo.ViewModel.IViewModelFactory factory) { }
    }
}

namespace LanvaNo.ViewModel.Calendar
{
    public class CalendarManager { }
}

namespace LanvaNo.ViewModel.Debug
{
    public class GuiDiagnosticsManager { }
}

namespace LanvaNo.ViewModel.Hub
{
    public class MessageHubManager { }
}

namespace LanvaNo.ViewModel.Mail
{
    public class MailEditor { }
    public class MailViewer { }
    public class SearchContext { }
    public class ExportContext { }
    public class MailAccountManager { }
    public class MailDataManager { }
    public class AttachmentManager { }
    public class SignatureManager { }
}

namespace LanvaNo.ViewModel.Phishing
{
    public class PhishingDetectManager { }
}

namespace LanvaNo.ViewModel.Seal
{
    public class SealManager { }
}

namespace LanvaNo.ViewModel.UserInterface
{
    public class MessageWindowService { }
    public class FormService { }
}

namespace LanvaNo.ViewModel.Vessel
{
    public class AisManager { }
    public class VesselManager { }
    public class PortManager { }
    public class VsdManager { }
    public class VesselListVM : LanvaNo.ViewModel.ViewModelBase
    {
        /// <summary>
        /// Same shape as MessageWindowVM: a ViewModelBase base and a single IViewModelFactory
        /// constructor parameter.
        /// </summary>
        public VesselListVM(LanvaNo.ViewModel.IViewModelFactory factory) { }
    }
}

namespace LanvaNo.ViewModel.Web
{
    public class WebViewManager { }
}

namespace LanvaNo.ViewModule
{
    /// <summary>
    /// MediaService and TemporaryStorageManager sit in LanvaNo.ViewModule, not LanvaNo.ViewModel,
    /// so code using them needs that namespace imported separately. The partial OptionService below
    /// lets other declarations in the same namespace add members to that one class.
    /// </summary>
    public class MediaService { }
    public class TemporaryStorageManager { }
}

namespace LanvaNo.ViewModule.Option
{
    public partial class OptionService { }
}
