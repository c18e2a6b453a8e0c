namespace Jaldevo.App.Data
{
    /// <summary>
    /// A user that something (a vessel list…) is shared with. Its fields join as the sharing
    /// screens that read them do.
    /// </summary>
    public class SharedUser
    {
    }
}
