// Stand-in for DevExpress WPF: a button that is a plain push button or, with ButtonKind Toggle,
// a button that stays checked. IsDefault clicks it on Enter, IsCancel on Escape.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevExpress.Xpf.Core
{
    public enum ButtonKind { Simple, Toggle, Repeat }

    public class SimpleButton : ToggleButton
    {
        public static readonly DependencyProperty IsDefaultProperty = DependencyProperty.Register(
            nameof(IsDefault), typeof(bool), typeof(SimpleButton),
            new PropertyMetadata(false, (d, e) => ((SimpleButton)d).RegisterKey("\r", (bool)e.NewValue)));

        public static readonly DependencyProperty IsCancelProperty = DependencyProperty.Register(
            nameof(IsCancel), typeof(bool), typeof(SimpleButton),
            new PropertyMetadata(false, (d, e) => ((SimpleButton)d).RegisterKey("\x001B", (bool)e.NewValue)));

        public ButtonKind ButtonKind { get; set; }

        public bool IsDefault
        {
            get => (bool)GetValue(IsDefaultProperty);
            set => SetValue(IsDefaultProperty, value);
        }

        public bool IsCancel
        {
            get => (bool)GetValue(IsCancelProperty);
            set => SetValue(IsCancelProperty, value);
        }

        protected override void OnToggle()
        {
            // ButtonKind.Repeat is handled here like Simple, so a held press raises Click only
            // once, unlike DevExpress, where a Repeat button keeps raising Click while it stays
            // pressed.
            if (ButtonKind == ButtonKind.Toggle)
                base.OnToggle();
        }

        private void RegisterKey(string key, bool register)
        {
            if (register)
                AccessKeyManager.Register(key, this);
            else
                AccessKeyManager.Unregister(key, this);
        }
    }
}
