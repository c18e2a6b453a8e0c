using Jaldevo.Public.Forms;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Linq;

namespace LanvaNo.Windows.Mail
{
    /// <summary>The label window as the mail tab's label form: a new label for the given messages.</summary>
    public partial class MailLabelEditWindow
    {
        public NavigateResult GetNavigateResult() => DialogResult == true ? NavigateResult.Success : NavigateResult.Cancel;

        /// <summary>The edited label, kept among the mail labels when it is a new one.</summary>
        public MailLabel GetLabel()
        {
            var store = MailStore.Active;
            if (!store.Labels.Any(label => label.Id == Label.Id))
            {
                store.Labels.Add(Label);
                store.Save();
            }
            return Label;
        }
    }
}
