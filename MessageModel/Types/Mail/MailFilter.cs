using Newtonsoft.Json;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// One condition of a mail rule: which part of a message is looked at and the text it must
    /// hold (Exclusion: must not hold).
    /// </summary>
    public partial class MailFilter
    {
        public MailFilterType FilterType { get; set; }

        public string Text { get; set; }

        [JsonIgnore]
        public MailFilterType Type { get => FilterType; set => FilterType = value; }

        [JsonIgnore]
        public string FilterText { get => Text; set => Text = value; }
    }

    public enum MailFilterType
    {
        From,
        To,
        Subject,
        Body,
        Exclusion,
        All,
        HasRead,
        HasFlag,
        HasMemo,
        HasComment,
        HasCards,
        Label,
        AfterTime,
        BeforeTime,
        IncludeTrashAndJunk,
        IncludeSentItem,
    }
}
