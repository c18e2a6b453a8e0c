using Jaldevo.App.Controls;
using LanvaNo.ViewModel.Card;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

/// <summary>The signed-in user as the pages see him.</summary>
public static class MessagesContext
{
    public static PageUser CurrentUser { get; } = new PageUser();

    public class PageUser
    {
        /// <summary>The user's licence; none is issued here, so it holds from no date to no date.</summary>
        public Jaldevo.App.User.License License { get; set; } = new Jaldevo.App.User.License();
    }
}

public static class LicenseExtensions
{
    extension(Jaldevo.App.User.License license)
    {
        /// <summary>True while today lies between the licence's issue and its expiry.</summary>
        public bool IsValid => license.Issued <= DateTime.Now && DateTime.Now < license.Expires;
    }
}

/// <summary>What a page's address is made in: the user's language.</summary>
public static class ContextFactory
{
    public static CultureInfo Create() => CultureInfo.CurrentUICulture;

    public static CultureInfo GetContext() => Create();
}

public static class UrlBuilder
{
    /// <summary>The page's path with the view (key), the language and the parameters as its query.</summary>
    public static string BuildQuery(CultureInfo context, string page, string key, Dictionary<string, string> parameters)
    {
        var query = new Dictionary<string, string> { ["action"] = key, ["lang"] = context.Name };
        foreach (var p in parameters)
            query[p.Key] = p.Value;
        return page + ".html?" + Jaldevo.App.Web.PageAddress.Query(query);
    }

    public static string Build(CultureInfo context, string page, string key, Dictionary<string, string> parameters)
        => BuildQuery(context, page, key, parameters);
}

public static class UrlResolver
{
    public static string Combine(string baseUrl, string relative) => baseUrl + relative;

    public static string Resolve(string baseUrl, string relative) => Combine(baseUrl, relative);
}

namespace LanvaNo.Controls.Card
{
    /// <summary>The names of the card page's requests and of the events that the program posts to it.</summary>
    public static class MessagesConst
    {
        public const string CARD_API_EDIT_CARD = "EditCard";
        public const string CARD_API_SEND_CARDS = "SendCards";
        public const string CARD_API_CIRCULATION = "Circulation";
        public const string CARD_API_CREATE_VESSEL = "CreateVessel";
        public const string CARD_API_SHOW_MAIL = "ShowMail";
        public const string CARD_API_SHOW_SENT_CARD_MAIL = "ShowSentCardMail";
        public const string CARD_API_OPEN_HELP = "OpenHelp";
        public const string CARD_API_SUBMIT_CARDS = "SubmitCards";
        public const string CARD_API_CANCEL_SELECTION = "CancelSelection";
        public const string CARD_API_CONSUME_PENDING_SELECT = "consumePendingSelect";

        public const string CARD_OPS_DATA_CARD_SELECT = "select";
        public const string CARD_CLD_REFRESH_WORKSPACE = "refresh";
        public const string CARD_CLD_EVENT_CARD_LOADING_STATUS_CHANGED = "consoleMessage";

        public const string SCOPE_ADD = "add";
        public const string SCOPE_REMOVE = "remove";
    }

    /// <summary>The card manager page's address and parameters.</summary>
    public static class CardsConst
    {
        public static string URL_BASE => Jaldevo.App.Web.PageAddress.Folder;
        public const string URL_PAGE_CARD_MANAGER = "card/manager";
        public static string URL_CARD_OPS_HELP => URL_BASE + "help/cards.html";

        public const string URL_PARAM_LICENSED = "licensed";
        public const string URL_VALUE_LICENSED = "1";
        public const string URL_VALUE_UNLICENSED = "0";
        public const string URL_PARAM_SELECTION_MODE = "opType";
        public const string URL_VALUE_SELECTION_MODE = "select";
        public const string URL_PARAM_READ_ONLY = "readOnly";
        public const string URL_VALUE_READ_ONLY = "1";
        public const string URL_PARAM_ALLOW_TYPES = "allowTypes";
    }

    public static class ErrorRecorder
    {
        public static void RecordException(Exception e, string message, object context)
            => Trace.TraceError("{0}: {1}", message, e);
    }

    public static class StringCaseExtensions
    {
        /// <summary>The text with its first letter in lower case ("Tonnage" → "tonnage").</summary>
        public static string ToCamelCase(this string text)
            => string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
    }
}
