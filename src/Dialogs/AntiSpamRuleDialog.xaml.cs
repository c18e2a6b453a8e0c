/*
 * Edits an AntiSpamRule through data binding: either the rule passed in, or a newly created one.
 * OK closes the dialog only when the name is filled and the email is filled or the rule is an
 * allowed domain. The caller then reads Rule, which is the same object that was bound.
 */
using System.Windows;
using Jaldevo.App.Windows;
using LanvaNo.Types.Option;

namespace LanvaNo.Dialogs
{
    /// <summary>
    /// AntiSpamRuleDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AntiSpamRuleDialog : BaseWindow
    {
        public AntiSpamRule Rule
        {
            get
            {
                return this.DataContext as AntiSpamRule;
            }
        }

        public AntiSpamRuleDialog(Window owner, string title, AntiSpamRule rule = null)
        {
            this.InitializeComponent();

            this.Owner = owner;
            this.Title = title;
            // A passed-in rule is edited in place, so changes reach the caller's object even if
            // the dialog is cancelled.
            this.DataContext = rule != null ? rule : AntiSpamRule.CreateNew();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Allowed-domain rules may leave the email blank. For example, name "Spam" with an
            // empty email passes when IsAllowedDomain is true, and fails when it is false.
            if (string.IsNullOrWhiteSpace(this.TeName.Text) == true || (string.IsNullOrWhiteSpace(this.TeEmail.Text) == true && ((AntiSpamRule)this.DataContext).IsAllowedDomain == false))
            {
                // Each field's error is set or cleared on its own, so a field fixed since the last
                // attempt loses its stale message.
                if (string.IsNullOrWhiteSpace(this.TeName.Text) == true)
                {
                    this.TeName.Focus();
                    this.TeName.ErrorText = Multilingual.GetMLACode("mc_Enter_assignment");
                }
                else
                {
                    this.TeName.ErrorText = null;
                }

                // Email is checked after name, so when both are empty the focus ends on the email
                // box.
                if (string.IsNullOrWhiteSpace(this.TeEmail.Text) == true && ((AntiSpamRule)this.DataContext).IsAllowedDomain == false)
                {
                    this.TeEmail.Focus();
                    this.TeEmail.ErrorText = Multilingual.GetMLACode("mc_Enter_assignment");
                }
                else
                {
                    this.TeEmail.ErrorText = null;
                }
            }
            else
            {
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
