using System.Windows;

namespace LanvaNo.Controls
{
    public partial class ProgressBarControl
    {
        /// <summary>The bar runs as a marquee, its one style, while this is true; false hides it.</summary>
        public bool IsIndeterminate
        {
            get => pbcProgress.Visibility == Visibility.Visible;
            set => pbcProgress.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
