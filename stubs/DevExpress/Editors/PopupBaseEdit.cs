// Stand-in for DevExpress WPF: an editor with a drop-down popup below it. The popup opens from
// the drop-down button, F4 or Alt+Down, or IsPopupOpen/ShowPopup; PopupOpening can cancel it;
// Escape closes it as cancelled (CancelMode), Enter as committed (CommitMode).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Editors.Popups;

namespace DevExpress.Xpf.Editors
{
    public enum PopupCloseMode { Normal, Cancel }

    public class OpenPopupEventArgs : RoutedEventArgs
    {
        public OpenPopupEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        public bool Cancel { get; set; }

        public bool IsCancel
        {
            get => Cancel;
            set => Cancel = value;
        }
    }

    public delegate void OpenPopupEventHandler(object sender, OpenPopupEventArgs e);

    public class ClosePopupEventArgs : RoutedEventArgs
    {
        public ClosePopupEventArgs(RoutedEvent routedEvent, object source, PopupCloseMode closeMode, object editValue)
            : base(routedEvent, source)
        {
            CloseMode = closeMode;
            EditValue = editValue;
        }

        public PopupCloseMode CloseMode { get; }
        public object EditValue { get; }

        public void SetIsHandledTrue() => Handled = true;
    }

    public delegate void ClosePopupEventHandler(object sender, ClosePopupEventArgs e);

    public class PopupBaseEdit : ButtonEdit
    {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(PopupBaseEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPopupOpenChanged));

        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(
            nameof(PopupContent), typeof(object), typeof(PopupBaseEdit));

        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register(
            nameof(PopupContentTemplate), typeof(ControlTemplate), typeof(PopupBaseEdit));

        public static readonly RoutedEvent PopupOpeningEvent = EventManager.RegisterRoutedEvent(
            nameof(PopupOpening), RoutingStrategy.Direct, typeof(OpenPopupEventHandler), typeof(PopupBaseEdit));

