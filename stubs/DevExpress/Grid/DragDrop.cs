// Stand-in for DevExpress WPF: drag-drop managers, behaviors that carry rows of a grid or tree
// list with WPF drag and drop. Pressing on a row and moving starts the drag (StartDrag may stop
// it); over a manager's control DragOver decides whether and where the rows may go; Drop drops
// them, and when no handler takes it the rows are moved in the control's own list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid.DragDrop;

namespace DevExpress.Xpf.Grid.DragDrop
{
    /// <summary>
    /// Drag and drop runs on WPF's own DoDragDrop. A press on a row records where it began, and the
    /// first move past the system drag distance picks the rows: the selection when the pressed row
    /// is in it, otherwise that row alone. The source manager itself goes into the DataObject, so
    /// the manager under the pointer reads it back and raises its own events. DraggingRows holds
    /// the rows only while DoDragDrop runs, and every target reads Cancel through the source
    /// manager's flag. A drop is checked again with the drag-over test. The fallback then reorders
    /// the source's own ItemsSource, or, for a drop into a tree node, sets the parent key and
    /// rebuilds the nodes.
    /// </summary>
    public enum DropTargetType { None, InsertRowsBefore, InsertRowsAfter, InsertRowsIntoNode, DataArea }

    public class GridStartDragEventArgs : EventArgs
    {
        internal GridStartDragEventArgs(object row, IList rows)
        {
            Row = row;
            Rows = rows;
        }

        public object Row { get; }
        internal IList Rows { get; }
        public bool Cancel { get; set; }
    }

    public class GridDropEventArgs : EventArgs
    {
        internal GridDropEventArgs(DragDropManagerBase sourceManager, IList draggedRows, int targetRowHandle, object targetRow, DropTargetType dropTargetType)
        {
            SourceManager = sourceManager;
            DraggedRows = draggedRows;
            TargetRowHandle = targetRowHandle;
            TargetRow = targetRow;
            DropTargetType = dropTargetType;
        }

        internal DragDropManagerBase SourceManager { get; }
        public IList DraggedRows { get; }
        public int TargetRowHandle { get; }
        public object TargetRow { get; }
        public DropTargetType DropTargetType { get; }
        public bool Handled { get; set; }
    }

    public class TreeListStartDragEventArgs : EventArgs
    {
        internal TreeListStartDragEventArgs(TreeListView view, TreeListNode node, IList<TreeListNode> dragRows)
        {
            View = view;
            Node = node;
            DragRows = dragRows;
        }

        public TreeListView View { get; }
        public TreeListNode Node { get; }
        public IList<TreeListNode> DragRows { get; }
        public bool AllowDrag { get; set; } = true;

        public bool Allow
        {
            get => AllowDrag;
            set => AllowDrag = value;
        }
    }

    public class TreeListDragOverEventArgs : EventArgs
    {
        internal TreeListDragOverEventArgs(DragDropManagerBase sourceManager, IList draggedRows, TreeListNode targetNode, DropTargetType dropTargetType)
        {
            SourceManager = sourceManager;
            DraggedRows = draggedRows;
            TargetNode = targetNode;
            DropTargetType = dropTargetType;
        }

        public DragDropManagerBase SourceManager { get; }
        public IList DraggedRows { get; }
        public IList DraggingRows => DraggedRows;
        public TreeListNode TargetNode { get; }
        public DropTargetType DropTargetType { get; }
        public bool AllowDrop { get; set; } = true;
        public bool Handled { get; set; }
    }

    /// <summary>Where rows are dropped: the node and how.</summary>
    public class TreeListDropInfo
    {
        internal TreeListDropInfo(TreeListNode node, DropTargetType dropTargetType)
        {
            Node = node;
            DropTargetType = dropTargetType;
        }

        public TreeListNode Node { get; }
        internal DropTargetType DropTargetType { get; }
    }

    public class TreeListDropEventArgs : EventArgs
    {
        internal TreeListDropEventArgs(DragDropManagerBase sourceManager, IList draggedRows, TreeListNode targetNode, DropTargetType dropTargetType, string draggingInfo)
        {
            SourceManager = sourceManager;
            DraggedRows = draggedRows;
            DropInfo = new TreeListDropInfo(targetNode, dropTargetType);
            DraggingInfo = draggingInfo;
        }

        internal DragDropManagerBase SourceManager { get; }
        public IList DraggedRows { get; }
        public IList<TreeListNode> SourceNodes => DraggedRows.OfType<TreeListNode>().ToList();
        public TreeListNode TargetNode => DropInfo.Node;
        public TreeListDropInfo DropInfo { get; }

