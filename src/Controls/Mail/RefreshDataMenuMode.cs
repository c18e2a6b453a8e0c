namespace LanvaNo.Controls.Mail
{
    public enum RefreshDataMenuMode
    {
        /// <summary>
        /// Explicit values order the modes from nothing refreshed to everything refreshed.
        /// </summary>
        None = 0,

        OnlyMemoAndCard = 1,

        All = 2,
    }
}
