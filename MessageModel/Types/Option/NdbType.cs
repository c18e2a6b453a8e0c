namespace LanvaNo.Types.Option
{
    /// <summary>The local databases whose files the storage page places.</summary>
    public enum NdbType
    {
        /// <summary>From 1: no kind is 0 (the storage dialogs refuse the default).</summary>
        Project = 1,
        Circulation,
        AddressBook,
        Card,
        Vessel,
        Mma,
        Schedule
    }
}
