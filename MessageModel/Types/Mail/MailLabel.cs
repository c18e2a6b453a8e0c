using System.Drawing;

namespace LanvaNo.Types.Mail
{
    /// <summary>
    /// A label that the user gives mails and schedule events: its id, name and colour.
    /// </summary>
    public class MailLabel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public Color Color { get; set; }

        /// <summary>The task state that giving a mail this label sets (8: done; 0: none).</summary>
        public int AutoCompleteAsTaskStatus { get; set; }
    }
}
