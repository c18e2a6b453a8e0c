using Jaldevo.App.Controls;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Schedule;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace LanvaNo.Controls.Schedule
{
    /// <summary>The schedule tab's page, its handler and what it keeps while it follows the view models.</summary>
    public partial class ScheduleManagerControl
    {
        private readonly ScheduleApi scheduleHandler = new ScheduleApi();
        private readonly List<ScheduleTreeGroupVM> observedGroups = new List<ScheduleTreeGroupVM>();
        private readonly List<ScheduleTreeCalendarVM> observedCalendars = new List<ScheduleTreeCalendarVM>();
        private readonly List<LanvaNo.ViewModel.Label.LabelItemVM> observedLabels = new List<LanvaNo.ViewModel.Label.LabelItemVM>();
        private DispatcherTimer subscriptionCalendarsSynchronizeTimer;
        private DispatcherTimer connectedGroupsSynchronizeTimer;
        private bool isClosed;

        public ScheduleManagerControl()
        {
            this.Loaded += this.ScheduleManagerControl_Loaded;
            this.InitializeSubscriptions();
            this.Dispatcher.ShutdownStarted += (s, e) => this.ReleaseSubscriptions();
        }

        protected override string PageUrl => this.BuildPageUrl();

        private INotifyPropertyChanged ViewOptions => this.ViewModel.ViewOptions;
    }

    /// <summary>How the schedule tab reaches the program's view models and the program's state.</summary>
    internal static class ScheduleTabExtensions
    {
        /// <summary>The control's view model, as the composition root holds it.</summary>
        public static T GetViewModel<T>(this BrowserControlBase control) => MessagesExtension.GetService<T>();

        /// <summary>A view model of the program's root (the composition root's).</summary>
        public static T GetRootViewModel<T>(this ViewModelBase viewModel) => MessagesExtension.GetService<T>();

        /// <summary>True while one of the program's windows is active.</summary>
        public static bool IsAppForeground(this ScheduleManagerVM viewModel)
            => Application.Current.Windows.OfType<Window>().Any(w => w.IsActive);
    }

    /// <summary>The window that a control stands in.</summary>
    internal static class CR_Controls
    {
        public static Window GetActiveWindow(DependencyObject control) => Window.GetWindow(control) ?? Application.Current.MainWindow;
    }

    /// <summary>Tells the user something, over the control's window.</summary>
    internal static class CR_Showing
    {
        public static void ShowMessageBox(DependencyObject control, string message)
            => MessageBox.Show(CR_Controls.GetActiveWindow(control), message, Jaldevo.App.LanvaNo.CommonCaption, MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
