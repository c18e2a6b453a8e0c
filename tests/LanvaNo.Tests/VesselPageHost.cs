// Test helper: VesselApiController and AreaApiHandler (linked into the tests) run each request on
// WPF's dispatcher and reach the view models through the program's locator; this stands in for the
// members they call: the request runs at once on the calling thread, on the test's view models.
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Area;
using LanvaNo.ViewModel.Vessel;
using System;

namespace System.Windows.Threading
{
    internal partial class Dispatcher
    {
        public T Invoke<T>(Func<T> action, DispatcherPriority priority) => action();

        public void Invoke(Action action) => action();
    }
}

namespace System.Windows
{
    internal partial class Application
    {
        public object MainWindow => null;
    }
}

namespace System.Windows.Forms
{
    internal enum DialogResult { None, OK }

    internal interface IWin32Window { }

    internal class OpenFileDialog
    {
        public string InitialDirectory { get; set; }
        public bool Multiselect { get; set; }
        public string Title { get; set; }
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public string[] FileNames { get; } = Array.Empty<string>();
        public DialogResult ShowDialog() => DialogResult.None;
    }

    internal class FolderBrowserDialog
    {
        public bool ShowNewFolderButton { get; set; }
        public string SelectedPath { get; set; }
        public DialogResult ShowDialog(IWin32Window owner) => DialogResult.None;
    }
}

/// <summary>The view models that the handlers reach: the test's own.</summary>
internal partial class ViewModelLocator
{
    public static ViewModelLocator Instance { get; } = new ViewModelLocator();

    public AreaManagerVM AreaManagerVM { get; set; }

    public SignInVM Account { get; set; }
}

internal static class MessagesExtension
{
    public static VesselManagerVM Vessels { get; set; }

    public static T GetService<T>() => (T)(object)Vessels;
}

// The desktop's parts that the tests' requests don't reach: printing, folders, the shell.
internal static class VesselPrinter
{
    public static void Print(int vesselId) { }

    public static void Refresh() { }
}

internal static class FolderHelper
{
    public static string GetDocumentsFolder(bool create) => System.IO.Path.GetTempPath();
}

internal static class GlobalizationService
{
    public static string Dictionary(int id) => StringResourceLoader.GetString(id);
}

internal static class ProcessStarter
{
    public static void Start(string fileName, string arguments, bool useShellExecute) { }
}

internal static class WindowOwnerExtensions
{
    public static System.Windows.Forms.IWin32Window GetIWin32Window(this object window) => null;
}
