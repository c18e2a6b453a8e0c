namespace LanvaNo.Types.Project
{
    /// <summary>
    /// How a project is shared, seen from the signed-in user: not at all, shared by its owner with
    /// others, offered to the user and not yet accepted, received from another user, or sent by
    /// the user to others.
    /// </summary>
    public enum SharingStatus
    {
        None,
        Shared,
        Invited,
        Receiver,
        Sender,
    }
}
