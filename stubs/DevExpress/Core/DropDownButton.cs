// Stand-in for DevExpress WPF: a button that opens its PopupContent below itself; a PopupMenu
// content opens as a context menu, anything else in a popup.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Core
{
    public class DropDownButton : Button
    {
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            nameof(PopupContent), typeof(object), typeof(DropDownButton));

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DropDownButton)d).OnIsPopupOpenChanged((bool)e.NewValue)));

        private Popup popup;

        public object PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsPopupOpen = !IsPopupOpen;
        }

        private void OnIsPopupOpenChanged(bool open)
        {
            if (PopupContent is ContextMenu menu)
            {
                if (open)
                {
                    menu.DataContext = DataContext;
                    menu.PlacementTarget = this;
                    menu.Placement = PlacementMode.Bottom;
                    menu.Closed -= OnMenuClosed;
                    menu.Closed += OnMenuClosed;
                }
                menu.IsOpen = open;
                return;
            }
            if (open && popup == null)
            {
                popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
                popup.Closed += (s, e) => IsPopupOpen = false;
            }
            if (popup == null)
                return;
            if (open)
            {
                popup.Child = PopupContent as UIElement ?? new ContentPresenter { Content = PopupContent };
                popup.DataContext = DataContext;
            }
            popup.IsOpen = open;
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e) => IsPopupOpen = false;
    }
}
