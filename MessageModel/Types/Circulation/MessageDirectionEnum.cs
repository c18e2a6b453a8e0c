namespace LanvaNo.Types.Enums
{
    /// <summary>Whether a message went out from the program or came in to it.</summary>
    public enum MessageDirectionEnum
    {
        Inbound,
        Outbound
    }
}
