// Stand-in for DevExpress WPF: the tree list. TreeListControl builds TreeListNodes from its
// ItemsSource, either from a flat list linked by KeyFieldName/ParentFieldName or from each
// item's ChildNodesPath collection; its rows are the contents of the expanded, unfiltered
// nodes, the first column indented with an expand button.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Grid
{
    public class TreeListNode
    {
        internal TreeListNode(object content, TreeListNode parent)
        {
            Content = content;
            ParentNode = parent;
        }

        public object Content { get; }
        public TreeListNode ParentNode { get; }
        public TreeListNodeCollection Nodes { get; } = new TreeListNodeCollection();
        internal bool IsExpanded { get; set; }
        internal bool HasChildren => Nodes.Count > 0;
        internal int Level => ParentNode == null ? 0 : ParentNode.Level + 1;

        internal IEnumerable<TreeListNode> SelfAndAncestors()
        {
            for (var node = this; node != null; node = node.ParentNode)
                yield return node;
        }

        internal IEnumerable<TreeListNode> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in Nodes)
                foreach (var node in child.SelfAndDescendants())
                    yield return node;
        }
    }

    public class TreeListNodeCollection : Collection<TreeListNode> { }

    /// <summary>Row handles in the order the rows show.</summary>
    public class DataController
    {
        private readonly DataControlBase owner;

        internal DataController(DataControlBase owner)
        {
            this.owner = owner;
        }

        public IEnumerable<int> GetAllFilteredAndSortedRowHandles() => Enumerable.Range(0, owner.VisibleRowCount);
    }

    public class TreeListControl : DataControlBase
    {
        private readonly ObservableCollection<object> rows = new ObservableCollection<object>();
        private readonly TreeListNodeCollection roots = new TreeListNodeCollection();
        private readonly Dictionary<object, TreeListNode> nodesByContent = new Dictionary<object, TreeListNode>(ReferenceComparer.Instance);
        private readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();
        private readonly HashSet<object> expandedByUser = new HashSet<object>(ReferenceComparer.Instance);
        private readonly HashSet<object> collapsedByUser = new HashSet<object>(ReferenceComparer.Instance);

        public TreeListControl()
        {
            ShowRows(rows);
        }

        /// <summary>Scrolls to the focused row after sorting; the stand-in keeps the source order.</summary>
        public bool AutoScrollOnSorting { get; set; } = true;

        /// <summary>Completes once the rows that are pending have been laid out.</summary>
        public System.Threading.Tasks.Task WaitAsync() => Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Loaded).Task;

        public object SelectedRow
        {
            get => SelectedItem;
            set => SelectedItem = value;
        }

        public DataController DataController => new DataController(this);

        internal TreeListNodeCollection Roots => roots;

        internal TreeListView TreeView => View as TreeListView;

        /// <summary>All items in source order (a parent before its children).</summary>
        private List<object> ListItems() => roots.SelectMany(r => r.SelfAndDescendants()).Select(n => n.Content).ToList();

        /// <summary>The item at a position of the source list.</summary>
        public object GetItem(int listIndex)
        {
            var items = ItemsSource is IList list && TreeView?.TreeDerivationMode != TreeDerivationMode.ChildNodesSelector ? list.Cast<object>().ToList() : ListItems();
            return listIndex >= 0 && listIndex < items.Count ? items[listIndex] : null;
        }

        public int GetRowHandleByListIndex(int listIndex) => FindRow(GetItem(listIndex));

        /// <summary>Selects and focuses the row of the item; completes once it is laid out.</summary>
        public System.Threading.Tasks.Task SelectNode(object row)
        {
            SelectNodeByRowHandle(row);
            return WaitAsync();
        }

        public void SelectNodeByRowHandle(object row)
        {
            CurrentItem = row;
            SelectedItem = row;
        }

        /// <summary>The focused row's node.</summary>
        public TreeListNode GetContainingTreeListNode() => NodeOf(CurrentItem);

        internal TreeListNode NodeOf(object content) =>
            content != null && nodesByContent.TryGetValue(content, out var node) ? node : null;

        public override void RefreshData() => BuildNodes();

        private protected override void SetRows(object source) => BuildNodes();

        /// <summary>The view says how the nodes are built.</summary>
        private protected override void OnViewAttached() => BuildNodes();

        internal override RowData CreateRowData(object row) => new TreeListRowData(this, NodeOf(row), row);

        internal void BuildNodes()
        {
            foreach (var collection in watched)
                collection.CollectionChanged -= OnSourceChanged;
            watched.Clear();
            roots.Clear();
            nodesByContent.Clear();
            var view = TreeView;
            var source = ItemsSource as IEnumerable;
            Watch(source);
            if (source != null)
            {
                if (!string.IsNullOrEmpty(view?.ChildNodesPath) || view?.TreeDerivationMode == TreeDerivationMode.ChildNodesSelector)
                    foreach (var item in source)
                        AddHierarchy(item, null, view?.ChildNodesPath);
                else
                    AddSelfReferenced(source.Cast<object>().ToList(), view?.KeyFieldName, view?.ParentFieldName);
            }
            bool expandAll = view?.AutoExpandAllNodes == true;
            foreach (var node in nodesByContent.Values)
                node.IsExpanded = expandAll ? !collapsedByUser.Contains(node.Content) : expandedByUser.Contains(node.Content);
            UpdateRows();
        }

        private void AddHierarchy(object item, TreeListNode parent, string childPath)
        {
            if (item == null || nodesByContent.ContainsKey(item))
                return;
            var node = new TreeListNode(item, parent);
            nodesByContent[item] = node;
            (parent?.Nodes ?? roots).Add(node);
            var children = FieldValue.Get(item, childPath) as IEnumerable;
            if (string.IsNullOrEmpty(childPath) || children == null || children is string)
                return;
            Watch(children);
            foreach (var child in children)
                AddHierarchy(child, node, childPath);
        }

        private void AddSelfReferenced(List<object> items, string keyField, string parentField)
        {
            var byKey = new Dictionary<object, object>();
            if (!string.IsNullOrEmpty(keyField))
                foreach (var item in items)
                {
                    var key = FieldValue.Get(item, keyField);
                    if (key != null && !byKey.ContainsKey(key))
                        byKey[key] = item;
                }
            TreeListNode Add(object item, int depth)
            {
                if (nodesByContent.TryGetValue(item, out var existing))
                    return existing;
                TreeListNode parent = null;
                var parentKey = string.IsNullOrEmpty(parentField) ? null : FieldValue.Get(item, parentField);
                if (parentKey != null && depth < items.Count && byKey.TryGetValue(parentKey, out var parentItem) && !ReferenceEquals(parentItem, item))
                    parent = Add(parentItem, depth + 1);
                var node = new TreeListNode(item, parent);
                nodesByContent[item] = node;
                (parent?.Nodes ?? roots).Add(node);
                return node;
            }
            foreach (var item in items.Where(i => i != null))
                Add(item, 0);
        }

        private void Watch(IEnumerable collection)
        {
            if (collection is INotifyCollectionChanged notifying)
            {
                notifying.CollectionChanged += OnSourceChanged;
                watched.Add(notifying);
            }
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildNodes();

        /// <summary>Brings the rows in line with the expanded, visible nodes, moving as few rows as possible.</summary>
        internal void UpdateRows()
        {
            var wanted = new List<object>();
            void Visit(TreeListNode node)
            {
                if (TreeView != null && !TreeView.IsNodeVisible(node))
                    return;
                wanted.Add(node.Content);
                if (node.IsExpanded)
                    foreach (var child in node.Nodes)
                        Visit(child);
            }
            foreach (var root in roots)
                Visit(root);
            for (int i = 0; i < wanted.Count; i++)
            {
                if (i < rows.Count && ReferenceEquals(rows[i], wanted[i]))
                    continue;
                int existing = IndexOf(wanted[i], i + 1);
                if (existing >= 0)
                    rows.Move(existing, i);
                else
                    rows.Insert(i, wanted[i]);
            }
            while (rows.Count > wanted.Count)
                rows.RemoveAt(rows.Count - 1);
        }

        private int IndexOf(object item, int start)
        {
            for (int i = start; i < rows.Count; i++)
                if (ReferenceEquals(rows[i], item))
                    return i;
            return -1;
        }

        /// <summary>Expands or collapses a node; the choice outlives rebuilding the nodes.</summary>
        internal void SetExpanded(TreeListNode node, bool expanded, bool update = true)
        {
            if (node == null)
                return;
            node.IsExpanded = expanded;
            (expanded ? expandedByUser : collapsedByUser).Add(node.Content);
            (expanded ? collapsedByUser : expandedByUser).Remove(node.Content);
            if (update)
                UpdateRows();
        }

        internal override UIElement DecorateCell(ColumnBase column, object row, UIElement content)
        {
            var node = NodeOf(row);
            var first = Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault();
            if (node == null || column != first)
                return content;
            var panel = new DockPanel { Margin = new Thickness(node.Level * 16, 0, 0, 0) };
            var expander = new ToggleButton
            {
                Width = 16,
                Focusable = false,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                IsChecked = node.IsExpanded,
                Content = node.IsExpanded ? "\u25BE" : "\u25B8",
                Visibility = node.HasChildren && TreeView?.ShowExpandButtons != false ? Visibility.Visible : Visibility.Hidden,
            };
            expander.Click += (s, e) =>
            {
                SetExpanded(node, expander.IsChecked == true);
                expander.Content = node.IsExpanded ? "\u25BE" : "\u25B8";
            };
            DockPanel.SetDock(expander, Dock.Left);
            panel.Children.Add(expander);
            panel.Children.Add(content);
            return panel;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var node = NodeOf(CurrentItem);
            if (node != null && !IsEditing() && (e.Key == Key.Left || e.Key == Key.Right) && node.HasChildren && node.IsExpanded == (e.Key == Key.Left))
            {
                SetExpanded(node, e.Key == Key.Right);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        private bool IsEditing() => Keyboard.FocusedElement is TextBox box && ItemsControl.ContainerFromElement(this, box) != null;

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }

    public class TreeListView : DataViewBase
    {
        public static readonly DependencyProperty KeyFieldNameProperty = Rebuild(nameof(KeyFieldName), (string)null);
        public static readonly DependencyProperty ParentFieldNameProperty = Rebuild(nameof(ParentFieldName), (string)null);
        public static readonly DependencyProperty ChildNodesPathProperty = Rebuild(nameof(ChildNodesPath), (string)null);
        public static readonly DependencyProperty TreeDerivationModeProperty = Rebuild(nameof(TreeDerivationMode), TreeDerivationMode.Selfreference);
        public static readonly DependencyProperty AutoExpandAllNodesProperty = Rebuild(nameof(AutoExpandAllNodes), false);
        public static readonly DependencyProperty ShowExpandButtonsProperty = Option(nameof(ShowExpandButtons), true, typeof(TreeListView));
        public static readonly DependencyProperty ShowNodeImagesProperty = Option(nameof(ShowNodeImages), false, typeof(TreeListView));
        public static readonly DependencyProperty AllowCascadeUpdateProperty = Option(nameof(AllowCascadeUpdate), false, typeof(TreeListView));
        public static readonly DependencyProperty AllowColumnMovingProperty = Option(nameof(AllowColumnMoving), true, typeof(TreeListView));
        public static readonly DependencyProperty AllowResizingProperty = Option(nameof(AllowResizing), true, typeof(TreeListView));
        public static readonly DependencyProperty AllowSortingProperty = Option(nameof(AllowSorting), true, typeof(TreeListView));
        public static readonly DependencyProperty EnableSelectedRowAppearanceProperty = Option(nameof(EnableSelectedRowAppearance), true, typeof(TreeListView));
        public static readonly DependencyProperty ShowInplaceEditorProperty = Option(nameof(ShowInplaceEditor), true, typeof(TreeListView));
        public static readonly DependencyProperty AllowNodeDragDropProperty = Option(nameof(AllowNodeDragDrop), false, typeof(TreeListView));

        private TextBox activeEditor;

        private static DependencyProperty Rebuild<T>(string name, T defaultValue) =>
            DependencyProperty.Register(name, typeof(T), typeof(TreeListView),
                new PropertyMetadata(defaultValue, (d, e) => ((TreeListView)d).TreeList?.BuildNodes()));

        public string KeyFieldName { get => (string)GetValue(KeyFieldNameProperty); set => SetValue(KeyFieldNameProperty, value); }
        public string ParentFieldName { get => (string)GetValue(ParentFieldNameProperty); set => SetValue(ParentFieldNameProperty, value); }

        /// <summary>The property of an item that holds its child items.</summary>
        public string ChildNodesPath { get => (string)GetValue(ChildNodesPathProperty); set => SetValue(ChildNodesPathProperty, value); }

        public TreeDerivationMode TreeDerivationMode { get => (TreeDerivationMode)GetValue(TreeDerivationModeProperty); set => SetValue(TreeDerivationModeProperty, value); }
        public bool AutoExpandAllNodes { get => (bool)GetValue(AutoExpandAllNodesProperty); set => SetValue(AutoExpandAllNodesProperty, value); }
        public bool ShowExpandButtons { get => (bool)GetValue(ShowExpandButtonsProperty); set => SetValue(ShowExpandButtonsProperty, value); }

        /// <summary>Node images; the stand-in shows none.</summary>
        public bool ShowNodeImages { get => (bool)GetValue(ShowNodeImagesProperty); set => SetValue(ShowNodeImagesProperty, value); }

        /// <summary>Checking a node checks its children; the stand-in has no node check boxes.</summary>
        public bool AllowCascadeUpdate { get => (bool)GetValue(AllowCascadeUpdateProperty); set => SetValue(AllowCascadeUpdateProperty, value); }

        public bool AllowColumnMoving { get => (bool)GetValue(AllowColumnMovingProperty); set => SetValue(AllowColumnMovingProperty, value); }
        public bool AllowResizing { get => (bool)GetValue(AllowResizingProperty); set => SetValue(AllowResizingProperty, value); }
        public bool AllowSorting { get => (bool)GetValue(AllowSortingProperty); set => SetValue(AllowSortingProperty, value); }

        /// <summary>False draws selected rows like the others.</summary>
        public bool EnableSelectedRowAppearance { get => (bool)GetValue(EnableSelectedRowAppearanceProperty); set => SetValue(EnableSelectedRowAppearanceProperty, value); }

        /// <summary>False keeps cells from opening an editor.</summary>
        public bool ShowInplaceEditor { get => (bool)GetValue(ShowInplaceEditorProperty); set => SetValue(ShowInplaceEditorProperty, value); }

        /// <summary>Nodes may be dragged (with a TreeListDragDropManager on the tree).</summary>
        public bool AllowNodeDragDrop { get => (bool)GetValue(AllowNodeDragDropProperty); set => SetValue(AllowNodeDragDropProperty, value); }

        internal TreeListControl TreeList => DataControl as TreeListControl;

        public TreeListNodeCollection Nodes => TreeList?.Roots ?? new TreeListNodeCollection();

        /// <summary>Every node, a parent before its children.</summary>
        public IEnumerable<TreeListNode> AllNodes => Nodes.SelectMany(n => n.SelfAndDescendants());

        public TreeListNode FocusedNode
        {
            get => TreeList?.NodeOf(DataControl.CurrentItem);
            set => FocusNode(value);
        }

        /// <summary>The nodes of the selected rows.</summary>
        public IList<object> SelectedItems =>
            (DataControl?.SelectedItems.Cast<object>() ?? Enumerable.Empty<object>()).Select(i => (object)TreeList.NodeOf(i)).Where(n => n != null).ToList();

        /// <summary>The text in the open cell editor.</summary>
        public object EditValue => activeEditor?.Text;

        public event TreeListNodeFilterEventHandler CustomNodeFilter;

        public event TreeListShowingEditorEventHandler ShowingEditor;

        public event TreeListEditorEventHandler HiddenEditor;

        /// <summary>Expands the node's parents and focuses its row.</summary>
        public void FocusNode(TreeListNode node)
        {
            var tree = TreeList;
            if (tree == null || node == null)
                return;
            for (var parent = node.ParentNode; parent != null; parent = parent.ParentNode)
                tree.SetExpanded(parent, true, false);
            tree.UpdateRows();
            FocusedRowHandle = tree.FindRow(node.Content);
        }

        public TreeListNode GetNodeByRowHandle(int rowHandle) => TreeList?.NodeOf(DataControl.GetRow(rowHandle));

        public object GetRow(int rowHandle) => DataControl?.GetRow(rowHandle);

        public void ShowEditor() => ShowEditor(true);

        /// <summary>Opens the editor of the focused row's first cell.</summary>
        public void ShowEditor(bool selectAll)
        {
            // selectAll is ignored in this stub, so ShowEditor() and ShowEditor(false) behave the
            // same; in DevExpress, passing true selects all of the text in the editor that opens.
            var grid = DataControl;
            if (grid?.CurrentItem == null || grid.Columns.Count == 0)
                return;
            grid.CurrentCell = new DataGridCellInfo(grid.CurrentItem, grid.CurrentColumn ?? grid.Columns[0]);
            grid.Focus();
            grid.BeginEdit();
        }

        internal bool IsNodeVisible(TreeListNode node)
        {
            var handler = CustomNodeFilter;
            if (handler == null)
                return true;
            var args = new TreeListNodeFilterEventArgs(node);
            handler(this, args);
            return !args.Handled || args.Visible;
        }

        private protected override bool IsEditable => base.IsEditable && ShowInplaceEditor;

        internal override void ApplyOptions()
        {
            base.ApplyOptions();
            var grid = DataControl;
            if (grid == null)
                return;
            grid.CanUserReorderColumns = AllowColumnMoving;
            grid.CanUserResizeColumns = AllowResizing;
            grid.CanUserSortColumns = AllowSorting;
            if (EnableSelectedRowAppearance)
                grid.ClearValue(DataGrid.RowStyleProperty);
            else
            {
                var plain = new Style(typeof(DataGridRow));
                plain.Resources[SystemColors.HighlightBrushKey] = Brushes.Transparent;
                plain.Resources[SystemColors.HighlightTextBrushKey] = SystemColors.ControlTextBrush;
                plain.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = Brushes.Transparent;
                grid.RowStyle = plain;
            }
        }

        internal override bool CanShowEditor(ColumnBase column, object row)
        {
            if (!base.CanShowEditor(column, row))
                return false;
            var args = new TreeListShowingEditorEventArgs(TreeList?.NodeOf(row), column);
            ShowingEditor?.Invoke(this, args);
            return !args.Cancel;
        }

        internal override void OnEditorHidden(ColumnBase column, object row, FrameworkElement editor)
        {
            activeEditor = editor as TextBox;
            HiddenEditor?.Invoke(this, new TreeListEditorEventArgs(TreeList?.NodeOf(row), column));
            activeEditor = null;
        }
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    /// <summary>Chooses the image of a tree list row.</summary>
    public abstract class TreeListNodeImageSelector
    {
        public abstract System.Windows.Media.ImageSource Select(TreeListRowData rowData);
    }
}
