// Stand-in for DevExpress WPF: a text editor with buttons beside the text box. Each ButtonInfo
// becomes a WPF Button (its DataContext is the ButtonInfo) that raises the ButtonInfo's Click.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Editors
{
    public enum GlyphKind { None, Regular, Cancel, DropDown, Up, Down, Plus, Minus }

    public abstract class ButtonInfoBase : DependencyObject
    {
        public string Name { get; set; }

        internal abstract FrameworkElement CreateElement(ButtonEdit owner);
    }

    public class ButtonInfo : ButtonInfoBase
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(ButtonInfo));

        public static readonly DependencyProperty GlyphKindProperty = DependencyProperty.Register(
            nameof(GlyphKind), typeof(GlyphKind), typeof(ButtonInfo), new PropertyMetadata(GlyphKind.Regular));

        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register(
            nameof(Visibility), typeof(Visibility), typeof(ButtonInfo), new PropertyMetadata(Visibility.Visible));

        private ButtonEdit owner;

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public GlyphKind GlyphKind
        {
            get => (GlyphKind)GetValue(GlyphKindProperty);
            set => SetValue(GlyphKindProperty, value);
        }

        public Visibility Visibility
        {
            get => (Visibility)GetValue(VisibilityProperty);
            set => SetValue(VisibilityProperty, value);
        }

        /// <summary>The grid row of the cell the owning editor stands in, else the editor's data context.</summary>
        public object Row => owner?.DataContext is EditGridCellData cell ? cell.Row : owner?.DataContext;

        /// <summary>Raised with the WPF Button as sender.</summary>
        public event RoutedEventHandler Click;

        internal override FrameworkElement CreateElement(ButtonEdit owner)
        {
            this.owner = owner;
            var button = new Button { DataContext = this, Focusable = false, Padding = new Thickness(4, 0, 4, 0), MinWidth = 18 };
            button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Content)) { Source = this, TargetNullValue = Glyph(GlyphKind) });
            button.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(Visibility)) { Source = this });
            button.Click += (s, e) => Click?.Invoke(s, e);
            return button;
        }

        private static string Glyph(GlyphKind kind)
        {
            switch (kind)
            {
                case GlyphKind.Cancel: return "\u2715";
                case GlyphKind.DropDown: return "\u25BE";
                case GlyphKind.Up: return "\u25B4";
                case GlyphKind.Down: return "\u25BE";
                case GlyphKind.Plus: return "+";
                case GlyphKind.Minus: return "\u2212";
                case GlyphKind.None: return "";
                default: return "\u2026";
            }
        }
    }

    public class ButtonInfoCollection : ObservableCollection<ButtonInfoBase> { }

    public class ButtonEdit : TextEdit
    {
        public static readonly DependencyProperty AllowDefaultButtonProperty = DependencyProperty.Register(
            nameof(AllowDefaultButton), typeof(bool), typeof(ButtonEdit), new PropertyMetadata(true, OnButtonsChanged));

        public static readonly DependencyProperty ShowDefaultButtonProperty = DependencyProperty.Register(
            nameof(ShowDefaultButton), typeof(bool), typeof(ButtonEdit), new PropertyMetadata(true, OnButtonsChanged));

        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(
            nameof(IsTextEditable), typeof(bool), typeof(ButtonEdit),
            new PropertyMetadata(true, (d, e) => ((ButtonEdit)d).UpdateTextBoxReadOnly()));

        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register(
            nameof(ShowText), typeof(bool), typeof(ButtonEdit),
            new PropertyMetadata(true, (d, e) => ((ButtonEdit)d).textBox.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Hidden));

        private readonly StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal };

        public ButtonEdit()
        {
            var layout = new DockPanel();
            DockPanel.SetDock(buttonPanel, Dock.Right);
            Content = layout;
            layout.Children.Add(buttonPanel);
            layout.Children.Add(textBox);
            Buttons.CollectionChanged += (s, e) => RebuildButtons();
        }

        public ButtonInfoCollection Buttons { get; } = new ButtonInfoCollection();

        public bool AllowDefaultButton
        {
            get => (bool)GetValue(AllowDefaultButtonProperty);
            set => SetValue(AllowDefaultButtonProperty, value);
        }

        public bool ShowDefaultButton
        {
            get => (bool)GetValue(ShowDefaultButtonProperty);
            set => SetValue(ShowDefaultButtonProperty, value);
        }

        public bool IsTextEditable
        {
            get => (bool)GetValue(IsTextEditableProperty);
            set => SetValue(IsTextEditableProperty, value);
        }

        public bool ShowText
        {
            get => (bool)GetValue(ShowTextProperty);
            set => SetValue(ShowTextProperty, value);
        }

        private protected override bool TextBoxEditable => IsTextEditable;

        /// <summary>The editor's own buttons (drop-down, spin), shown after Buttons when the default button is allowed.</summary>
        private protected virtual IEnumerable<ButtonInfo> CreateDefaultButtons() => Enumerable.Empty<ButtonInfo>();

        private protected void RebuildButtons()
        {
            buttonPanel.Children.Clear();
            // A plain ButtonEdit adds no button of its own here, because its CreateDefaultButtons
            // yields nothing, unlike DevExpress, where a ButtonEdit shows an ellipsis button while
            // AllowDefaultButton and ShowDefaultButton are true.
            var defaults = AllowDefaultButton && ShowDefaultButton ? CreateDefaultButtons() : Enumerable.Empty<ButtonInfo>();
            foreach (var info in Buttons.Concat(defaults))
                buttonPanel.Children.Add(info.CreateElement(this));
        }

        private static void OnButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ButtonEdit)d).RebuildButtons();
    }
}
