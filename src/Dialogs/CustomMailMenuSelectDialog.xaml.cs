/*
 * Shows the current project's custom mail menus in a grid so the user can pick one, preselecting
 * the menu whose Id matches selectedMenuId. OK is enabled only while a menu is selected. Both OK
 * and a row double-click end in CloseWithMenu, which stores the choice in SelectedMenu before
 * setting DialogResult.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Controls;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Converters.Project;
using LanvaNo.Types.Option;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace LanvaNo.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomMailMenuSelectDialog.xaml
    /// </summary>
    public partial class CustomMailMenuSelectDialog : BaseWindow
    {
        /// <summary>
        /// Set only through CloseWithMenu; stays null when the dialog is cancelled.
        /// </summary>
        public CustomMailMenu SelectedMenu { get; private set; }

        public CustomMailMenuSelectDialog(Window owner, int? selectedMenuId = null)
        {
            InitializeComponent();

            Owner = owner;

            var menus = MailMenuCache.DeepCloneCustomMailMenu(ProjectManager.CurrentProject);

            GcMenus.ItemsSource = menus;

            // If no menu's Id equals selectedMenuId, this sets the selection to null and OK starts
            // disabled.
            GcMenus.SelectedItem = menus.FirstOrDefault(menu => menu.Id == selectedMenuId);

            var selected = GcMenus.SelectedItem as CustomMailMenu;

            if (selected != null)
            {
                TvMenus.FocusRowHandle(selected);
            }

            OkButton.IsEnabled = GcMenus.SelectedItem is CustomMailMenu;
        }

        private void GcMenus_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            OkButton.IsEnabled = GcMenus.SelectedItem is CustomMailMenu;
        }

        private void TvMenus_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            var menu = GcMenus.GetRow(e.HitInfo.RowHandle) as CustomMailMenu;

            if (menu != null)
            {
                CloseWithMenu(menu);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var menu = GcMenus.SelectedItem as CustomMailMenu;

            if (menu != null)
            {
                CloseWithMenu(menu);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CloseWithMenu(CustomMailMenu menu)
        {
            // Assigned before DialogResult, because setting DialogResult on a modal window closes
            // it, so the value is already in place when the dialog ends.
            SelectedMenu = menu;

            DialogResult = true;
        }
    }
}
