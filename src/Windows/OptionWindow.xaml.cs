/*
 * A modal options window whose pages are picked with a two-level set of category buttons: one main
 * category (General, Mail, Calendar, Mma) and one sub-page inside it. The static ShowDialog entry
 * point waits for mail to finish loading, builds and loads an OptionVM, and opens the window
 * unless the owner's option panel opened in the meantime. The selected page is read back from
 * which buttons are checked. Save and Discard use that page to call the view model's matching
 * per-page save or load method.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using Jaldevo.Globalization;
using LanvaNo.Controls.Option;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Windows
{
    /// <summary>
    /// OptionWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OptionWindow : BaseWindow
    {
        /// <summary>
        /// Assigned once in the constructor and also used as the DataContext, so the bindings and
        /// the save, discard, test and busy handlers all work on the same OptionVM.
        /// </summary>
        private readonly OptionVM viewModel;

        /// <summary>
        /// Static, so it is shared by every call to ShowDialog rather than belonging to one window;
        /// it stops a second call from starting while an earlier one is still waiting, loading or
        /// showing its window.
        /// </summary>
        static bool isLoading = false;

        /// <summary>
        /// Private, so windows are only created by ShowDialog after their OptionVM has finished
        /// loading.
        /// </summary>
        private OptionWindow(OptionVM optionVM, Window owner, OptionPage initialPage)
        {
            InitializeComponent();
            // This must come after InitializeComponent, because the click handlers it calls use
            // the named buttons that only exist from then on; they do not touch viewModel, so
            // running it before viewModel is assigned works.
            SelectPage(initialPage);

            viewModel = optionVM;
            DataContext = optionVM;
            // Records the size that the XAML set as the window's default size.
            DefaultSize = new Size(Width, Height);
            Owner = owner;
        }

        /// <summary>
        /// The returned task completes only after the modal window closes, or earlier if loading is
        /// skipped or cancelled by the option panel opening.
        /// </summary>
        public static async Task ShowDialog(MailVM mailVM, MailAccountVM accountVM, Window owner, OptionPage initialPage = OptionPage.GeneralDisplay)
        {
            // Gives false for any owner that is not a MainWindow, so such owners never cancel the
            // dialog.
            bool IsOptionPanelOpened()
            {
                return owner is MainWindow mainWindow && mainWindow.IsOptionPanelOpened;
            }

            async Task WaitForMailLoaded()
            {
                // Polls every 100 ms and stops as soon as the mail is loaded or the option panel
                // opens, whichever comes first.
                while (!mailVM.IsLoaded && !IsOptionPanelOpened())
                {
                    await Task.Delay(100);
                }
            }

            // A call made while another is in progress returns at once and shows nothing.
            if (isLoading)
                return;

            try
            {
                isLoading = true;

                await ProgressWindow.RunAsync(owner, WaitForMailLoaded, null);

                // The panel may have opened during the wait, and in that case no window is shown.
                if (IsOptionPanelOpened())
                    return;

                var optionVM = new OptionVM(mailVM, accountVM);
                await optionVM.Load();

                // Checked again because Load is also awaited, and the panel can open during that
                // await too.
                if (IsOptionPanelOpened())
                    return;

                // ShowDialog blocks until the window closes, and the finally block runs only after
                // that, so isLoading stays true and further calls are ignored for as long as the
                // window is open.
                new OptionWindow(optionVM, owner, initialPage).ShowDialog();
            }
            finally
            {
                // Runs on success, on an early return and on an exception, so a failed load does
                // not block every later call.
                isLoading = false;
            }
        }

        /// <summary>
        /// Reuses the click handlers with the target button as sender, so the right main category
        /// and sub-page are checked. For example, MailSignature calls
        /// MailCategoryButton_Click(SbSignature), which checks SbMail and SbSignature and unchecks
        /// the other mail sub-buttons.
        /// </summary>
        private void SelectPage(OptionPage page)
        {
            switch (page)
            {
                case OptionPage.GeneralDisplay: GeneralCategoryButton_Click(SbSubGeneral, new RoutedEventArgs()); break;
                case OptionPage.GeneralStorage: GeneralCategoryButton_Click(SbSubStorage, new RoutedEventArgs()); break;
                case OptionPage.GeneralNetwork: GeneralCategoryButton_Click(SbSubNetwork, new RoutedEventArgs()); break;
                case OptionPage.MailAccount: MailCategoryButton_Click(SbAccount, new RoutedEventArgs()); break;
                case OptionPage.MailCompose: MailCategoryButton_Click(SbCompose, new RoutedEventArgs()); break;
                case OptionPage.MailSignature: MailCategoryButton_Click(SbSignature, new RoutedEventArgs()); break;
                case OptionPage.MailDisplay: MailCategoryButton_Click(SbDisplay, new RoutedEventArgs()); break;
                case OptionPage.MailAntiSpam: MailCategoryButton_Click(SbAntiSpam, new RoutedEventArgs()); break;
                case OptionPage.CalendarView: SbSubCalendar_Click(SbCalendarView, new RoutedEventArgs()); break;
                case OptionPage.CalendarSubscribe: SbSubCalendar_Click(SbCalendarSubscribe, new RoutedEventArgs()); break;
                case OptionPage.MmaAccount: SbSubMma_Click(SbMmaAccount, new RoutedEventArgs()); break;
                case OptionPage.MmaOperation: SbSubMma_Click(SbMmaOperation, new RoutedEventArgs()); break;
                case OptionPage.MmaMatching: SbSubMma_Click(SbMmaMatching, new RoutedEventArgs()); break;
                default: break;
            }
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the page currently shown is saved; a null page matches no case and nothing
            // happens.
            OptionPage? optionPage = GetSelectedPage();

            switch (optionPage)
            {
                case OptionPage.GeneralDisplay: await viewModel.SaveGeneralDisplayOption(); break;
                case OptionPage.GeneralStorage: await viewModel.SaveGeneralStorageOption(); break;
                case OptionPage.GeneralNetwork: await viewModel.SaveGeneralNetworkOption(); break;
                case OptionPage.MailAccount: await viewModel.SaveMailAccountOption(); break;
                case OptionPage.MailCompose: await viewModel.SaveMailComposeOption(); break;
                // The signature control writes its editors back first, so the view model's signature
                // save runs after them.
                case OptionPage.MailSignature: await socSignature.UpdatePrevSignatureContent(); await viewModel.SaveMailSignature(); break;
                case OptionPage.MailDisplay: await viewModel.SaveMailDisplayOption(); break;
                case OptionPage.MailAntiSpam: await viewModel.SaveMailAntiSpamOption(); break;
                case OptionPage.CalendarView: await viewModel.SaveCalendarViewOption(); break;
                case OptionPage.CalendarSubscribe: await viewModel.SaveCalendarSubscribeOption(); break;
                case OptionPage.MmaAccount: await viewModel.SaveMmaAccountOption(); break;
                case OptionPage.MmaOperation: await viewModel.SaveMmaOperationOption(); break;
                case OptionPage.MmaMatching: await viewModel.SaveMmaMatchingOption(); break;
                default: break;
            }
        }

        /// <summary>
        /// Looks at the checked main category first and then at its sub-buttons in a fixed order,
        /// returning the first one that is checked. Sub-buttons left checked in other categories
        /// are ignored. It returns null if no main button is checked or if none of the checked
        /// category's sub-buttons is, for example when SbMail is checked but all mail sub-buttons
        /// are unchecked.
        /// </summary>
        private OptionPage? GetSelectedPage()
        {
            if (SbGeneral.IsChecked == true)
            {
                if (SbSubGeneral.IsChecked == true)
                    return OptionPage.GeneralDisplay;
                else if (SbSubStorage.IsChecked == true)
                    return OptionPage.GeneralStorage;
                else if (SbSubNetwork.IsChecked == true)
                    return OptionPage.GeneralNetwork;
            }
            else if (SbMail.IsChecked == true)
            {
                if (SbAccount.IsChecked == true)
                    return OptionPage.MailAccount;
                else if (SbCompose.IsChecked == true)
                    return OptionPage.MailCompose;
                else if (SbSignature.IsChecked == true)
                    return OptionPage.MailSignature;
                else if (SbDisplay.IsChecked == true)
                    return OptionPage.MailDisplay;
                else if (SbAntiSpam.IsChecked == true)
                    return OptionPage.MailAntiSpam;
            }
            else if (SbCalendar.IsChecked == true)
            {
                if (SbCalendarView.IsChecked == true)
                    return OptionPage.CalendarView;
                else if (SbCalendarSubscribe.IsChecked == true)
                    return OptionPage.CalendarSubscribe;
            }
            else if (SbMma.IsChecked == true)
            {
                if (SbMmaAccount.IsChecked == true)
                    return OptionPage.MmaAccount;
                else if (SbMmaOperation.IsChecked == true)
                    return OptionPage.MmaOperation;
                else if (SbMmaMatching.IsChecked == true)
                    return OptionPage.MmaMatching;
            }

            return null;
        }

        /// <summary>
        /// Reloads the current page's values from the view model, replacing edits that were not
        /// saved; unlike saving, the signature page does not go through socSignature first.
        /// </summary>
        private async void DiscardButton_Click(object sender, RoutedEventArgs e)
        {
            switch (GetSelectedPage())
            {
                case OptionPage.GeneralDisplay: await viewModel.LoadGeneralDisplayOption(); break;
                case OptionPage.GeneralStorage: await viewModel.LoadGeneralStorageOption(); break;
                case OptionPage.GeneralNetwork: await viewModel.LoadGeneralNetworkOption(); break;
                case OptionPage.MailAccount: await viewModel.LoadMailAccountOption(); break;
                case OptionPage.MailCompose: await viewModel.LoadMailComposeOption(); break;
                case OptionPage.MailSignature: await viewModel.LoadMailSignature(); break;
                case OptionPage.MailDisplay: await viewModel.LoadMailDisplayOption(); break;
                case OptionPage.MailAntiSpam: await viewModel.LoadMailAntiSpamOption(); break;
                case OptionPage.CalendarView: await viewModel.LoadCalendarViewOption(); break;
                case OptionPage.CalendarSubscribe: await viewModel.LoadCalendarSubscribeOptionAsync(); break;
                case OptionPage.MmaAccount: await viewModel.LoadMmaAccountOption(); break;
                case OptionPage.MmaOperation: await viewModel.LoadMmaOperationOption(); break;
                case OptionPage.MmaMatching: await viewModel.LoadMmaMatchingOption(); break;
                default: break;
            }
        }

        private void SetAsDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // Called the same way whichever page is selected.
            OptionResetManager.Reset();
        }

        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes the height on every size change, including the ones caused by the
            // window's own layout.
            AdjustOptionWindowHeight(this);
        }

        /// <summary>
        /// The isLoading parameter hides the static field of the same name, so the busy flag
        /// follows the signature control's loading state and the dialog guard is not changed.
        /// </summary>
        private void SocSignature_IsLoadingChanged(object sender, bool isLoading)
        {
            viewModel.IsBusy = isLoading;
        }

        /// <summary>
        /// Sets each main button to whether it is the sender, which leaves only the sender checked;
        /// the sender is set back to checked even if the click had just cleared it.
        /// </summary>
        private void MainCategoryButton_Click(object sender, RoutedEventArgs e)
        {
            SbGeneral.IsChecked = sender == SbGeneral;
            SbMail.IsChecked = sender == SbMail;
            SbCalendar.IsChecked = sender == SbCalendar;
            SbMma.IsChecked = sender == SbMma;
        }

        private void MailCategoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes SbMail rather than the clicked sub-button so that the main category switches
            // to Mail; sub-buttons of other categories are left as they are, which is harmless
            // because GetSelectedPage ignores them.
            MainCategoryButton_Click(SbMail, new RoutedEventArgs());
            SbAccount.IsChecked = sender == SbAccount;
            SbAntiSpam.IsChecked = sender == SbAntiSpam;
            SbSignature.IsChecked = sender == SbSignature;
            SbCompose.IsChecked = sender == SbCompose;
            SbDisplay.IsChecked = sender == SbDisplay;
        }

        private void SbSubCalendar_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the mail handler: switch the main category to Calendar, then keep
            // only the sender checked among its two sub-buttons.
            MainCategoryButton_Click(SbCalendar, new RoutedEventArgs());
            SbCalendarView.IsChecked = sender == SbCalendarView;
            SbCalendarSubscribe.IsChecked = sender == SbCalendarSubscribe;
        }

        private void SbSubMma_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for the Mma category and its three sub-buttons.
            MainCategoryButton_Click(SbMma, new RoutedEventArgs());
            SbMmaAccount.IsChecked = sender == SbMmaAccount;
            SbMmaOperation.IsChecked = sender == SbMmaOperation;
            SbMmaMatching.IsChecked = sender == SbMmaMatching;
        }

        private void GeneralCategoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for the General category and its three sub-buttons.
            MainCategoryButton_Click(SbGeneral, new RoutedEventArgs());
            SbSubGeneral.IsChecked = sender == SbSubGeneral;
            SbSubStorage.IsChecked = sender == SbSubStorage;
            SbSubNetwork.IsChecked = sender == SbSubNetwork;
        }

        private async void TestButton_Click(object sender, RoutedEventArgs e)
        {
            // The test result comes back as text and is shown as-is in an information dialog.
            var answer = await viewModel.TestMailSetting();

            // If the window was closed while the test ran, no dialog is shown, since this window
            // would otherwise be its owner.
            if (!IsLoaded)
                return;

            MessageDialog.Show(answer, this, MessageDialogType.Information, "", Orientation.Horizontal);
        }
    }
}
