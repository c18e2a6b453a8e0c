// Stand-in for DevExpress WPF: a service behavior that shows short notifications; it keeps how
// long a custom notification stays on screen.
using System;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI
{
    public class NotificationService : Behavior
    {
        public static readonly DependencyProperty CustomNotificationDurationProperty = DependencyProperty.Register(
            nameof(CustomNotificationDuration), typeof(TimeSpan), typeof(NotificationService),
            new PropertyMetadata(TimeSpan.FromSeconds(6)));

        public TimeSpan CustomNotificationDuration
        {
            get => (TimeSpan)GetValue(CustomNotificationDurationProperty);
            set => SetValue(CustomNotificationDurationProperty, value);
        }
    }
}
