using Newtonsoft.Json;

namespace LanvaNo.Types.Mail
{
    /// <summary>The mail list's search filters: a keyword looked for in a part of the message, or a
    /// condition (read, starred, label, a date bound as a tick count).</summary>
    public partial class MailFilter
    {
        [JsonIgnore]
        public string Keyword { get => Text; set => Text = value; }

        /// <summary>A keyword looked for in the message's text.</summary>
        [JsonIgnore]
        public bool SearchTargetFilter => FilterType is MailFilterType.All or MailFilterType.From or MailFilterType.To or MailFilterType.Subject or MailFilterType.Body;

        [JsonIgnore]
        public bool SearchDateFilter => FilterType is MailFilterType.AfterTime or MailFilterType.BeforeTime;

        public object Clone() => MemberwiseClone();
    }
}
