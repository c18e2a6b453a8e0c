// Stand-in for DevExpress WPF: a colour editor whose popup is a palette of the named WPF colours.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    public class PopupColorEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(PopupColorEdit),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PopupColorEdit)d).EditValue = e.NewValue));

        private WrapPanel palette;

        public PopupColorEdit()
        {
            IsTextEditable = false;
            EditValue = Color;
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public void SetSelectedColor(Color color) => Color = color;

        /// <summary>The colour as a 32-bit ARGB value.</summary>
        public int GetSelectedColorAsInt32() => (Color.A << 24) | (Color.R << 16) | (Color.G << 8) | Color.B;

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (newValue is Color color)
            {
                Color = color;
                textBox.Background = new SolidColorBrush(color);
            }
            base.OnEditValueChanged(oldValue, newValue);
        }

        private protected override object CreatePopupContent()
        {
            if (palette != null)
                return palette;
            palette = new WrapPanel { Width = 220 };
            // The popup lists only the public static properties of Colors, sorted by name.
            // DevExpress's popup also offers theme, standard and recent colours and a More Colors
            // button.
            foreach (var property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).OrderBy(p => p.Name))
            {
                var color = (Color)property.GetValue(null);
                var swatch = new Button { Width = 18, Height = 18, Margin = new Thickness(1), ToolTip = property.Name, Background = new SolidColorBrush(color) };
                swatch.Click += (s, e) =>
                {
                    Color = color;
                    ClosePopup(PopupCloseMode.Normal);
                };
                palette.Children.Add(swatch);
            }
            return palette;
        }
    }
}
