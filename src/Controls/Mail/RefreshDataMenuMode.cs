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

        /// <summary>The mail list's view of a message: its own menu, memo and cards.</summary>
        Basic = 3,

        /// <summary>A message shown on its own (its window, its print): every menu of the message.</summary>
        MessageDetail = 4,

        /// <summary>A message opened from a file: only the file shown can be read again.</summary>
        RefreshCurrentData = 5,
    }
}
