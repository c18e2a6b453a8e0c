/*
 * Wraps a DevExpress grid of projects and turns its row, cell and button actions into the
 * control's own events, each carrying the row's ProjectItem. Rows may be ProjectItemVM wrappers or
 * bare ProjectItem objects, and ItemOf unwraps either. If the current row moves to an item whose
 * Status is "1" and the confirmation returns true, the change handler puts the previous row back
 * instead of announcing the selection.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Project;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanvaNo.Controls.Project {
    public partial class ProjectItemListControl : UserControl {

        #region Events

        /// <summary>
        /// Raised after each accepted change of the grid's current row, with the focused row's
        /// item.
        /// </summary>
        public event EventHandler<ProjectItem> ProjectItemSelected;
        public event EventHandler<ProjectItem> ProjectItemDoubleClick;
        public event EventHandler<ProjectItem> MoveToProjectButtonClick;
        public event EventHandler NewProjectButtonClick;

        #endregion

        #region Constructor

        public ProjectItemListControl() {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void TvTableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e) {
            if (ProjectItemDoubleClick == null) {
                return;
            }

            // The item comes from the row under the pointer, so it is null when that row is
            // neither a ProjectItemVM nor a ProjectItem.
            ProjectItem selectedItem = ItemOf(this.GcGridControl.GetRow(e.HitInfo.RowHandle));
            this.ProjectItemDoubleClick(this, selectedItem);
        }

        private void TvTableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e) {
            if (e.Property == System.Windows.Controls.TextBlock.BackgroundProperty) {
                // Every cell background gets the system highlight brush, but only cells whose
                // selection state casts to 1 are marked handled.
                e.Result = TryFindResource(SystemColors.HighlightBrushKey);

                if ((int)e.CellSelectionState == 1) {
                    e.Handled = true;
                }
            }
        }

        private void MoveToButton_Click(object sender, RoutedEventArgs e) {
            SimpleButton button = sender as SimpleButton;
            // The button's Tag holds its row, so a missing Tag or a row that is not a project
            // raises nothing.
            ProjectItem item = ItemOf(button?.Tag);

            if (item != null) {
                if (this.MoveToProjectButtonClick == null) {
                    return;
                }

                this.MoveToProjectButtonClick(this, item);
            }
        }

        private void SbNewProject_Click(object sender, RoutedEventArgs e) {
            if (this.NewProjectButtonClick == null) {
                return;
            }

            // Passes on the button as sender and its routed args, not this control.
            this.NewProjectButtonClick(sender, e);
        }

        private void GcGridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e) {
            // True means the move must be undone: the new item has Status "1" and Confirm returned
            // true.
            bool IsItemAvailable() {
                ProjectItem item = ItemOf(e.NewItem);

                if (item == null) {
                    return false;
                }

                if (item.Status == "1") {
                    return !MessageUtils.Confirm(Application.Current.MainWindow, null);
                }

                return false;
            }

            if (IsItemAvailable()) {
                // The old item's position in ItemsSource is selected right away, and the deferred
                // block below repeats the restore once the grid is idle.
                int index = ((IList)this.GcGridControl.ItemsSource).IndexOf(e.OldItem);

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate {
                    // The handler is detached while the old item is set back, so the restore does
                    // not run this check and prompt again.
                    this.GcGridControl.CurrentItemChanged -= GcGridControl_CurrentItemChanged;
                    this.GcGridControl.CurrentItem = e.OldItem;
                    this.GcGridControl.SelectedItem = e.OldItem;
                    this.GcGridControl.CurrentItemChanged += GcGridControl_CurrentItemChanged;
                }), DispatcherPriority.ContextIdle);

                this.GcGridControl.SelectItem(index);
                return;
            }

            if (this.ProjectItemSelected == null) {
                return;
            }

            this.ProjectItemSelected(this, ItemOf(this.GcGridControl.GetFocusedRow()));
        }
        #endregion

        /// <summary>The project of a row: the rows are projects' view models (the search's found projects).</summary>
        private static ProjectItem ItemOf(object row) => (row as ProjectItemVM)?.Item ?? row as ProjectItem;

        #region Public Methods

        public void ClearSelectedItem() {
            this.GcGridControl.CurrentItem = null;
            this.GcGridControl.SelectedItem = null;
        }

        #endregion

    }

}
