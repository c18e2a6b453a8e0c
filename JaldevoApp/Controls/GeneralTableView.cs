using DevExpress.Xpf.Grid;

namespace Jaldevo.App.Controls
{
    /// <summary>
    /// The program's table view of a grid.
    /// </summary>
    public class GeneralTableView : TableView
    {
        /// <summary>Focuses (and scrolls to) the row that shows the given data item, if the grid shows it.</summary>
        public void FocusRowHandle(object row)
        {
            if (DataControl == null)
                return;

            int handle = DataControl.FindRow(row);
            if (handle >= 0)
                FocusedRowHandle = handle;
        }
    }
}
