/*
 * Shows a logo image chosen by Type and an optional line of text set by Message. Both are
 * dependency properties whose change callbacks push the new value straight into the XAML elements
 * img and message, so bindings, styles and code all update the visuals the same way. Type passes
 * through CoerceType before its callback runs, so an undefined enum value ends up loading the Text
 * image. WPF raises no change callback for a property's default value, so until Type or Message is
 * first set, the control shows whatever its XAML declares.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls
{
    /// <summary>
    /// JaldevoLogo.xaml 的交互逻辑
    /// </summary>
    public partial class JaldevoLogo : UserControl
    {
        
        /// <summary>
        /// Nullable so that null can pick the plain logo, while the metadata default is Text.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(nameof(Type),
            typeof(JaldevoLogoType?),
            typeof(JaldevoLogo),
            new PropertyMetadata(JaldevoLogoType.Text,
                TypePropertyChanged, CoerceType));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(nameof(Message),
            typeof(string),
            typeof(JaldevoLogo),
            new PropertyMetadata(null,
                MessagePropertyChanged));

        public JaldevoLogoType? Type
        {
            get => (JaldevoLogoType?)this.GetValue(TypeProperty);
            set => this.SetValue(TypeProperty, value);
        }

        public string Message
        {
            get => (string)this.GetValue(MessageProperty);
            set => this.SetValue(MessageProperty, value);
        }

        public JaldevoLogo()
        {
            InitializeComponent();
        }


        private static void TypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is JaldevoLogo c)
            {
                // The image name is built from the enum name. For example, Text loads
                // "JaldevoLogoText.png", and null loads "JaldevoLogo.png".
                c.img.Source = MessageCore.Tools.Imager.GetImageByAssembley($"JaldevoLogo{e.NewValue}.png");
            }
        }

        /// <summary>
        /// A value outside the enum becomes Text; null stays null and shows the plain logo.
        /// </summary>
        private static object CoerceType(DependencyObject d, object baseValue)
        {
            if (baseValue is JaldevoLogoType type && !Enum.IsDefined(typeof(JaldevoLogoType), type))
            {
                return JaldevoLogoType.Text;
            }
            return baseValue;
        }

        private static void MessagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is JaldevoLogo c)
            {
                string msg;
                // Null, empty and whitespace-only text all count as no message, so the text block
                // is cleared and collapsed instead of keeping blank space.
                if (e.NewValue is string x && !string.IsNullOrWhiteSpace(x))
                {
                    msg = x;
                }
                else
                {
                    msg = null;
                }
                c.message.Text = msg;
                c.message.Visibility = (msg != null ? Visibility.Visible : Visibility.Collapsed);  
            }
        }
    }

}
