/*
 * Holds the action names that the card page sends, plus one shared status action, as string
 * constants. The handlers compare a request's action against these values, so each value must
 * match what the page sends exactly.
 */
using Jaldevo.App.Web;

namespace LanvaNo.Web.Apps.Card;

/// <summary>The card page's actions beside the common ones (ApplicationAction).</summary>
static class CardAction
{
    /// <summary>
    /// Each value is the literal name carried in the request, so changing one breaks the page that
    /// sends it.
    /// </summary>
    public const string LIST = "list";
    public const string COPY = "copy";
    public const string GET = "getCard";
    public const string SAVE_TONNAGE = "saveTonnage";
    public const string SAVE_CARGO = "saveCargo";
    public const string SAVE_TC = "saveTc";
    public const string GET_TONNAGE = "getTonnage";
    public const string COPY_TONNAGE = "copyTonnage";
    public const string GET_CARGO = "getCargo";
    public const string COPY_CARGO = "copyCargo";
    public const string GET_TC = "getTc";
    public const string COPY_TC = "copyTc";
    public const string SEARCH_CARGO_CARD = "searchCargoCard";
    public const string SEARCH_TONNAGE_CARD = "searchTonnageCard";
    public const string SEARCH_TC_CARD = "searchTcCard";
    public const string LOAD_LABEL_LIST = "loadLabelList";
    public const string EDIT_LABELS = "editLabels";
    public const string DELETE_LABEL = "deleteLabel";
    public const string LABEL_CARDS = "labelCards";
    public const string EDIT_CARD_ITEM = "editCardItem";
    public const string GET_INITIAL_CARD = "getInitialCard";
    public const string Send = "send";
}

/// <summary>Actions that several of the program's pages send.</summary>
static class AppOperation
{
    /// <summary>
    /// Kept apart from CardAction because pages other than the card page send this action too.
    /// </summary>
    public const string GET_CARD_STATUS = "getCardStatus";
}

/// <summary>
/// Handlers call this to turn the request's Data into their typed request object. The binding
/// itself is left to RequestBinder.
/// </summary>
static class ParamFactory
{
    /// <summary>The request's parameters as the handler's request object.</summary>
    public static T Create<T>(ApiParams param) => RequestBinder.Bind<T>(param.Data);
}
