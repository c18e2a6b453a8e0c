using Jaldevo.App.Data;
using LanvaNo.Model.Mma;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace LanvaNo.Windows.Mma
{
    /// <summary>The installed program that the mail analysis hands its matched cards to.</summary>
    public partial class MamdProgram
    {
        private readonly ProgramInfo programInfo;

        private string GetNameForConfirmation() => Name;
    }

    /// <summary>
    /// An external program as the registry records its installation (HKCU\Software\LanvaNo\Programs\NAME:
    /// Path, Build). The estimator and distance programs are not to be had here: without the entry
    /// a program counts as not installed.
    /// </summary>
    public class ProgramInfo
    {
        public string Name { get; private set; }

        public string ExePath { get; private set; }

        public int BuildNumber { get; private set; }

        /// <summary>The installed version, as its build number.</summary>
        public string ProgramVersion => BuildNumber.ToString();

        public static ProgramInfo DistanceModule => Find("DistanceModule");

        public string GetExePath() => ExePath;

        public static ProgramInfo Find(string name)
        {
            var store = new RegistryStore(@"Programs\" + name);
            var path = store.GetRegValue("Path", null) as string;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            return new ProgramInfo { Name = name, ExePath = path, BuildNumber = Convert.ToInt32(store.GetRegValue("Build", 0)) };
        }
    }

    internal static class MamdProgramRegistry
    {
        public static ProgramInfo TramperBusiness => ProgramInfo.Find("TramperBusiness");
        public static ProgramInfo JaldevoEstimatorForMatching => ProgramInfo.Find("JaldevoEstimator");
        public static ProgramInfo JaldevoEstimatorForFilter => ProgramInfo.Find("JaldevoEstimator");
    }

    internal static class PidmProgramRegistry
    {
        public static int GetBuildNumber(ProgramInfo programInfo) => programInfo.BuildNumber;
    }

    /// <summary>The programs' names and the questions about them.</summary>
    internal static class Display
    {
        public const string DistanceModule = "Distance";
        public const string TramperBusiness = "Tramper Business";
        public const string JaldevoEstimatorForMatching = "Estimator";
        public const string JaldevoEstimatorForFilter = "Estimator";
        public const string XInstalledConfirm = "{0} is not installed. Install it?";
        public const string XUpgradeNeedConfirm = "{0} needs a newer version. Update it?";
        public const string XInstalledRequired = "{0} must be installed.";
        public const string XSupportedUpTo = "{0} takes up to {1} cards.";
    }

    internal static class Dialog
    {
        public static bool Confirm(Window owner, string format, params object[] args)
            => MessageBox.Show(owner, string.Format(format, args), owner?.Title ?? string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.Yes;

        public static void Information(Window owner, string format, params object[] args)
            => MessageBox.Show(owner, string.Format(format, args), owner?.Title ?? string.Empty);
    }

    /// <summary>A request to install or update a program: its download page on the program's server.</summary>
    internal class InstallMamdProgram
    {
        public InstallMamdProgram(string name) => Url = LanvaNo.Core.UserProfile.Active.ServerHost + "programs/" + Uri.EscapeDataString(name);

        public string Url { get; protected set; }
    }

    internal class UpgradeMamdProgram : InstallMamdProgram
    {
        public UpgradeMamdProgram(string name) : base(name) => Url += "?upgrade=true";
    }

    internal static class AppProcess
    {
        public static void Start(InstallMamdProgram request) => Process.Start(new ProcessStartInfo(request.Url) { UseShellExecute = true });

        public static void Start(string exePath, string argument, bool quoted)
            => Process.Start(new ProcessStartInfo(exePath, quoted ? "\"" + argument + "\"" : argument) { UseShellExecute = false });
    }

    internal static class MamdFile
    {
        public static void Save(string path, MamdData data) => File.WriteAllText(path, JsonConvert.SerializeObject(data));
    }

    internal static class AppEnvironment
    {
#if DEBUG
        public const bool IsRelease = false;
#else
        public const bool IsRelease = true;
#endif
    }

    /// <summary>The program's local data folders.</summary>
    internal static class Folder
    {
        public static string Local => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanvaNo");
        public static string LocalDebug => Path.Combine(Local, "Debug");
        public static bool Exists(string path) => Directory.Exists(path);
        public static void Create(string path) => Directory.CreateDirectory(path);
    }
}
