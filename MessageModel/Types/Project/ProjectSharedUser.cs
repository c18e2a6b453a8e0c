namespace LanvaNo.Types.Project
{
    /// <summary>
    /// A user in a project's share list; the project's owner is one of them.
    /// </summary>
    public class ProjectSharedUser
    {
        /// <summary>Where a user stands in the share: invited, taking part, refused, or let go.</summary>
        public enum State
        {
            Wait,
            Active,
            Reject,
            Cancel,
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsOwner { get; set; }

        public State UserState { get; set; }

        /// <summary>The user was told that the owner ended his share.</summary>
        public bool ShareEndMessage { get; set; }
    }
}
