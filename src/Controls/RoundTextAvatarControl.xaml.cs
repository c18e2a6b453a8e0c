using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanvaNo.Controls
{
    /// <summary>
    /// RoundTextAvatarControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RoundTextAvatarControl : UserControl
    {
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), 
            typeof(RoundTextAvatarControl), new PropertyMetadata(new PropertyChangedCallback(TextChanged)));

        public RoundTextAvatarControl()
        {
            InitializeComponent();
            SizeChanged += (s, e) => Update(Text);
        }

        private void Update(string text)
        {
            ImageSource? imageSource = null;

            if (!string.IsNullOrWhiteSpace(text) && this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                // The image is sized from ActualWidth and ActualHeight, so it is built once the
                // control has a size and rebuilt whenever the size changes.
                imageSource = Utility.UIUtility.CreateFirstLetterImage(text, null, null,
                    (int)this.ActualWidth, (int)this.ActualHeight);

                bRound.Background = new ImageBrush(imageSource);
            }
            else
            {
                // Empty, null or whitespace text, or a control not yet laid out, clears the avatar
                // instead of keeping the previous image.
                bRound.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Runs only when Text actually changes, so setting the same value again does not redraw.
        /// </summary>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RoundTextAvatarControl instance)
            {
                instance.Update(e.NewValue as string);
            }
        }
    }
}
