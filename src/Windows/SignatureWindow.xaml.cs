/*
 * Edits signatures through the embedded socSignature control and an OptionVM built from the shared
 * mail view model. A save writes the control first and then the view model; Save keeps the window
 * open and reloads the control, while Apply closes it.
 */
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using LanvaNo.Data;
using LanvaNo.ViewModel;

namespace LanvaNo.Windows {
    public partial class SignatureWindow: BaseWindow {
        private readonly OptionVM viewModel;

        /// <summary>
        /// Read from the view model on each access, so callers see its value as of the moment they
        /// ask.
        /// </summary>
        public int? SelectedSignatureId => viewModel.SelectedSignatureId;

        public SignatureWindow(WindowPosition windowPosition): base() {
            InitializeComponent();

            viewModel = new OptionVM(MessageLauncher.ViewModelFactory.GetInstance().MailVM, null);

            DataContext = viewModel;

            SetPosition(windowPosition, this);
        }

        private void BaseWindow_ContentRendered(object sender, System.EventArgs e) {
            // Loading starts only after the window has rendered, not in the constructor.
            viewModel.Loading();
        }

        private async void SbSave_Click(object sender, RoutedEventArgs e) {
            // Saves without closing, then reloads the control so it shows the saved state.
            await loadingDecorator.DoSaveAsync(SaveAndReload);
        }

        private async Task Save() {
            await socSignature.Save();
            await viewModel.Save();
        }

        private void SbClose_Click(object sender, RoutedEventArgs e) {
            Close(true);
        }

        private async void SbApply_Click(object sender, RoutedEventArgs e) {
            await loadingDecorator.DoSaveAsync(Apply);
        }

        private async Task SaveAndReload() {
            await Save();
            socSignature.Reload();
        }

        private async Task Apply() {
            await Save();
            Close(true);
        }

        private void SocSignature_IsLoadingChanged(object sender, bool isLoading) {
            // Copies the control's loading state into the view model so bindings to it reflect the
            // control.
            viewModel.IsLoading = isLoading;
        }
    }
}
