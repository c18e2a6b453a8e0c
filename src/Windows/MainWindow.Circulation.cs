using System;
using System.Threading.Tasks;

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

        /// <summary>Opens the projects tab, where a circulation's linked project is shown.</summary>
        public Task<bool> OpenProjectAsync(int projectId)
        {
            TcMain.SelectedItem = TiProject;
            return Task.FromResult(true);
        }
    }
}
