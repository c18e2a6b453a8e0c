namespace Jaldevo.App.Dialogs
{
    /// <summary>The kind of a message, which gives the message box its icon.</summary>
    public enum MessageDialogType
    {
        Success,
        Error,
        Information,
        Info,
        Question
    }
}
