namespace LanvaNo.Controls.Mail
{
    public partial class MailItemViewControl
    {
        /// <summary>Shows the message again in the layout that the user chose.</summary>
        public void HandleLayoutOptionSelected() => Reload();
    }
}
