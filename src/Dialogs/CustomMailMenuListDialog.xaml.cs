/*
 * Lets the user add, edit, delete and reorder the current project's custom mail menus in a grid,
 * then save them. The menus from MailMenuCache.DeepCloneCustomMailMenu are put into a local
 * ObservableCollection bound to GcMenus, so each change shows in the grid at once. They are
 * written back through MailMenuCache.UpdateCustomMenu only when OK is pressed. Each action that
 * changes the list or the selection ends in UpdateButtons, which enables the buttons from the
 * selected item's index.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Controls;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Converters.Project;
using LanvaNo.Types.Option;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace LanvaNo.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomMailMenuListDialog.xaml
    /// </summary>
    public partial class CustomMailMenuListDialog : BaseWindow
    {
        /// <summary>
        /// Working list bound to the grid; its order is the order saved on OK.
        /// </summary>
        readonly ObservableCollection<CustomMailMenu> menus;

        public CustomMailMenuListDialog(Window owner)
        {
            InitializeComponent();

            Owner = owner;

            menus = new ObservableCollection<CustomMailMenu>(MailMenuCache.DeepCloneCustomMailMenu(ProjectManager.CurrentProject));

            GcMenus.ItemsSource = menus;

            UpdateButtons();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new CustomMailMenuEditDialog(this, "Add", null);
            if (dlg.ShowDialog() == true)
            {
                menus.Add(dlg.Result);

                SelectMenu(dlg.Result);
            }
        }

        void SelectMenu(CustomMailMenu menu)
        {
            GcMenus.SelectedItem = menu;

            TvMenus.FocusRowHandle(menu);

            // Called directly because reselecting the same item, as after a move, still changes
            // its index and so which buttons apply.
            UpdateButtons();
        }

        void UpdateButtons()
        {
            var menu = GcMenus.SelectedItem as CustomMailMenu;
            // Index -1 means nothing is selected. With three menus and the last one selected, n is
            // 2: delete, edit and move up are enabled, but move down is not because 2 < 2 fails.
            var n = (menu != null) ? menus.IndexOf(menu) : -1;

            DeleteButton.IsEnabled = n >= 0;
            MoveUpButton.IsEnabled = n > 0;
            EditButton.IsEnabled = n >= 0;
            MoveDownButton.IsEnabled = n >= 0 && n < menus.Count - 1;
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var menu = GcMenus.SelectedItem as CustomMailMenu;

            if (menu != null)
            {
                EditMenu(menu);
            }
        }

        void EditMenu(CustomMailMenu menu)
        {
            // The dialog gets menu.Clone() rather than the listed item, and the list only changes
            // when the dialog returns true.
            var dlg = new CustomMailMenuEditDialog(this, "Edit", (CustomMailMenu)menu.Clone());

            if (dlg.ShowDialog() == true)
            {
                var n = menus.IndexOf(menu);

                // Replacing by index keeps the edited menu at its old position.
                menus[n] = dlg.Result;

                SelectMenu(dlg.Result);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var menu = GcMenus.SelectedItem as CustomMailMenu;

            if (menu != null)
            {
                if (ShowDeleteConfirmationWindow(this))
                {
                    menus.Remove(menu);

                    // Recomputed because the removed item's index no longer applies.
                    UpdateButtons();
                }
            }
        }

        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            MoveMenu(-1);
        }

        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            MoveMenu(1);
        }

        void MoveMenu(int offset)
        {
            var item = GcMenus.SelectedItem as CustomMailMenu;

            if (item != null)
            {
                var m = menus.IndexOf(item);
                var n = m + offset;

                // Moves past either end are ignored: moving the first item up gives n = -1, and
                // moving the last item down gives n = Count.
                if (m >= 0 && n >= 0 && n < menus.Count)
                {
                    menus.Move(m, n);

                    SelectMenu(item);
                }
            }
        }

        private void GcMenus_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e) => UpdateButtons();

        private void TvMenus_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            var menu = GcMenus.GetRow(e.HitInfo.RowHandle) as CustomMailMenu;

            if (menu != null)
            {
                EditMenu(menu);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Only here do the collection's contents and order go back to the cache; Cancel writes
            // nothing.
            MailMenuCache.UpdateCustomMenu(ProjectManager.CurrentProject, menus.ToList());

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
