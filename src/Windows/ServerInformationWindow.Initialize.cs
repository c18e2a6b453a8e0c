using LanvaNo.ViewModel;

namespace LanvaNo.Windows
{
    public partial class ServerInformationWindow
    {
        /// <summary>The log grows on the window's thread.</summary>
        private void Initialize() => DataContext = new ServerInformationVM(new UIDispatcher(Dispatcher.Invoke));
    }
}