        /// <summary>The text the drag showed (the manager's DraggingText).</summary>
        public string DraggingInfo { get; }

        public bool Handled { get; set; }
    }

    /// <summary>Lets a handler replace what the drag indicator says about the target row.</summary>
    public class CustomDraggingInfoEventArgs : EventArgs
    {
        internal CustomDraggingInfoEventArgs(object targetRow)
        {
            TargetRow = targetRow;
        }

        public object TargetRow { get; }
        public object CustomObject { get; set; }

        /// <summary>True shows CustomObject in the indicator.</summary>
        public bool IsExternal { get; set; }
    }

    /// <summary>A record being described for a drag: its description and whether it may be dragged.</summary>
    public class CustomDraggingInfoArgs : EventArgs
    {
        public CustomDraggingInfoArgs(object record)
        {
            Record = record;
        }

        public object Record { get; }
        public string SourceDescription { get; set; }
        public bool Allow { get; set; }
    }

    public class TreeListDragDropManager : DragDropManagerBase
    {
        private readonly TextBlock indicatorText = new TextBlock { Margin = new Thickness(6, 3, 6, 3) };
        private readonly Popup indicatorPopup;

        public TreeListDragDropManager()
        {
            ActionIndicator = new Border { Background = SystemColors.InfoBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = indicatorText };
            indicatorPopup = new Popup { Child = ActionIndicator, Placement = PlacementMode.Mouse, AllowsTransparency = true, IsHitTestVisible = false };
        }

        /// <summary>The box next to the pointer that tells what the drag will do; shown while a drag is under way.</summary>
        public FrameworkElement ActionIndicator { get; }

        /// <summary>What the indicator says about the dragged rows.</summary>
        public string DraggingText { get; set; }

        public event EventHandler<TreeListStartDragEventArgs> StartDrag;

        public event EventHandler<TreeListDragOverEventArgs> DragOver;

        public event EventHandler<TreeListDropEventArgs> Drop;

        public event EventHandler<CustomDraggingInfoEventArgs> CustomDraggingInfo;

        private TreeListControl Tree => AssociatedObject as TreeListControl;

        private protected override bool CanDropIntoRow => true;

        internal override object AsDragRow(object item) => Tree?.NodeOf(item) ?? item;

        internal override bool RaiseStartDrag(object row, IList rows)
        {
            var args = new TreeListStartDragEventArgs(Tree?.View as TreeListView, Tree?.NodeOf(row), rows.OfType<TreeListNode>().ToList());
            indicatorText.Text = DraggingText;
            indicatorPopup.IsOpen = true;
            StartDrag?.Invoke(this, args);
            if (!args.AllowDrag)
                indicatorPopup.IsOpen = false;
            return args.AllowDrag;
        }

        internal override void OnDragFinished() => indicatorPopup.IsOpen = false;

        /// <summary>Into a node: the dragged items take the node's key as their parent key; before or after: they move in the list.</summary>
        private protected override void MoveRows(IList rows, int targetHandle, DropTargetType type)
        {
            var contents = RowLists.Of(rows.Cast<object>().Select(r => r is TreeListNode node ? node.Content : r));
            var view = Tree?.View as TreeListView;
            object target = Control.GetRow(targetHandle);
            if (type != DropTargetType.InsertRowsIntoNode || target == null || string.IsNullOrEmpty(view?.KeyFieldName) || string.IsNullOrEmpty(view.ParentFieldName))
            {
                base.MoveRows(contents, targetHandle, type);
                return;
            }
            object key = FieldValue.Get(target, view.KeyFieldName);
            foreach (var item in contents)
                System.ComponentModel.TypeDescriptor.GetProperties(item).Find(view.ParentFieldName, false)?.SetValue(item, key);
            Tree.BuildNodes();
        }

        internal override bool RaiseDragOver(DragDropManagerBase sourceManager, int targetHandle, DropTargetType type)
        {
            object targetRow = Control.GetRow(targetHandle);
            var args = new TreeListDragOverEventArgs(sourceManager, sourceManager.DraggingRows, Tree?.NodeOf(targetRow), type);
            if (sourceManager == this)
                args.AllowDrop = !args.DraggedRows.OfType<TreeListNode>().Any(n => args.TargetNode != null && args.TargetNode.SelfAndAncestors().Contains(n));
            DragOver?.Invoke(this, args);
            var info = new CustomDraggingInfoEventArgs(targetRow);
            CustomDraggingInfo?.Invoke(this, info);
            indicatorText.Text = info.IsExternal ? $"{DraggingText} {info.CustomObject}".Trim() : DraggingText;
            indicatorPopup.IsOpen = true;
            return args.AllowDrop;
        }

