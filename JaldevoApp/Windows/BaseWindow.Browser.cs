using System;

namespace Jaldevo.App.Windows
{
    public partial class BaseWindow
    {
        private bool shown;

        /// <summary>Raised once, when the window has first drawn its content.</summary>
        public event EventHandler Shown;

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (shown) return;
            shown = true;
            Shown?.Invoke(this, EventArgs.Empty);
        }
    }
}
