using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mma
{
    /// <summary>The mail analysis tab's view model: the analysis and its counts.</summary>
    public class MmaManagerVM : ViewModelBase
    {
        public MmaManagerVM(MmaManager manager)
        {
            Manager = manager;
        }

        public MmaManager Manager { get; }

        /// <summary>The running analysis, or null while it is stopped.</summary>
        public MmaManager MessagesAnalysisVM => Manager.IsAnalyzing ? Manager : null;

        public int MessageCount => Manager.MessageCount;

        public int IncomingMessageCount => Manager.IncomingMessageCount;

        public async Task<bool> StartAnalysisAsync()
        {
            var started = await Manager.StartAnalysisAsync();
            RaisePropertyChanged(nameof(MessagesAnalysisVM));
            return started;
        }

        public void PauseAnalysis()
        {
            Manager.PauseAnalysis();
            RaisePropertyChanged(nameof(MessagesAnalysisVM));
        }
    }

    /// <summary>The master view models that the program made, by type, for the page handlers to find.</summary>
    public static class ViewModelSource
    {
        private static readonly System.Collections.Generic.Dictionary<System.Type, object> masters = new System.Collections.Generic.Dictionary<System.Type, object>();

        public static void SetMasterViewModel<T>(T viewModel) => masters[typeof(T)] = viewModel;

        public static T GetMasterViewModel<T>() => masters.TryGetValue(typeof(T), out var viewModel) ? (T)viewModel : default;
    }
}
