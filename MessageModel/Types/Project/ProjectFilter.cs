namespace LanvaNo.Types.Project
{
    /// <summary>What a project search looks at.</summary>
    public enum ProjectFilterType
    {
        ProjectName,
        Remark,
        MailSubject,
        MailSender,
        Comment,
    }

    /// <summary>One term of a project search: the keyword looked for in one place.</summary>
    public class ProjectFilter
    {
        public ProjectFilterType FilterType { get; set; }

        public string Keyword { get; set; }

        public override string ToString() => $"{FilterType}: {Keyword}";
    }
}
