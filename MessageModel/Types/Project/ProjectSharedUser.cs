namespace LanvaNo.Types.Project
{
    /// <summary>
    /// A user in a project's share list; the project's owner is one of them.
    /// </summary>
    public class ProjectSharedUser
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsOwner { get; set; }
    }
}
