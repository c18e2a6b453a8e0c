namespace LanvaNo.Controls.Contacts
{
    /// <summary>The mail tab that the main window hands on.</summary>
    public partial class AddressBookControl
    {
        public LanvaNo.Controls.Mail.MailControl MailControl { get; private set; }

        public void SetMailControl(LanvaNo.Controls.Mail.MailControl mailControl) => MailControl = mailControl;
    }
}
