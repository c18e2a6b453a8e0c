using LanvaNo.Types.Mail;
using System.Collections.Generic;

namespace LanvaNo.ViewModels.Mail
{
    /// <summary>The mail labels as the mail list's controls read them (the mail store's labels).</summary>
    public class MailLabelViewModelLocator
    {
        public static MailLabelViewModelLocator Get { get; } = new MailLabelViewModelLocator();

        public IEnumerable<MailLabel> MailLabelList => MailStore.Active.Labels;
    }
}