        internal override bool RaiseDrop(DragDropManagerBase sourceManager, int targetHandle, DropTargetType type)
        {
            var args = new TreeListDropEventArgs(sourceManager, sourceManager.DraggingRows, Tree?.NodeOf(Control.GetRow(targetHandle)), type, DraggingText);
            Drop?.Invoke(this, args);
            indicatorPopup.IsOpen = false;
            return args.Handled;
        }
    }
}

namespace DevExpress.Xpf.Grid
{
    public abstract class DragDropManagerBase : Behavior
    {
        private static readonly IList NoRows = new ArrayList();
        private Point? pressPoint;
        private int pressHandle = DataControlBase.InvalidRowHandle;
        private DragEventArgs currentDrag;
        private bool cancelled;

        internal DataControlBase Control => AssociatedObject as DataControlBase;

        /// <summary>The data items (tree list: nodes) of the rows selected in this manager's control.</summary>
        public IList SelectedRows => Control == null ? NoRows : RowLists.Of(Control.SelectedItems.Cast<object>().Select(AsDragRow));

        /// <summary>The rows of the drag under way, or none.</summary>
        public IList DraggingRows { get; private set; } = NoRows;

        /// <summary>Stops the drag under way.</summary>
        public void Cancel() => cancelled = true;

        protected override void OnAttached()
        {
            var control = Control;
            if (control == null)
                return;
            control.AllowDrop = true;
            control.PreviewMouseLeftButtonDown += OnPress;
            control.PreviewMouseMove += OnMove;
            control.PreviewMouseLeftButtonUp += OnRelease;
            control.DragOver += OnDragOverControl;
            control.Drop += OnDropOnControl;
            control.DragLeave += OnDragLeaveControl;
        }

        protected override void OnDetaching()
        {
            var control = Control;
            if (control == null)
                return;
            control.PreviewMouseLeftButtonDown -= OnPress;
            control.PreviewMouseMove -= OnMove;
            control.PreviewMouseLeftButtonUp -= OnRelease;
            control.DragOver -= OnDragOverControl;
            control.Drop -= OnDropOnControl;
            control.DragLeave -= OnDragLeaveControl;
        }

        /// <summary>Called while rows from <paramref name="sourceManager"/> (whose control is <paramref name="source"/>) move over this control at <paramref name="pt"/>.</summary>
        public virtual void OnDragOver(DragDropManagerBase sourceManager, UIElement source, Point pt)
        {
            var (handle, type) = Target(pt);
            bool allow = RaiseDragOver(sourceManager, handle, type);
            if (currentDrag != null)
                currentDrag.Effects = !allow ? DragDropEffects.None
                    : (Keyboard.Modifiers & ModifierKeys.Control) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
        }

        /// <summary>Called when rows from <paramref name="sourceManager"/> are dropped on this control at <paramref name="pt"/>.</summary>
        protected virtual void OnDrop(DragDropManagerBase sourceManager, UIElement source, Point pt)
        {
            var (handle, type) = Target(pt);
            if (!RaiseDragOver(sourceManager, handle, type))
                return;
            if (!RaiseDrop(sourceManager, handle, type) && sourceManager == this)
                MoveRows(sourceManager.DraggingRows, handle, type);
        }

        internal abstract bool RaiseStartDrag(object row, IList rows);

        internal abstract bool RaiseDragOver(DragDropManagerBase sourceManager, int targetHandle, DropTargetType type);

        /// <summary>Raises Drop; true when a handler took care of it.</summary>
        internal abstract bool RaiseDrop(DragDropManagerBase sourceManager, int targetHandle, DropTargetType type);

        internal virtual object AsDragRow(object item) => item;

        internal virtual void OnDragFinished() { }

        /// <summary>Whether dropping on a row's middle puts the rows into it (tree lists).</summary>
        private protected virtual bool CanDropIntoRow => false;

