/*
 * Lists mail labels in a tree and lets the user add, edit and delete them, or pick one and close
 * the window as accepted. The tree is bound to one LabelVM created in the constructor. The toolbar
 * handlers open MailLabelEditWindow as a modal dialog and pass its result to the view model's
 * async add or update only when it returns true. In selection mode, double-clicking a row closes
 * the window instead of opening the editor.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// LabelManagerWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LabelManagerWindow : Jaldevo.App.Windows.BaseWindow
    {
        /// <summary>
        /// Single view model per window, used as the tree's data source and by every create, edit
        /// and delete call.
        /// </summary>
        private readonly ViewModel.Label.LabelVM LabelVM;

        public static readonly DependencyProperty SelectedLabelItemProperty = DependencyProperty.Register(nameof(SelectedLabelItem), typeof(ViewModel.Label.LabelItemVM), typeof(LabelManagerWindow));

        /// <summary>
        /// When true, a row double-click accepts the dialog instead of editing the label.
        /// </summary>
        public bool IsSelectionMode { get; set; } = false;

        public ViewModel.Label.LabelItemVM SelectedLabelItem
        {
            get { return (ViewModel.Label.LabelItemVM)GetValue(SelectedLabelItemProperty); }
            set { SetValue(SelectedLabelItemProperty, value); }
        }

        public LabelManagerWindow(bool isSelectionMode = false)
        {
            // Assigned before InitializeComponent, so anything read while the XAML is built
            // already sees the argument.
            this.IsSelectionMode = isSelectionMode;
            LabelVM = new ViewModel.Label.LabelVM();
            this.InitializeComponent();

            this.Size = new Size(this.Width, this.Height);
            this.treeListControl.DataContext = LabelVM;
        }

        #region Event Handlers        

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the window stays open after the message, so callers never get true
            // with a null SelectedLabelItem from this button.
            if (this.SelectedLabelItem == null)
            {
                Jaldevo.Common.Windows.JaldevoBox.ShowCheckList("선택된 라벨이 없습니다.");
                return;
            }
                                    
            this.DialogResult = true;
        }

        private void TreeListView_CustomNodeFilter(object sender, TreeListNodeFilterEventArgs e)
        {
            if (e.Node is TreeListNode treeListNode)
            {
                // Only nodes holding a LabelItemVM stay visible; Handled overrides the default
                // filter, while nodes that are not TreeListNode keep default filtering.
                bool vis = treeListNode.Content is LanvaNo.ViewModel.Label.LabelItemVM;
                e.Visible = vis;
                e.Handled = true;
            }            
        }

        private async void BarNewLabel_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            await CreateNewLabel();
        }

        private async void BarEditLabel_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            await EditLabel();
        }

        private async void BarDeleteLabel_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            await DeleteLabel();
        }

        private async Task CreateNewLabel()
        {
            MailLabelEditWindow mailLabelEditWindow = new MailLabelEditWindow();
            mailLabelEditWindow.Owner = this;
            var dialogResult = mailLabelEditWindow.ShowDialog();
            // ShowDialog returns bool?, and both null and false mean the editor was cancelled.
            if(dialogResult == null || dialogResult == false)
            {
                return;
            }

            var labelItem = await this.LabelVM.AddAsync(mailLabelEditWindow.Label.Color, mailLabelEditWindow.Label.Name);
            // Selects the newly added item so it is focused in the tree.
            this.treeListControl.AssignSelectedLabelItem(labelItem);
        }

        private async Task EditLabel()
        {
            // Works on the focused node rather than SelectedLabelItem, and returns silently when
            // focus is not on a label.
            if (this.treeListView.FocusedNode?.Content is not ViewModel.Label.LabelItemVM labelItemVM)
                return;

            MailLabelEditWindow mailLabelEditWindow = new MailLabelEditWindow(labelItemVM.ToData());
            mailLabelEditWindow.Owner = this.GetOwnerWindow();
            var dialogResult = mailLabelEditWindow.ShowDialog();
            if (dialogResult == null || dialogResult == false)
            {
                return;
            }
                        
            await this.LabelVM.UpdateAsync(labelItemVM, mailLabelEditWindow.Label);
        }

        private async Task DeleteLabel()
        {
            if (this.treeListView.FocusedNode?.Content is not ViewModel.Label.LabelItemVM labelItemVM)
                return;

            // Nothing is deleted unless the user confirms.
            if (!Jaldevo.Common.Windows.JaldevoBox.ShowConfirm(this, ""))
                return;

            await this.LabelVM.DeleteAsync(labelItemVM);
        }

        private async void TreeListView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (this.IsSelectionMode)
            {
                // Unlike the OK button, this accepts without checking that SelectedLabelItem is
                // set.
                this.DialogResult = true;
                return;
            }

            await this.EditLabel();
        }
        #endregion

        private void WndWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-applies the window sizes on every resize.
            this.wndWindow.AssignSizes();
        }
    }
}
