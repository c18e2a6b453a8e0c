using System;

namespace LanvaNo.Types.Option
{
    /// <summary>The comment view's zoom, which the main window's comment views follow.</summary>
    public partial class UIOption
    {
        private double commentZoom = 1;

        /// <summary>The comment view's zoom factor (1 is 100 %); a change is told to the views.</summary>
        public double CommentZoom
        {
            get => commentZoom;
            set
            {
                if (commentZoom == value) return;
                commentZoom = value;
                CommentZoomChanged?.Invoke(this, value);
            }
        }

        public event EventHandler<double> CommentZoomChanged;
    }
}
