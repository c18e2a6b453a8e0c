/*
 * Names the contexts that a mail drag can be tagged with.
 */
namespace LanvaNo.Controls.Mail
{
    public enum MailDraggingInfoContext
    {
        Grid,
        MailAccountTree,
        ProjectTree,
        FolderGrid,
        TreeListMoveDeletedMail,
        TreeExpanded
    }
}
