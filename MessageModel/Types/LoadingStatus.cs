namespace LanvaNo.Types
{
    /// <summary>Where a list's loading stands: not started, running, or done.</summary>
    public enum LoadingStatus
    {
        NotStarted,
        Loading,
        Completed,
    }
}
