// Stand-in for DevExpress WPF: shows its content while DeferedVisibility is true; Hide turns it off.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class WaitIndicator : ContentControl
    {
        public static readonly DependencyProperty DeferedVisibilityProperty = DependencyProperty.Register(
            nameof(DeferedVisibility), typeof(bool), typeof(WaitIndicator),
            new PropertyMetadata(false, (d, e) => ((WaitIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public WaitIndicator()
        {
            Visibility = Visibility.Collapsed;
            // Shows only this text, without the animation that the DevExpress WaitIndicator draws
            // beside its content.
            Content = "Loading...";
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }

        public bool DeferedVisibility
        {
            get => (bool)GetValue(DeferedVisibilityProperty);
            set => SetValue(DeferedVisibilityProperty, value);
        }

        public void Hide() => DeferedVisibility = false;
    }
}
