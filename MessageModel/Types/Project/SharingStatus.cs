namespace LanvaNo.Types.Project
{
    /// <summary>
    /// How a project is shared, seen from the signed-in user: not at all, shared by its owner with
    /// others, offered to the user and not yet accepted, received from another user, or sent by
    /// the user to others. The project windows name the user's own unshared project Personal or
    /// Private, and his shared one Owner.
    /// </summary>
    public enum SharingStatus
    {
        None,
        Shared,
        Invited,
        Receiver,
        Sender,
        Personal = None,
        Private = None,
        Owner = Sender,
    }
}
