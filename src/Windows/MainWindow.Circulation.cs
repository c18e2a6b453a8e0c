using System;

namespace LanvaNo.Windows
{
    /// <summary>The day change that the circulation lists redraw their date texts on.</summary>
    public partial class MainWindow
    {
        public event Action DateChanged
        {
            add { DateChangedHandler += value; }
            remove { DateChangedHandler -= value; }
        }

        public void AddDateTimeChanged(Action handler) => DateChanged += handler;

        public void RemoveDateTimeChanged(Action handler) => DateChanged -= handler;
    }
}
