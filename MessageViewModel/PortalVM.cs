namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The main window's view model: it holds the view models of the program's parts.
    /// </summary>
    public partial class PortalVM : ViewModelBase
    {
        public PortalVM(IViewModelFactory factory)
        {
            SignInVM = factory.SignInVM;
            this.factory = factory;
        }

        public SignInVM SignInVM { get; }

        /// <summary>The mail analysis, as the program made it.</summary>
        public Mma.MmaManagerVM MmaVM => Mma.ViewModelSource.GetMasterViewModel<Mma.MmaManagerVM>();

        public Mma.MmaManagerVM MmaManagerVM => MmaVM;
    }
}
