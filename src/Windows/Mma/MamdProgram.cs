/*
 * Describes an external program the app can hand data to, picking which program fits a request and
 * checking that it is usable. Each static property builds a new instance. Matching and Estimator
 * requests prefer TramperBusiness when it is installed and fall back to a Jaldevo estimator.
 * Callers can run CheckSupported, which offers to install or upgrade, and CheckCardCount, which
 * enforces a card limit, before calling Open. Open writes the data to a new JSON file and starts
 * the program with that file's path.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Windows;
using Jaldevo.App.Data;
using Jaldevo.App.Windows;
using Jaldevo.Core;
using LanvaNo.Core;
using LanvaNo.Model.Mma;
using LanvaNo.ViewModel.Mma;

namespace LanvaNo.Windows.Mma
{
    public partial class MamdProgram
    {
        /// <summary>
        /// Only DistanceForMatching passes this limit; every other program leaves the card count
        /// unbounded.
        /// </summary>
        private const int DistanceMaxCardCount = 5;
        private readonly int minBuildNumber;
        private readonly int? maxCardCount;

        public static MamdProgram EstimatorForMatching
        {
            get { return GetTramperBusinessOr(JaldevoEstimatorForMatching); }
        }

        public static MamdProgram EstimatorForFilter
        {
            get { return GetTramperBusinessOr(JaldevoEstimatorForFilter); }
        }

        public static MamdProgram DistanceForMatching
        {
            // The number 27 is the minimum build that IsSupported accepts.
            get { return new MamdProgram(ProgramInfo.DistanceModule, Display.DistanceModule, 27, DistanceMaxCardCount); }
        }

        private static MamdProgram TramperBusiness
        {
            get { return new MamdProgram(MamdProgramRegistry.TramperBusiness, Display.TramperBusiness, 28); }
        }

        private static MamdProgram JaldevoEstimatorForMatching
        {
            get { return new MamdProgram(MamdProgramRegistry.JaldevoEstimatorForMatching, Display.JaldevoEstimatorForMatching, 29); }
        }

        private static MamdProgram JaldevoEstimatorForFilter
        {
            get { return new MamdProgram(MamdProgramRegistry.JaldevoEstimatorForFilter, Display.JaldevoEstimatorForFilter, 30); }
        }

        public string Name { get; }

        /// <summary>
        /// A null maxCardCount means CheckCardCount applies no upper limit.
        /// </summary>
        private MamdProgram(ProgramInfo programInfo, string name, int minBuildNumber, int? maxCardCount = null)
        {
            this.programInfo = programInfo;
            Name = name;
            this.minBuildNumber = minBuildNumber;
            this.maxCardCount = maxCardCount;
        }

        public static MamdProgram GetRequesterForFilter(bool isJaldevoEstimatorRequest)
        {
            // This choice uses only the flag and never checks whether the program is installed.
            return isJaldevoEstimatorRequest ? JaldevoEstimatorForFilter : TramperBusiness;
        }

        private static MamdProgram GetTramperBusinessOr(MamdProgram jaldevoEstimator)
        {
            var mainMamdProgram = TramperBusiness;
            // Both candidates are constructed on every call, though only one is returned.
            return mainMamdProgram.IsInstalled() ? mainMamdProgram : jaldevoEstimator;
        }

        public bool IsInstalled()
        {
            return programInfo != null;
        }

        public bool IsSupported()
        {
            // For example, with DistanceForMatching an installed build 26 fails and build 27
            // passes.
            return IsInstalled() && PidmProgramRegistry.GetBuildNumber(programInfo) >= minBuildNumber;
        }

        /// <summary>
        /// Installation is checked before the build number. It returns true after launching an
        /// installer or upgrader, and false only when the user declines.
        /// </summary>
        public bool CheckSupported(Window owner)
        {
            if (!IsInstalled())
            {
                if (Dialog.Confirm(owner, Display.XInstalledConfirm, GetNameForConfirmation()))
                {
                    AppProcess.Start(new InstallMamdProgram(Name));
                    return true;
                }
                return false;
            }

            if (!IsSupported())
            {
                if (Dialog.Confirm(owner, Display.XUpgradeNeedConfirm, GetNameForConfirmation()))
                {
                    AppProcess.Start(new UpgradeMamdProgram(programInfo.Name));
                    return true;
                }
                return false;
            }

            return true;
        }

        public bool CheckCardCount(Window owner, int cardCount)
        {
            // Unlike CheckSupported, this only shows a message and offers no install.
            if (!IsInstalled())
            {
                Dialog.Information(owner, Display.XInstalledRequired, GetNameForConfirmation());
                return false;
            }

            if (maxCardCount.HasValue)
            {
                var max = maxCardCount.Value;
                // For example, 6 cards with DistanceForMatching exceeds 5, so the message shows 5
                // and the method returns false.
                if (cardCount > max)
                {
                    Dialog.Information(owner, Display.XSupportedUpTo, GetNameForConfirmation(), max);
                    return false;
                }
            }

            return true;
        }

        public void Open(MamdData mamdData)
        {
            var mamdFilePath = BuildMamdFilePath();
            // The file is written before the program starts, so it exists when the program is
            // launched with its path.
            MamdFile.Save(mamdFilePath, mamdData);
            AppProcess.Start(programInfo.GetExePath(), mamdFilePath, true);
        }

        private static string BuildMamdFilePath()
        {
            // Release builds use the local folder and other builds use the debug folder; the
            // directory is created if it is missing.
            var directoryPath = Path.Combine(AppEnvironment.IsRelease ? Folder.Local : Folder.LocalDebug, @"Library\Mamd");
            if (!Folder.Exists(directoryPath))
            {
                Folder.Create(directoryPath);
            }

            // A new GUID gives each Open its own file, and the file is not deleted here.
            return Path.Combine(directoryPath, $"{Guid.NewGuid()}.json");
        }
    }
}
