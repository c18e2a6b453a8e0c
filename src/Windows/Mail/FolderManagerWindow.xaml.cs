/*
 * Code-behind for a dialog that edits the folders of one mail account through a FolderManagerVM
 * built from that account. The view model loads its data once the window has rendered, OK applies
 * the pending changes before closing, and a check box toggled inside a grid row is handed to the
 * view model, which sets check state across the folders.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mma;

namespace LanvaNo.Windows.Mail
{
    public partial class FolderManagerWindow : BaseWindow
    {
        private FolderManagerVM viewModel => (FolderManagerVM)DataContext;

        public FolderManagerWindow(MailAccountVM mailAccountVM, WindowPosition windowPosition)
        {
            // The view model is assigned before InitializeComponent, so XAML bindings find it when
            // they are first created.
            DataContext = new FolderManagerVM(mailAccountVM);
            InitializeComponent();

            windowPosition.Load(this);
        }

        private async void BaseWindow_ContentRendered(object sender, EventArgs e)
        {
            // Loading is deferred until the content has first rendered, so the window shows before
            // Init finishes.
            await viewModel.Init();
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            await viewModel.ApplyAsync();
            // The dialog closes only after ApplyAsync has finished awaiting.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CheckEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var checkEdit = sender as CheckEdit;
            var editGridCellData = checkEdit?.DataContext as EditGridCellData;
            var mailFolderVM = editGridCellData?.Row as MailFolderVM;
            var isChecked = e.NewValue;

            // A null NewValue fails the bool test, so that change is ignored.
            if(mailFolderVM != null && isChecked is bool)
            {
                viewModel.SetAllCheckState(mailFolderVM, (bool)isChecked);
            }
        }
    }
}
