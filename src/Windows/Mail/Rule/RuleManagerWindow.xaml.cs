/*
 * Manages mail rules per account in a modal window whose DataContext is a MailRuleManagerVM built
 * by the factory from the account list. Adding, editing or double-clicking a rule opens a modal
 * RuleEditWindow, and the rule list is reloaded only when that dialog returns true. Deleting acts
 * on every selected grid row after a confirmation prompt, while changing the account, moving rules
 * up or down and loading rules are handed to the view model. Window size is restored at
 * construction and saved on each resize.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using Jaldevo.App.Helpers;
using Jaldevo.Common.Windows;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LanvaNo.Windows.Mail.Rule
{
    /// <summary>
    /// RuleManagerWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RuleManagerWindow : BaseWindow
    {
        public RuleManagerWindow(IViewModelFactory factory, ProjectVM projectVM, List<MailAccountVM> mailAccountVMList, MailAccountVM selectedAccountVM = null)
        {
            InitializeComponent();
            ProjectVM = projectVM;

            // The DataContext must be set before the next line, because the ViewModel property is
            // just a cast of DataContext.
            DataContext = factory.CreateMailRuleManagerVM(mailAccountVMList);

            ViewModel.SelectedMailAccountVM = selectedAccountVM;

            // The current Width and Height are passed to LoadWindowSize, so the size declared in
            // XAML is what is handed over before any restore.
            this.LoadWindowSize(new Size(Width, Height));
        }
        private readonly ProjectVM ProjectVM;

        /// <summary>
        /// Never raised here; each edit window's OnSaved gets this event's current subscribers
        /// attached when the dialog opens.
        /// </summary>
        public event EventHandler OnRuleEditWindowSaved;

        private MailRuleManagerVM ViewModel => (MailRuleManagerVM)this.DataContext;

        private async void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // A rule belongs to an account: without one picked there is nothing to add it to.
            if (ViewModel.SelectedMailAccountVM is null)
            {
                MessageBoxService.Warning(this, "No Selected Account");
                return;
            }

            await ShowRuleEditWindow(null, false);
        }
        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            await DeleteRule();
        }

        private async void EditMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            await EditRule();
        }

        private async void DeleteMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            await DeleteRule();
        }

        private async Task DeleteRule()
        {
            var selectedItem = gcRules.SelectedItems;


            // Delete works on the grid's multi-selection, not on the view model's single
            // SelectedMailRuleVM.
            if (selectedItem.Count <= 0)
            {
                MessageBoxService.Warning(this, "No Selected Rule");
                return;
            }

            // Only the first selected item's type is checked before asking for confirmation; if
            // the user declines, nothing is deleted.
            if (selectedItem[0] as MailRuleVM is null || JaldevoBox.ShowConfirm(this, "Delete the selected rules?") is false)
                return;

            var mailRuleList = selectedItem.Cast<MailRuleVM>().ToList();

            await ViewModel.DeleteRule(mailRuleList);
        }

        private async Task EditRule()
        {
            // Unlike Add and Delete, a missing selection here throws instead of showing a warning.
            if (ViewModel.SelectedMailRuleVM is null)
                throw new ArgumentNullException("mailrule is nullptr");

            await ShowRuleEditWindow(ViewModel.SelectedMailRuleVM, true);
        }

        private async Task ShowRuleEditWindow(MailRuleVM mailRuleVM, bool isEditMode)
        {
            // The dialog gets a new MailRuleVM built from the same context, MailRule and account,
            // rather than the instance shown in the grid; Add passes null.
            var mainRule = mailRuleVM != null ? new MailRuleVM(mailRuleVM.AppContext, mailRuleVM.MailRule, mailRuleVM.MailAccountVM) : null;

            var ruleEditWindow = new RuleEditWindow(ProjectVM, ViewModel.SelectedMailAccountVM, mainRule, isEditMode);

            ruleEditWindow.Owner = this;
            // Subscribers of this window's OnRuleEditWindowSaved are attached to the edit window's
            // OnSaved event.
            ruleEditWindow.OnSaved += OnRuleEditWindowSaved;

            var dialogResult = ruleEditWindow.ShowDialog();

            // ShowDialog returns bool?, so null and false both count as cancel and the list is
            // left as it is.
            if (dialogResult is null || dialogResult is false)
                return;

            await ViewModel.InitMailRuleAsync();
        }

        private async void TvTableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // A double-click that lands on anything other than a MailRuleVM row does not open the
            // editor.
            if (e.Source.DataControl.GetRow(e.HitInfo.RowHandle) as MailRuleVM is null)
                return;
            await EditRule();
        }

        private async void AccountListBox_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Reloads the rules for the account that is now selected.
            await ViewModel.InitMailRuleAsync();
        }

        private async void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.MailRuleMoveUp();
        }

        private async void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.MailRuleMoveDown();
        }
        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.SaveWindowSize();
        }

        private void FailRuleList_Click(object sender, RoutedEventArgs e)
        {
            var mailRuleVM = ViewModel.SelectedMailRuleVM;

            if (mailRuleVM is null)
                return;

            // The popup is placed relative to this window, for example 60 px right of its left
            // edge when ActualWidth is 900, and 14.5 px below its top.
            var popupWindow = new FailureRuleListWindow(mailRuleVM, new WindowPosition { Left = Left + ActualWidth / 15, Top = Top + 14.5 });
            popupWindow.Owner = this;
            popupWindow.ShowDialog();
        }
    }
}
