namespace LanvaNo.Types.Option
{
    /// <summary>The local databases whose files the storage page places.</summary>
    public enum NdbType
    {
        Project,
        Circulation,
        AddressBook,
        Card,
        Vessel,
        Mma,
        Schedule
    }
}
