/*
 * Edits sign-in options through an OptionVM built from the active user profile and bound as the
 * data context. The button handlers await the view model, then show a message or close the window.
 */
using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using LanvaNo.Core;
using LanvaNo.ViewModel;
using System.Windows;

namespace LanvaNo.Windows
{
    public partial class SignInSettingWindow : BaseWindow
    {
        private readonly OptionVM viewModel;

        public SignInSettingWindow(Window owner)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.viewModel = new OptionVM(UserProfile.Active);
            this.DataContext = this.viewModel;
        }

        private void CategoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Checking only the clicked toggle keeps the two categories mutually exclusive.
            sbNetwork.IsChecked = (sender == sbNetwork);
            sbStorage.IsChecked = (sender == sbStorage);
        }

        private async void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            await this.viewModel.RequestAccountAsync();
            // The window may close while the request is awaited, so the dialog appears only if it
            // is still loaded.
            if (this.IsLoaded)
                MessageDialog.Show("Server connected successfully.", this);
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The account save finishes before the host save starts, and the window closes only
            // after both.
            await this.viewModel.SaveAccountAsync();
            await this.viewModel.SaveHostAsync();
            ViewUtil.CloseWindow(this);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            ViewUtil.CloseWindow(this);
        }
    }
}
