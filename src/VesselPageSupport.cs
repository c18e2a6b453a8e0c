using LanvaNo.Windows.Vessel;
using MessageLauncher;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

/// <summary>The services and view models of the composition root, by type.</summary>
public static partial class MessagesExtension
{
    public static T GetService<T>()
        => (T)typeof(ViewModelFactory).GetProperties().First(p => p.PropertyType == typeof(T)).GetValue(ViewModelFactory.GetInstance());
}

/// <summary>The view models that the page handlers reach.</summary>
public partial class ViewModelLocator
{
    public static ViewModelLocator Instance { get; } = new ViewModelLocator();

    public LanvaNo.ViewModel.Area.AreaManagerVM AreaManagerVM => ViewModelFactory.GetInstance().AreaManagerVM;

    /// <summary>The signed-in account.</summary>
    public LanvaNo.ViewModel.SignInVM Account => ViewModelFactory.GetInstance().SignInVM;
}

public static class FolderHelper
{
    /// <summary>The user's documents folder, made first when asked to.</summary>
    public static string GetDocumentsFolder(bool create)
    {
        var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, create ? Environment.SpecialFolderOption.Create : Environment.SpecialFolderOption.None);
        return folder;
    }
}

/// <summary>The program's dictionary texts by numeric id, from its string table.</summary>
public static class GlobalizationService
{
    public static string Dictionary(int id) => StringResourceLoader.GetString(id);
}

public static class ProcessStarter
{
    public static Process Start(string fileName, string arguments, bool useShellExecute)
        => Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = useShellExecute });
}

/// <summary>Prints a vessel through its print window.</summary>
public static class VesselPrinter
{
    public static void Print(int vesselId) => VesselPrintWindow.ShowDialog(vesselId);

    /// <summary>Reloads the open print window's page, so it shows the vessel as it is now.</summary>
    public static void Refresh() => VesselPrintWindow.Current?.Reload();
}

public static class WindowInteropExtensions
{
    /// <summary>The WPF window as the owner of a Windows Forms dialog.</summary>
    public static System.Windows.Forms.IWin32Window GetIWin32Window(this Window window)
        => new Win32Window(new WindowInteropHelper(window).Handle);

    private sealed class Win32Window : System.Windows.Forms.IWin32Window
    {
        public Win32Window(IntPtr handle) => Handle = handle;

        public IntPtr Handle { get; }
    }
}