        private (int, DropTargetType) Target(Point pt)
        {
            var control = Control;
            var hit = control.HitTest(control.InputHitTest(pt) as DependencyObject);
            if (!hit.InRow)
                return (DataControlBase.InvalidRowHandle, DropTargetType.DataArea);
            var row = (FrameworkElement)control.ItemContainerGenerator.ContainerFromIndex(hit.RowHandle);
            double y = row == null ? 0 : control.TranslatePoint(pt, row).Y / Math.Max(1, row.ActualHeight);
            var type = CanDropIntoRow
                ? (y < 0.25 ? DropTargetType.InsertRowsBefore : y > 0.75 ? DropTargetType.InsertRowsAfter : DropTargetType.InsertRowsIntoNode)
                : (y < 0.5 ? DropTargetType.InsertRowsBefore : DropTargetType.InsertRowsAfter);
            return (hit.RowHandle, type);
        }

        private protected virtual void MoveRows(IList rows, int targetHandle, DropTargetType type)
        {
            var control = Control;
            if (!(control.ItemsSource is IList list) || list.IsReadOnly || list.IsFixedSize || targetHandle == DataControlBase.InvalidRowHandle)
                return;
            object target = control.GetRow(targetHandle);
            var moving = rows.Cast<object>().Where(r => list.Contains(r) && !ReferenceEquals(r, target)).ToList();
            if (moving.Count == 0)
                return;
            foreach (var row in moving)
                list.Remove(row);
            int index = list.IndexOf(target) + (type == DropTargetType.InsertRowsAfter ? 1 : 0);
            foreach (var row in moving)
                list.Insert(index++, row);
        }

        private void OnPress(object sender, MouseButtonEventArgs e)
        {
            var hit = Control.HitTest(e.OriginalSource as DependencyObject);
            pressHandle = hit.RowHandle;
            pressPoint = hit.InRow ? e.GetPosition(Control) : (Point?)null;
        }

        private void OnRelease(object sender, MouseButtonEventArgs e) => pressPoint = null;

        private void OnMove(object sender, MouseEventArgs e)
        {
            if (pressPoint == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var delta = e.GetPosition(Control) - pressPoint.Value;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            pressPoint = null;
            object row = Control.GetRow(pressHandle);
            var rows = Control.SelectedItems.Contains(row) ? SelectedRows : RowLists.Of(new[] { AsDragRow(row) });
            cancelled = false;
            if (!RaiseStartDrag(row, rows) || cancelled)
                return;
            DraggingRows = rows;
            try
            {
                System.Windows.DragDrop.DoDragDrop(Control, new DataObject(typeof(DragDropManagerBase), this), DragDropEffects.Move | DragDropEffects.Copy);
            }
            finally
            {
                DraggingRows = NoRows;
                OnDragFinished();
            }
        }

        private static DragDropManagerBase Source(DragEventArgs e) => e.Data.GetData(typeof(DragDropManagerBase)) as DragDropManagerBase;

        private void OnDragOverControl(object sender, DragEventArgs e)
        {
            var source = Source(e);
            e.Handled = true;
            if (source == null || source.cancelled)
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            currentDrag = e;
            try
            {
                OnDragOver(source, source.Control, e.GetPosition(Control));
            }
            finally
            {
                currentDrag = null;
            }
        }

        private void OnDropOnControl(object sender, DragEventArgs e)
        {
            var source = Source(e);
            if (source == null || source.cancelled)
                return;
            e.Handled = true;
            OnDrop(source, source.Control, e.GetPosition(Control));
        }

        private void OnDragLeaveControl(object sender, DragEventArgs e) => OnDragFinished();
    }

    public class GridDragDropManager : DragDropManagerBase
    {
        public GridControl GridControl => AssociatedObject as GridControl;

        public event EventHandler<GridStartDragEventArgs> StartDrag;

        public event EventHandler<GridDropEventArgs> Drop;

        internal override bool RaiseStartDrag(object row, IList rows)
        {
            var args = new GridStartDragEventArgs(row, rows);
            StartDrag?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <summary>
        /// Every target is accepted here, because this grid manager raises no DragOver event,
        /// unlike DevExpress's GridDragDropManager, whose DragOver handlers can refuse a drop.
        /// </summary>
        internal override bool RaiseDragOver(DragDropManagerBase sourceManager, int targetHandle, DropTargetType type) => true;

        internal override bool RaiseDrop(DragDropManagerBase sourceManager, int targetHandle, DropTargetType type)
        {
            var args = new GridDropEventArgs(sourceManager, sourceManager.DraggingRows, targetHandle, Control.GetRow(targetHandle), type);
            Drop?.Invoke(this, args);
            return args.Handled;
        }
    }
}
