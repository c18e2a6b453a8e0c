namespace LanvaNo.Types.Project
{
    public partial class ProjectMail
    {
        /// <summary>True when the later mails of this mail's thread are to be kept in the project as well.</summary>
        public bool AutoReceiveThreadMail { get; set; }
    }
}
