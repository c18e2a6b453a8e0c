using Jaldevo.App.Dialogs;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace Jaldevo.App.Business
{
    /// <summary>Opens the program's web pages in the user's browser.</summary>
    public static class AppBusiness
    {
        /// <summary>Opens the address; when no program opens it, says so over the owner.</summary>
        public static void OpenUri(string uri, Window owner)
        {
            try
            {
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            }
            catch (Win32Exception ex)
            {
                MessageDialog.Show(ex.Message, owner, MessageDialogType.Error);
            }
        }
    }

    /// <summary>The addresses of the program's documents.</summary>
    public static class AppSettings
    {
        public const string EndUserLicenseAgreement = "https://support.example/eula";
        public const string EndUserLicenseAgreementMma = "https://support.example/eula-mma";
        public const string Help = "https://support.example/help";
    }
}

namespace LanvaNo.Business
{
    public static class MessageBusiness
    {
        /// <summary>Opens the program's help.</summary>
        public static void OpenHelpFile() => Jaldevo.App.Business.AppBusiness.OpenUri(Jaldevo.App.Business.AppSettings.Help, null);
    }
}
