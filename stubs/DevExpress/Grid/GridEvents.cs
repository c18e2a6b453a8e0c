// Stand-in for DevExpress WPF: the event arguments, handlers and option enums of the grid and
// tree list.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Most of these arguments carry a flag that handlers set and the raiser reads back after the
    /// event: Allow, Handled, Cancel or Visible. Several flags can also be reached under a second
    /// name (CanSelect, CanSelectRow, AllowEditing) that reads and writes the same value. RowLists
    /// copies any sequence into a new ArrayList, and the drag-drop managers use it for their row
    /// lists.
    /// </summary>
    public enum MultiSelectMode { None, Row, MultipleRow }

    public enum AutoGenerateColumnsMode { None, AddNew }

    public enum GridViewNavigationStyle { None, Row, Cell }

    /// <summary>Selected = 1.</summary>
    public enum SelectionState { None, Selected, Focused, FocusedAndSelected }

    public enum GridMenuType { RowCell, Column }

    public enum TreeDerivationMode { Selfreference, ChildNodesSelector }

    public class CurrentItemChangedEventArgs : EventArgs
    {
        public CurrentItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public object OldItem { get; }
        public object NewItem { get; }
    }

    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public object OldItem { get; }
        public object NewItem { get; }
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class ItemsSourceChangedEventArgs : EventArgs
    {
        public ItemsSourceChangedEventArgs(object oldItemsSource, object newItemsSource)
        {
            OldItemsSource = oldItemsSource;
            NewItemsSource = newItemsSource;
        }

        public object OldItemsSource { get; }
        public object NewItemsSource { get; }
    }

    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);

    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(CollectionChangeAction action, int controllerRow)
        {
            Action = action;
            ControllerRow = controllerRow;
        }

        public CollectionChangeAction Action { get; }

        /// <summary>The handle of the row that joined or left the selection.</summary>
        public int ControllerRow { get; }
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class RowAllowEventArgs : EventArgs
    {
        public RowAllowEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }
        public bool Allow { get; set; } = true;
        public bool Handled { get; set; }
    }

    public delegate void RowAllowEventHandler(object sender, RowAllowEventArgs e);

    public class CanSelectRowEventArgs : RowAllowEventArgs
    {
        public CanSelectRowEventArgs(int rowHandle) : base(rowHandle) { }

        public bool CanSelect
        {
            get => Allow;
            set => Allow = value;
        }

        public bool CanSelectRow
        {
            get => Allow;
            set => Allow = value;
        }
    }

    public delegate void CanSelectRowEventHandler(object sender, CanSelectRowEventArgs e);

    public class FocusedRowHandleChangedEventArgs : EventArgs
    {
        public FocusedRowHandleChangedEventArgs(RowData rowData, int newRowHandle)
        {
            RowData = rowData;
            NewRowHandle = newRowHandle;
        }

        public RowData RowData { get; }
        public int NewRowHandle { get; }
    }

    public delegate void FocusedRowHandleChangedEventHandler(object sender, FocusedRowHandleChangedEventArgs e);

    public class RowDoubleClickEventArgs : EventArgs
    {
        public RowDoubleClickEventArgs(DataViewBase source, TableViewHitInfo hitInfo)
        {
            Source = source;
            HitInfo = hitInfo;
        }

        public DataViewBase Source { get; }
        public TableViewHitInfo HitInfo { get; }
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(ColumnBase column, object row, object value, string displayText)
        {
            Column = column;
            Row = row;
            Value = value;
            DisplayText = displayText;
        }

        public ColumnBase Column { get; }
        internal object Row { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

    /// <summary>Asks for the background or foreground of a row's cells; a handler sets Result (or calls Apply...) and Handled.</summary>
    public class CustomCellAppearanceEventArgs : EventArgs
    {
        public CustomCellAppearanceEventArgs(int rowHandle, DependencyProperty property, SelectionState state)
        {
            RowHandle = rowHandle;
            Property = property;
            SelectionState = state;
        }

        public int RowHandle { get; }
        public DependencyProperty Property { get; }
        public DependencyProperty AppearanceDP => Property;
        public SelectionState SelectionState { get; }
        /// <summary>
        /// CellSelectionState and RowSelectionState both return the one row-level state given to
        /// the constructor, unlike DevExpress, where a cell's state can differ from its row's.
        /// </summary>
        public SelectionState CellSelectionState => SelectionState;
        public SelectionState RowSelectionState => SelectionState;
        public object Result { get; set; }
        public bool Handled { get; set; }

        public void ApplyBackgound(Brush brush) => Apply(brush, true);

        /// <summary>With contrast, white text for a coloured background.</summary>
        public void ApplyForegound(bool contrast) => Apply(contrast ? Brushes.White : null, false);

        private void Apply(Brush brush, bool background)
        {
            bool isBackground = Property == System.Windows.Controls.Control.BackgroundProperty
                || Property == System.Windows.Controls.TextBlock.BackgroundProperty
                || Property == System.Windows.Documents.TextElement.BackgroundProperty;
            if (isBackground == background)
            {
                Result = brush;
                Handled = true;
            }
        }
    }

    public delegate void CustomCellAppearanceEventHandler(object sender, CustomCellAppearanceEventArgs e);

    public class GridMenuEventArgs : EventArgs
    {
        public GridMenuEventArgs(GridMenuType menuType, object menuInfo)
        {
            MenuType = menuType;
            MenuInfo = menuInfo;
        }

        public GridMenuType MenuType { get; }
        public object MenuInfo { get; }

        /// <summary>Changes applied to the menu before it opens.</summary>
        public Collection<InsertAction> Customizations { get; } = new Collection<InsertAction>();
    }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public class TreeListNodeFilterEventArgs : EventArgs
    {
        public TreeListNodeFilterEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
        public bool Visible { get; set; } = true;
        public bool Handled { get; set; }
    }

    public delegate void TreeListNodeFilterEventHandler(object sender, TreeListNodeFilterEventArgs e);

    public class TreeListEditorEventArgs : EventArgs
    {
        public TreeListEditorEventArgs(TreeListNode node, ColumnBase column)
        {
            Node = node;
            Column = column;
        }

        public TreeListNode Node { get; }
        public ColumnBase Column { get; }
        public object Row => Node?.Content;
    }

    public delegate void TreeListEditorEventHandler(object sender, TreeListEditorEventArgs e);

    public class TreeListShowingEditorEventArgs : TreeListEditorEventArgs
    {
        public TreeListShowingEditorEventArgs(TreeListNode node, ColumnBase column) : base(node, column) { }

        public bool Cancel { get; set; }
        public bool Handled { get; set; }

        public bool AllowEditing
        {
            get => !Cancel;
            set => Cancel = !value;
        }
    }

    public delegate void TreeListShowingEditorEventHandler(object sender, TreeListShowingEditorEventArgs e);

    internal static class RowLists
    {
        public static IList Of(IEnumerable items)
        {
            var list = new ArrayList();
            foreach (var item in items)
                list.Add(item);
            return list;
        }
    }
}
