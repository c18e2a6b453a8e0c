using LanvaNo.Controls.Mma;
using System.Windows;

namespace LanvaNo.Windows.Mma
{
    /// <summary>Where a window opens: over its owner, at the given place.</summary>
    public class ShowOption
    {
        public ShowOption(Window owner, WindowStartupLocation location)
        {
            Owner = owner;
            Location = location;
        }

        public Window Owner { get; }
        public WindowStartupLocation Location { get; }
    }

    /// <summary>The mail analysis tab in a window of its own.</summary>
    public class MmaManagerWindow : Window
    {
        public static void ShowWindow(ShowOption option, object dataContext)
        {
            var control = new MmaManagerControl();
            if (dataContext != null)
                control.DataContext = dataContext;
            (Application.Current.MainWindow as MainWindow)?.JoinMmaControl(control);
            new MmaManagerWindow { Content = control, Owner = option.Owner, WindowStartupLocation = option.Location, Width = 1200, Height = 800 }.Show();
        }
    }
}
