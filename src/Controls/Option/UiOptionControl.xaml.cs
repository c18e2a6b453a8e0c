/*
 * Binds the mail and project layout pickers to the UIOption held in DataContext and writes a
 * clicked layout back to that option. It also keeps the notification duration between 1 and 300.
 */
using DevExpress.Xpf.Editors;
using Jaldevo.App.Controls;
using Jaldevo.App.Windows;
using LanvaNo.Types.Option;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Option {
    /// 
    /// UiOptionControl.xaml の相互作用ロジック
    /// 
    public partial class UiOptionControl : UserControl {
        private UIOption UIOption => DataContext as UIOption;

        public UiOptionControl() {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Any DataContext that is not a UIOption, null included, leaves both pickers as they
            // were.
            var option = DataContext as UIOption;
            if (option == null) return;
            locMail.BindObject(option.MailLayoutOption);
            locProject.BindObject(option.ProjectLayoutOption);
        }

        private void LocMail_LayoutOptionClick(object sender, LayoutOption layoutOption) {
            // The clicked layout is both shown in the picker and stored on the option, so the two
            // stay in step.
            locMail.BindObject(layoutOption);
            UIOption.MailLayoutOption = layoutOption;
        }

        private void LocProject_LayoutOptionClick(object sender, LayoutOption layoutOption) {
            locProject.BindObject(layoutOption);
            UIOption.ProjectLayoutOption = layoutOption;
        }

        private void NotificationDurationSeconds_Validate(object sender, ValidationEventArgs e) {
            var notificationDurationSeconds = sender as GeneralSpinEdit;
            if (notificationDurationSeconds == null)
                return;
            var value = e.Value;
            if (value is not int v)
                return;
            // Clamps the entered value: 0 becomes 1, 500 becomes 300, and 42 is kept; a value that
            // is not an int is left alone.
            if (v < 1) {
                notificationDurationSeconds.SetValue(1);
                return;
            }
            if (v <= 300)
                return;
            notificationDurationSeconds.SetValue(300);
        }
    }
}
