namespace LanvaNo.Types.Mail
{
    /// <summary>The importance a mail is sent with.</summary>
    public enum ImportanceType
    {
        Normal,
        Low,
        High,
    }
}
