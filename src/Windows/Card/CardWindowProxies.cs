/*
 * Thin static helpers that map each call the card windows make onto one library or framework
 * member, so each class holds a single one-line method or property. Request routing checks a
 * request's "ApiSource" against a handler class's constant and then passes the request to that
 * handler's Run. The other helpers read request parts, build results, format or clean text, and
 * set or close windows. No helper keeps any state of its own.
 */
using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.Windows.Vessel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

// The plainest members that the card windows call by these names (README: proxy helpers).

namespace LanvaNo.Windows.Card
{
    public static class CardTitleProvider
    {
        /// <summary>
        /// The title is the window's card type turned into text by its ToString.
        /// </summary>
        public static string GetTitle(BaseCardEditWindow window) => window.CardType.ToString();
    }

    public static class LicenseInfoProvider
    {
        public static Jaldevo.App.User.License GetLicenseInfo(global::MessagesContext.PageUser user) => user.License;
    }

    public static class BoolChecker
    {
        /// <summary>True for a licence that holds today.</summary>
        public static bool IsSet(Jaldevo.App.User.License license) => license != null && license.IsValid;
    }

    public static class FileNameSanitizer
    {
        /// <summary>
        /// Removes every character that Path.GetInvalidFileNameChars lists and keeps the rest in
        /// order. For example, "a/b" becomes "ab". A name made only of such characters becomes an
        /// empty string, and a null name throws.
        /// </summary>
        public static string Sanitize(string name) => string.Concat(name.Where(c => !Path.GetInvalidFileNameChars().Contains(c)));
    }

    public static class Formatter
    {
        /// <summary>
        /// The invariant culture makes the text the same whatever the user's culture is. For
        /// example, "{0:N1}" with 1234.5 always gives "1,234.5".
        /// </summary>
        public static string Format(string format, object value) => string.Format(CultureInfo.InvariantCulture, format, value);
    }

    public static class ControllerName
    {
        /// <summary>The page's view: the name of the window or control that shows it.</summary>
        public static string Get(object owner) => owner.GetType().Name;
    }

    public static class ParamReader
    {
        /// <summary>The named parameter, or null where the request has none.</summary>
        public static string GetValue(IReadOnlyDictionary<string, string> parameters, string name)
            => parameters.TryGetValue(name, out var value) ? value : null;
    }

    public static class ApiParamsReader
    {
        public static IReadOnlyDictionary<string, string> GetParams(ApiParams param) => param.Params;
    }

    public static class ApiParamsMapper
    {
        public static Newtonsoft.Json.Linq.JToken GetData(ApiParams param) => param.Data;
    }

    public static class OrdinalStringMatcher
    {
        /// <summary>
        /// Ordinal comparison checks character codes, so it is case-sensitive and ignores culture.
        /// Two nulls count as equal.
        /// </summary>
        public static bool AreEqual(string a, string b) => string.Equals(a, b, StringComparison.Ordinal);
    }

    /// <summary>A request is a handler's when it names the handler as its "ApiSource".</summary>
    public static class AreaRequestMatcher
    {
        /// <summary>
        /// Only the request is checked, against the class constant, so every handler instance
        /// matches the same requests.
        /// </summary>
        public static bool CanHandle(AreaApiHandler handler, ApiParams param) => param.Is("ApiSource", AreaApiHandler.ApiSource);
    }

    public static class AreaHandlerInvoker
    {
        public static System.Threading.Tasks.Task<ApiResult> HandleAsync(AreaApiHandler handler, ApiParams param) => handler.Run(param);
    }

    public static class OptionRequestMatcher
    {
        public static bool CanHandle(DwtOptionApi handler, ApiParams param) => param.Is("ApiSource", DwtOptionApi.ApiSource);
    }

    public static class OptionHandlerInvoker
    {
        public static System.Threading.Tasks.Task<ApiResult> HandleAsync(DwtOptionApi handler, ApiParams param) => handler.Run(param);
    }

    public static class SelectedVesselProvider
    {
        /// <summary>The vessel that the user picks from his vessel list; null when he cancels.</summary>
        public static Jaldevo.Types.Vessel GetSelectedVessel(Window owner) => VesselListWindow.Select(owner);
    }

    public static class VesselInfoMapper
    {
        /// <summary>
        /// The vessel object is passed on unchanged as its info.
        /// </summary>
        public static object ToInfo(Jaldevo.Types.Vessel vessel) => vessel;
    }

    public static class ApiResultFactory
    {
        /// <summary>
        /// A successful result with no data, unlike Wrap, which carries data.
        /// </summary>
        public static ApiResult Empty() => ApiResult.Success();
    }

    public static class ApiResultWrapper
    {
        public static ApiResult Wrap(object data) => ApiResult.Success(data);
    }

    public static class ModalWindowChecker
    {
        public static bool IsModal(BaseCardEditWindow window) => window.IsModal;
    }

    public static class DialogResultSetter
    {
        /// <summary>
        /// Setting DialogResult closes a window shown through ShowDialog. WPF throws
        /// InvalidOperationException for a window that was not shown that way.
        /// </summary>
        public static void Set(Window window, bool result) => window.DialogResult = result;
    }

    internal static class CloseRequestReader
    {
        public static string GetAction(LanvaNo.Web.Apps.Card.CloseEditRequestObj body) => body.Action;
    }

    public static class WindowCloser
    {
        public static void Close(Window window) => window.Close();
    }

    public static class CardGridFormatter
    {
        /// <summary>The card as the card page shows it.</summary>
        public static object GetCardDataFormatted(ICardItem item) => item;
    }
}

namespace LanvaNo.Managers
{
    public static class AppWindowManager
    {
        /// <summary>
        /// This is null until the application has a main window.
        /// </summary>
        public static Window MainWindow => Application.Current.MainWindow;
    }
}

namespace Jaldevo.App.Security
{
    public static class Site
    {
        /// <summary>The address of a page of the program's pages folder.</summary>
        public static string GetLightChargeSiteUrl(string path) => Jaldevo.App.Web.PageAddress.Folder + path;
    }
}
