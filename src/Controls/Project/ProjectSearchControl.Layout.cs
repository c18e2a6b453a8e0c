/*
 * Builds the search view in code. A search row spans both columns; below it, the left column holds
 * the project editor, the found projects and the found comments, and the wider right column holds
 * the mail area. The mail area nests three grids: the vertical split holds the horizontal split,
 * which holds the single page. SetValueColumn moves the one viewer among these grids to follow the
 * chosen layout. The lists bind through Found to the view's data context.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LanvaNo.Controls.Mail;
using LanvaNo.Types.Project;
using LanvaNo.ViewModel.Mail;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// The search view's elements (no XAML declares them): the search editor and its button above
    /// the found projects (with their own editor) and comments on the left, and the found mails on
    /// the right with the message viewer, which the layout puts over, below or beside the list.
    /// </summary>
    public partial class ProjectSearchControl
    {
        /// <summary>
        /// The three gMail grids are the only hosts SetValueColumn places the viewer in.
        /// </summary>
        internal Grid ucProjectSearch, gMailSinglePage, gMailHorizontalSplit, gMailVerticalSplit;
        internal ProjectSearchEdit mfleMailFilter, pfleProjectFilter;
        internal SimpleButton sbSearch;
        internal ProjectItemListControl pilcList;
        internal ProjectCommentListControl pclcCommentList;
        internal ProjectMailListControl pmlcList;
        internal MailItemViewControl mivcViewer;

        private void InitializeComponent()
        {
            Loaded += UcProjectSearch_Loaded;
            PreviewMouseUp += UcProjectSearch_PreviewMouseUp;
            ucProjectSearch = new Grid();

            mfleMailFilter = new ProjectSearchEdit { Filters = new ObservableCollection<ProjectFilter>() };
            mfleMailFilter.Search += MfleMailFilter_Search;
            sbSearch = new SimpleButton { Content = "Search" };
            sbSearch.Click += sbSearch_Click;
            pfleProjectFilter = new ProjectSearchEdit { Filters = new ObservableCollection<ProjectFilter>() };
            pfleProjectFilter.Search += PfleProjectFilter_Search;

            pilcList = new ProjectItemListControl();
            pilcList.GcGridControl.SetBinding(GridControl.ItemsSourceProperty, Found(nameof(SearchVM.SearchResultList)));
            pilcList.NewProjectButtonClick += PilcList_NewProjectButtonClick;
            pilcList.ProjectItemSelected += (s, projectItem) => ProjectVM?.SelectProject(projectItem?.ProjectItemId);
            pilcList.MoveToProjectButtonClick += (s, projectItem) => ProjectVM?.SelectProject(projectItem?.ProjectItemId);
            pclcCommentList = new ProjectCommentListControl { ShowProjectName = true };
            pclcCommentList.SetBinding(ProjectCommentListControl.CommentVMListProperty, Found(nameof(SearchVM.SearchCommentList)));
            pclcCommentList.RowDoubleClick += PclcCommentList_RowDoubleClick;
            pclcCommentList.DeleteButtonClick += Comment_DeleteButtonClick;

            pmlcList = new ProjectMailListControl();
            pmlcList.SetBinding(ProjectMailListControl.MessageListProperty, Found(nameof(SearchVM.SearchMailList)));
            pmlcList.SetBinding(ProjectMailListControl.ProjectVMProperty, Found(nameof(SearchVM.ProjectVM)));
            pmlcList.MailItemSelected += PmlcList_MailItemSelected;
            pmlcList.MailItemDoubleClick += PmlcList_MailItemDoubleClick;
            pmlcList.LayoutOptionSelected += (s, option) => MessageData.LayoutOption.Value = option;
            pmlcList.DeleteButtonItemClick += PmlcList_DeleteButtonItemClick;
            pmlcList.MarkAsReadButtonItemClick += PmlcList_MarkAsReadButtonItemClick;
            pmlcList.MarkAsUnreadButtonItemClick += PmlcList_MarkAsUnreadButtonItemClick;
            pmlcList.ReplyButtonItemClick += PmlcList_ReplyButtonItemClick;
            pmlcList.ReplyAllButtonItemClick += PmlcList_ReplyAllButtonItemClick;
            pmlcList.ForwardButtonItemClick += PmlcList_ForwardButtonItemClick;
            pmlcList.ViewSourceButtonItemClick += PmlcList_ViewSourceButtonItemClick;
            pmlcList.NewLabelButtonItemClick += PmlcList_NewLabelButtonItemClick;
            pmlcList.ApplyLabelButtonItemClick += PmlcList_ApplyLabelButtonItemClick;
            pmlcList.RemoveFromAllLabelsButtonItemClick += PmlcList_RemoveFromAllLabelsButtonItemClick;
            pmlcList.RemoveFromLabelButtonItemClick += PmlcList_RemoveFromLabelButtonItemClick;
            pmlcList.CopyToNewProjectButtonItemClick += PmlcList_CopyToNewProjectButtonItemClick;
            pmlcList.CopyToProjectButtonItemClick += PmlcList_CopyToProjectButtonItemClick;
            mivcViewer = new MailItemViewControl { VisibleBackwardButton = true };
            mivcViewer.BackwardButtonClick += MivcViewer_BackwardButtonClick;
            Grid.SetRow(mivcViewer, 1);
            Grid.SetColumn(mivcViewer, 1);

            // The list lies above the viewer where both share the single page.
            gMailSinglePage = new Grid();
            Panel.SetZIndex(pmlcList, 1);
            gMailSinglePage.Children.Add(pmlcList);
            gMailHorizontalSplit = new Grid();
            gMailHorizontalSplit.RowDefinitions.Add(new RowDefinition());
            gMailHorizontalSplit.RowDefinitions.Add(new RowDefinition());
            gMailHorizontalSplit.Children.Add(gMailSinglePage);
            gMailVerticalSplit = new Grid();
            gMailVerticalSplit.ColumnDefinitions.Add(new ColumnDefinition());
            gMailVerticalSplit.ColumnDefinitions.Add(new ColumnDefinition());
            gMailVerticalSplit.Children.Add(gMailHorizontalSplit);

            var search = new DockPanel();
            DockPanel.SetDock(sbSearch, Dock.Right);
            search.Children.Add(sbSearch);
            search.Children.Add(mfleMailFilter);
            var found = new Grid();
            found.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            found.RowDefinitions.Add(new RowDefinition());
            found.RowDefinitions.Add(new RowDefinition());
            Place(found, pfleProjectFilter, 0, 0);
            Place(found, pilcList, 1, 0);
            Place(found, pclcCommentList, 2, 0);
            ucProjectSearch.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ucProjectSearch.RowDefinitions.Add(new RowDefinition());
            ucProjectSearch.ColumnDefinitions.Add(new ColumnDefinition());
            ucProjectSearch.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            Grid.SetColumnSpan(search, 2);
            Place(ucProjectSearch, search, 0, 0);
            Place(ucProjectSearch, found, 1, 0);
            Place(ucProjectSearch, gMailVerticalSplit, 1, 1);
            Content = ucProjectSearch;
        }

        /// <summary>
        /// Reads through ucProjectSearch's DataContext, so ucProjectSearch must exist before the
        /// first call; InitializeComponent creates it before any binding.
        /// </summary>
        private Binding Found(string path) => new Binding("DataContext." + path) { Source = ucProjectSearch };

        private static void Place(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        /// <summary>
        /// Puts the viewer in the grid: over the list (gMailSinglePage), below it
        /// (gMailHorizontalSplit) or beside it (gMailVerticalSplit); the part it left closes.
        /// </summary>
        private void SetValueColumn(Grid grid)
        {
            (mivcViewer.Parent as Grid)?.Children.Remove(mivcViewer);
            // The viewer's row 1 and column 1 clamp to the last existing ones. In gMailSinglePage
            // it therefore shares the single cell, under the list that ZIndex 1 keeps on top.
            grid.Children.Add(mivcViewer);
            // Choosing gMailHorizontalSplit gives both rows 1*, an even split. The other choices
            // give the viewer's row 0* so it takes no height.
            gMailHorizontalSplit.RowDefinitions[1].Height = new GridLength(grid == gMailHorizontalSplit ? 1 : 0, GridUnitType.Star);
            // Likewise the right column gets half the width only for gMailVerticalSplit and
            // collapses to 0* otherwise.
            gMailVerticalSplit.ColumnDefinitions[1].Width = new GridLength(grid == gMailVerticalSplit ? 1 : 0, GridUnitType.Star);
        }

        /// <summary>The search button searches again with the editor's filters.</summary>
        private void sbSearch_Click(object sender, RoutedEventArgs e) => MfleMailFilter_Search(sender, e);
    }
}
