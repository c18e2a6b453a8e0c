namespace LanvaNo.Controls.Card
{
    /// <summary>The mail tab that the main window hands on.</summary>
    public partial class CardManagerControl
    {
        public LanvaNo.Controls.Mail.MailControl MailControl { get; private set; }

        public void SetMailControl(LanvaNo.Controls.Mail.MailControl mailControl) => MailControl = mailControl;
    }
}
