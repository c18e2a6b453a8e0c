using System;
using System.IO;

namespace LanvaNo
{
    /// <summary>Where the program's local pages lie, and the signed-in user's role for them.</summary>
    public partial class App
    {
        /// <summary>The program's page address: the pages folder beside the program.</summary>
        public static string AppSite => Jaldevo.App.Web.PageAddress.Folder;

        /// <summary>The area manager's folder of pages.</summary>
        public static string FolderAreaConceptManage => AppSite + "area/";

        /// <summary>The signed-in user's role; the server gives none, so no user is an "admin".</summary>
        public static string Role { get; set; }
    }
}
