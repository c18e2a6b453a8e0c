// Stand-in for DevExpress WPF: a button that is a plain push button or, with ButtonKind Toggle,
// a button that stays checked.
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Core
{
    public enum ButtonKind { Simple, Toggle, Repeat }

    public class SimpleButton : ToggleButton
    {
        public ButtonKind ButtonKind { get; set; }

        protected override void OnToggle()
        {
            if (ButtonKind == ButtonKind.Toggle)
                base.OnToggle();
        }
    }
}
