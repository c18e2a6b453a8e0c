using System;
using System.Collections.Generic;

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

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
