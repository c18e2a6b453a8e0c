/*
 * Displays an image sized by ImageLength and styled by IsLoading: fully opaque while loading,
 * faded to 0.1 otherwise, or collapsed when CollapseIfNotIsLoading is set and nothing is loading.
 * Each property's change callback reruns the matching update method, and the constructor runs both
 * updates once for the defaults.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls
{
    /// <summary>
    /// LoadingImageAnimation.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoadingImageAnimation : UserControl
    {
        public LoadingImageAnimation()
        {
            InitializeComponent();

            // Change callbacks do not fire for default values, so both updates run here to apply
            // the 18-unit size and the not-loading look.
            UpdateImageLength();
            UpdateImageLoadingState();
        }

        #region Properties

        public double ImageLength
        {
            get { return (double)GetValue(ImageLengthProperty); }
            set { SetValue(ImageLengthProperty, value); }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public bool CollapseIfNotIsLoading
        {
            get { return (bool)GetValue(CollapseIfNotIsLoadingProperty); }
            set { SetValue(CollapseIfNotIsLoadingProperty, value); }
        }
        #endregion Properties

        #region DependencyProperties

        /// <summary>
        /// The value is used as both width and height, so the image is always square.
        /// </summary>
        public static readonly DependencyProperty ImageLengthProperty =
            DependencyProperty.Register("ImageLength", typeof(double), typeof(LoadingImageAnimation), new PropertyMetadata((double)18, new PropertyChangedCallback(ImageLengthChangedCallback)));

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoadingImageAnimation), new PropertyMetadata(false, new PropertyChangedCallback(IsLoadingChangedCallback)));

        public static readonly DependencyProperty CollapseIfNotIsLoadingProperty =
            DependencyProperty.Register("CollapseIfNotIsLoading", typeof(bool), typeof(LoadingImageAnimation), new PropertyMetadata(false, new PropertyChangedCallback(CollapseIfNotIsLoadingChangedCallback)));

        private static void ImageLengthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LoadingImageAnimation)?.UpdateImageLength();
        }

        private static void IsLoadingChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LoadingImageAnimation)?.UpdateImageLoadingState();
        }

        private static void CollapseIfNotIsLoadingChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LoadingImageAnimation)?.UpdateImageLoadingState();
        }
        #endregion DependencyProperties

        #region page state methods

        /// <summary>
        /// Keeps the rotation pivot at the image's center so the rotation turns the image in place;
        /// with the default 18, the image is 18 by 18 and the pivot is at (9, 9).
        /// </summary>
        private void UpdateImageLength()
        {
            image.Height = ImageLength;
            image.Width = ImageLength;

            rotateTransform.CenterX = image.Width / 2;
            rotateTransform.CenterY = image.Height / 2;
        }

        /// <summary>
        /// When loading, the image has opacity 1 and is visible. When not loading and
        /// CollapseIfNotIsLoading is false, it has opacity 0.1 and stays visible. When not loading
        /// and CollapseIfNotIsLoading is true, it is collapsed and takes no layout space.
        /// </summary>
        private void UpdateImageLoadingState()
        {
            image.Opacity = IsLoading ? 1 : 0.1;
            image.Visibility = (this.CollapseIfNotIsLoading && !IsLoading)
                ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion page state methods
    }
}