        public static readonly RoutedEvent PopupOpenedEvent = EventManager.RegisterRoutedEvent(
            nameof(PopupOpened), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PopupBaseEdit));

        public static readonly RoutedEvent PopupClosedEvent = EventManager.RegisterRoutedEvent(
            nameof(PopupClosed), RoutingStrategy.Direct, typeof(ClosePopupEventHandler), typeof(PopupBaseEdit));

        private bool changingState;

        public PopupBaseEdit()
        {
            Popup = new EditorPopupBase { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            PopupContentControl = new EditorPopupControl();
            Popup.Child = PopupContentControl;
            Popup.Closed += (s, e) => ClosePopup(PopupCloseMode.Normal);
            AddLogicalChild(Popup);
            textBox.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (!IsTextEditable && !IsReadOnly)
                    IsPopupOpen = !IsPopupOpen;
            };
            RebuildButtons();
        }

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        /// <summary>What the popup shows; without it the editor shows its own list, calendar or palette.</summary>
        public object PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        /// <summary>A template for the popup's content control (used instead of PopupContent).</summary>
        public ControlTemplate PopupContentTemplate
        {
            get => (ControlTemplate)GetValue(PopupContentTemplateProperty);
            set => SetValue(PopupContentTemplateProperty, value);
        }

        public EditorPopupBase Popup { get; }

        public FrameworkElement PopupContentControl { get; }

        /// <summary>Escape closes the popup as cancelled.</summary>
        public bool CancelMode { get; set; } = true;

        /// <summary>Enter closes the popup as committed.</summary>
        public bool CommitMode { get; set; } = true;

        public bool ReadOnly
        {
            get => IsReadOnly;
            set => IsReadOnly = value;
        }

        public event OpenPopupEventHandler PopupOpening
        {
            add => AddHandler(PopupOpeningEvent, value);
            remove => RemoveHandler(PopupOpeningEvent, value);
        }

        public event RoutedEventHandler PopupOpened
        {
            add => AddHandler(PopupOpenedEvent, value);
            remove => RemoveHandler(PopupOpenedEvent, value);
        }

        public event ClosePopupEventHandler PopupClosed
        {
            add => AddHandler(PopupClosedEvent, value);
            remove => RemoveHandler(PopupClosedEvent, value);
        }

        public void ShowPopup()
        {
            if (Popup.IsOpen || changingState)
                return;
            changingState = true;
            try
            {
                if (!RaisePopupOpening())
                {
                    SetCurrentValue(IsPopupOpenProperty, false);
                    return;
                }
                var control = (EditorPopupControl)PopupContentControl;
                if (PopupContentTemplate != null)
                    control.Template = PopupContentTemplate;
                else
                    control.Content = PopupContent ?? CreatePopupContent();
                control.DataContext = DataContext;
                control.MinWidth = ActualWidth;
                Popup.IsOpen = true;
                SetCurrentValue(IsPopupOpenProperty, true);
            }
            finally
            {
                changingState = false;
            }
            RaisePopupOpened();
        }

        public void ClosePopup() => ClosePopup(PopupCloseMode.Normal);

        public void ClosePopup(PopupCloseMode mode)
        {
            if (changingState || (!Popup.IsOpen && !IsPopupOpen))
                return;
            // The base RaisePopupClosing raises no PopupClosing event and always returns true, so
            // only an override can keep the popup open. In DevExpress, a PopupClosing handler can
            // cancel the close.
            if (!RaisePopupClosing(mode, EditValue))
            {
                Popup.IsOpen = true;
                return;
            }
            changingState = true;
            try
            {
                Popup.IsOpen = false;
                SetCurrentValue(IsPopupOpenProperty, false);
            }
            finally
            {
                changingState = false;
            }
            AcceptPopupValue(mode);
            RaiseEvent(new ClosePopupEventArgs(PopupClosedEvent, this, mode, EditValue));
        }

        /// <summary>Raises PopupOpening; false when a handler cancels the opening.</summary>
        protected virtual bool RaisePopupOpening()
        {
            var args = new OpenPopupEventArgs(PopupOpeningEvent, this);
            RaiseEvent(args);
            return !args.Cancel;
        }

        protected virtual void RaisePopupOpened() => OnPopupOpened();

        /// <summary>Raises PopupOpened once the popup is shown.</summary>
        protected virtual void OnPopupOpened() => RaiseEvent(new RoutedEventArgs(PopupOpenedEvent, this));

        /// <summary>Asked before the popup closes with <paramref name="value"/> as the value; false keeps it open. Closing is allowed unless an override refuses.</summary>
        protected virtual bool RaisePopupClosing(PopupCloseMode mode, object value) => true;

        /// <summary>Content built by the editor itself when PopupContent is not set.</summary>
        private protected virtual object CreatePopupContent() => null;

        /// <summary>Takes the value picked in the popup when it closes as committed.</summary>
        private protected virtual void AcceptPopupValue(PopupCloseMode mode) { }

        private protected override IEnumerable<ButtonInfo> CreateDefaultButtons()
        {
            var dropDown = new ButtonInfo { GlyphKind = GlyphKind.DropDown };
            dropDown.Click += (s, e) =>
            {
                if (!IsReadOnly)
                    IsPopupOpen = !IsPopupOpen;
            };
            yield return dropDown;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled)
                return;
            bool altDown = e.SystemKey == Key.Down && Keyboard.Modifiers == ModifierKeys.Alt;
            if ((e.Key == Key.F4 || altDown) && !IsReadOnly)
            {
                IsPopupOpen = !IsPopupOpen;
                e.Handled = true;
            }
            else if (IsPopupOpen && e.Key == Key.Escape && CancelMode)
            {
                ClosePopup(PopupCloseMode.Cancel);
                e.Handled = true;
            }
            else if (IsPopupOpen && e.Key == Key.Enter && CommitMode)
            {
                ClosePopup(PopupCloseMode.Normal);
                e.Handled = true;
            }
        }

        private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var edit = (PopupBaseEdit)d;
            if (edit.changingState)
                return;
            if ((bool)e.NewValue)
                edit.ShowPopup();
            else
                edit.ClosePopup(PopupCloseMode.Normal);
        }
    }
}
