using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using System;
using System.Collections.Generic;
using System.Windows;

namespace LanvaNo.Windows.Card
{
    /// <summary>The card that the view window shows, the mail it came from, and the page's names.</summary>
    public partial class CardViewWindow
    {
        private readonly ICardItem item;
        private readonly CardMailInfo mailInfo;
        private readonly CardHandler cardHandler = new CardHandler();

        private CardViewWindow(ICardItem item, CardMailInfo mailInfo, Window owner)
        {
            this.item = item;
            this.mailInfo = mailInfo;
            Owner = owner ?? Application.Current.MainWindow;
        }

        protected override string PageUrl => BuildPageUrl();

        private Window OwnerWindow => Owner;
    }

    /// <summary>The view page's commands.</summary>
    internal static class CardViewWindowCommands
    {
        public const string PrintCard = "printCard";
        public const string MarkMailHandled = "markMailHandled";
        public const string OpenMailSource = "openMailSource";
        public const string CopyToCardManager = "copyToCardManager";
        public const string CloseViewWindow = "closeViewWindow";
    }

    internal static class VmValueKeys
    {
        /// <summary>The parameter that names a page's command.</summary>
        public const string ApiCommand = "command";
    }

    /// <summary>The program's local pages: the folder of the view that a page address names.</summary>
    public static class EndpointManager
    {
        public static string CurrentEndpoint => "card";
    }

    public static class JaldevoAppConstants
    {
        public static string MakePageQueryString(Dictionary<string, string> parameters) => PageAddress.Query(parameters);
    }

    public static class MessageConstants
    {
        public const string LocalServerDeviceKeyParam = "device";
        public const string LocalServerMailWorkDeviceKey = "mailwork";
        public const string LocalServerCardDeviceKey = "card";
        public const string LocalServerCardItemIdParam = "itemId";
        public const string LocalServerWindowIdParam = "windowId";
    }

    public static class LanvaNoEnvironment
    {
        /// <summary>True when the program runs for mail work only; this program runs in full.</summary>
        public static bool IsMailWorkMode => false;
    }

    public static class UIHelper
    {
        public static void InvokeOnUIThread(Action action) => DispatcherInvoker.ExecuteWithPriority<object>(() => { action(); return null; }, System.Windows.Threading.DispatcherPriority.Send);
    }

    public static class UniqueIdExtensions
    {
        /// <summary>The object's id for this run, as text.</summary>
        public static string ToUniqueIdString(this object value) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(value).ToString();
    }
}
