namespace LanvaNo.Core
{
    /// <summary>
    /// Fixed names of what the program sends with its messages.
    /// </summary>
    public static class MessageContainer
    {
        /// <summary>The file name of the screenshot attached to a crash report.</summary>
        public const string REPORTSCREENSHOT = "ScreenShot.png";
    }
}
