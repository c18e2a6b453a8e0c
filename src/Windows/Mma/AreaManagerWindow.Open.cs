using System.Collections.Generic;
using System.Windows;

namespace LanvaNo.Windows.Mma
{
    /// <summary>
    /// The area manager: the area page, in selection mode when a caller picks an area from it
    /// (SelectedAreaItem, after ShowDialog returns true).
    /// </summary>
    public partial class AreaManagerWindow
    {
        private readonly bool areaSelectionMode;
        private readonly AreaApiHandler areaHandler = new AreaApiHandler();

        public AreaManagerWindow(bool areaSelectionMode, Window owner = null)
        {
            this.areaSelectionMode = areaSelectionMode;
            Owner = owner;
        }

        /// <summary>Shows the area manager over the host's window.</summary>
        public static void ShowWindow(bool areaSelectionMode, IMessageHost host)
            => new AreaManagerWindow(areaSelectionMode, host?.HostWindow).ShowDialog();
    }

    /// <summary>The names in the area page's address.</summary>
    internal static class UrlNames
    {
        public const string AREA = "area";
        public const string MARK_CONCEPT = "manage";
        public const string EXP_ACCOUNT = "account";
        public const string VAL_V0 = "v0";
        public const string VAL_V1 = "v1";
        public const string MODE = "mode";
        public const string MARK_MODE_JOIN = "select";
    }

    /// <summary>The page's own actions, which the window answers instead of the area handler.</summary>
    internal static class AreaConcept
    {
        public const string SELECT = "SelectArea";
    }

    internal static class SiteUrlBuilder
    {
        /// <summary>The address of a page's function and tab under the site's root, with the query.</summary>
        public static string BuildFunctionUrl(string root, string function, string tab, Dictionary<string, string> query)
            => $"{root}{function}/{tab}?" + Jaldevo.App.Web.PageAddress.Query(query);

        /// <summary>The folder's page, with the function's address relative to the folder as its hash route.</summary>
        public static string CombineExternalHashUrl(string folder, string url)
            => folder + "index.html#/" + (url.StartsWith(folder) ? url.Substring(folder.Length) : url);
    }
}
