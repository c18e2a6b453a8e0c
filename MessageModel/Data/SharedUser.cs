namespace Jaldevo.App.Data
{
    /// <summary>
    /// A user that something (a vessel list…) is shared with.
    /// </summary>
    public class SharedUser
    {
        public string UserId { get; set; }

        public int VesselId { get; set; }
    }
}
