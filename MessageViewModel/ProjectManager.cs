namespace LanvaNo
{
    /// <summary>
    /// The program's projects: which one the user works in.
    /// </summary>
    public class ProjectManager
    {
        /// <summary>
        /// The number of the project that the user works in, or null outside any project; the
        /// project part sets it when the user opens a project.
        /// </summary>
        public static int? CurrentProject { get; set; }
    }
}
