/*
 * Maintains the rule list of the AntiSpamOption that is set as the data context. Rules are added
 * through a rule dialog, replaced when a grid row is double-clicked, and the focused rule is
 * removed after a confirmation prompt.
 */
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using LanvaNo.Dialogs;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Option
{
    /// <summary>
    /// AntiSpamOptionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AntiSpamOptionControl : UserControl
    {
        private AntiSpamOption AntiSpamOption
        {
            get { return (AntiSpamOption)DataContext; }
        }

        public AntiSpamOptionControl()
        {
            InitializeComponent();
        }

        private void AddBlackListButton_Click(object sender, RoutedEventArgs e)
        {
            var ruleAddDialog = new AntiSpamRuleDialog(Window.GetWindow(this), "Antispam_Rule_Add_Title", null);
            if (ruleAddDialog.ShowDialog() == true)
            {
                // A rule is added only when the dialog returns true; cancelling or closing it
                // changes nothing.
                AntiSpamOption.Rules.Add(ruleAddDialog.Rule);
            }
        }

        private void GvGrid_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            var row = gcGrid.GetRow(e.HitInfo.RowHandle);
            if (row is AntiSpamRule rule)
            {
                // The dialog edits a copy made by Clone, so cancelling leaves the listed rule as
                // it was.
                var ruleAddDialog = new AntiSpamRuleDialog(Window.GetWindow(this), "Antispam_Rule_Modify_Title", (AntiSpamRule)rule.Clone());
                if (ruleAddDialog.ShowDialog() == true)
                {
                    // The original rule is found with IndexOf and its slot is replaced, so the
                    // edited rule keeps its position in the list.
                    var index = AntiSpamOption.Rules.IndexOf(rule);
                    AntiSpamOption.Rules[index] = ruleAddDialog.Rule;
                }
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (gcGrid.GetFocusedRow() is AntiSpamRule currentRow)
            {
                if (this.DmqMessageDialog("Antispam_Rule_Delete_Message"))
                {
                    AntiSpamOption.Rules.Remove(currentRow);
                }
            }
        }
    }
}
