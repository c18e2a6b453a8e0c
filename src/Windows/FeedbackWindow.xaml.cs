/*
 * Runs a feedback dialog for the logged-in user and sends the feedback through FeedbackVM. Send
 * and Cancel end the dialog through DialogResult, and Escape closes it.
 */
using System.Windows;
using System.Windows.Input;
using Jaldevo.App;
using Jaldevo.App.Windows;
using LanvaNo.DataLogic;
using LanvaNo.ViewModel;

namespace LanvaNo.Windows
{
    public partial class FeedbackWindow : BaseWindow
    {
        private FeedbackVM ViewModel
        {
            get
            {
                // The cast throws if DataContext is ever set to something other than a FeedbackVM.
                return (FeedbackVM)DataContext;
            }
        }

        public FeedbackWindow(Window owner)
        {
            // The view model is set before InitializeComponent, so bindings find it as soon as
            // they are created.
            DataContext = new FeedbackVM(LogInUserVM.LogInUser);
            InitializeComponent();
            // With no owner the window is centred on the screen instead of on its parent.
            SetWindowStartupLocation(owner == null ? WindowPosition.CenterScreen : WindowPosition.CenterParent, this, owner);
        }

        private void WFeedback_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        //取消
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        //发送
        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.SendFeedback();
            // Reached only after the send finishes, so if SendFeedback throws, no true result is
            // set here.
            this.DialogResult = true;
        }
    }
}
