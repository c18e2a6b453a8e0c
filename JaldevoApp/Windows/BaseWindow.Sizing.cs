using System.Windows;

namespace Jaldevo.App.Windows
{
    /// <summary>A window's opening place and its size limits.</summary>
    public partial class BaseWindow
    {
        private WindowPosition position;

        /// <summary>The bounds of the window that this one opens centred over.</summary>
        public WindowPosition Position
        {
            get => position;
            set
            {
                position = value;
                value?.SetWindowBound(this);
            }
        }

        /// <summary>The size that the window opens with (0 where its XAML leaves it open).</summary>
        public Size InitSize => new Size(double.IsNaN(Width) ? 0 : Width, double.IsNaN(Height) ? 0 : Height);

        /// <summary>The smallest size that the user can give the window.</summary>
        public Size MinSize
        {
            get => new Size(MinWidth, MinHeight);
            set
            {
                MinWidth = value.Width;
                MinHeight = value.Height;
            }
        }

        /// <summary>Keeps the window within the screen's work area when its size changes.</summary>
        public void WhenWindowSizeChanged()
        {
            var area = SystemParameters.WorkArea;
            if (ActualWidth > area.Width)
                Width = area.Width;
            if (ActualHeight > area.Height)
                Height = area.Height;
        }
    }
}
