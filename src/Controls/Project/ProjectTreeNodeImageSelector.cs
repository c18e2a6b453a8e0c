/*
 * Picks the icon for each row of the project tree grid from three images assigned as properties,
 * usually in XAML. Folder view models get the folder image. Project item view models get the
 * issued image when tagged as completed, and the not-issued image otherwise. Any other row gets no
 * image.
 */
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Grid;
using LanvaNo.ViewModel.Project;
using LanvaNo.Types.Project;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// プロジェクトツリーグリッドのノードのイメージを取得します
    /// </summary>
    public partial class ProjectTreeNodeImageSelector : TreeListNodeImageSelector
    {//イメージセレクタ。
        public System.Windows.Media.ImageSource FolderImage { get; set; }

        public System.Windows.Media.ImageSource ProjectIssuedImage { get; set; }

        public System.Windows.Media.ImageSource ProjectNotIssuedImage { get; set; }

        public override System.Windows.Media.ImageSource Select(TreeListRowData rowData)
        {
            var rowItem = rowData.Row;
            // Folders are tested first, so the item checks below only see rows that are not
            // ProjectFolderVM.
            if (rowItem is ProjectFolderVM folder == true)
            {
                return FolderImage;
            }
            if (rowItem is ProjectItemVM item)
            {
                // Only an exact match with CompletedTag counts as issued. Every other tag,
                // including none, falls through to the not-issued image.
                if (item.Tag == ProjectItemVM.CompletedTag)
                {
                    return ProjectIssuedImage;
                }
                return ProjectNotIssuedImage;
            }
            return null;
        }
    }
}
