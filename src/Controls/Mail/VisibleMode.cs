namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// MailFoldersTree 顯示狀態 
    /// </summary>
    public enum VisibleMode
    {
        /// <summary>
        /// Selects which kind of tree MailFoldersTree shows.
        /// </summary>
        Mail,
        Project,
        Circulation
    }
}
