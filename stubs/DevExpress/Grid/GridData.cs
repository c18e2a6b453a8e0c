// Stand-in for DevExpress WPF: the data objects behind grid rows and cells. A cell template's
// DataContext is an EditGridCellData (Row, RowData, Value), a card's a CardData; each cell's
// element sits in a LightweightCellEditor that knows its row.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Grid
{
    public sealed class RowHandle
    {
        public RowHandle(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }

    /// <summary>A row of a grid: the data item and, looked up on demand, its row handle.</summary>
    public class RowData : DependencyObject
    {
        internal RowData(DataControlBase grid, object row)
        {
            Grid = grid;
            Row = row;
        }

        internal DataControlBase Grid { get; }

        public object Row { get; }

        public RowHandle RowHandle => new RowHandle(Grid?.FindRow(Row) ?? DataControlBase.InvalidRowHandle);
    }

    public class TreeListRowData : RowData
    {
        internal TreeListRowData(DataControlBase grid, TreeListNode node, object row) : base(grid, node?.Content ?? row)
        {
            Node = node;
        }

        internal TreeListNode Node { get; }
    }

    public class EditGridCellData : INotifyPropertyChanged
    {
        private readonly ColumnBase column;

        internal EditGridCellData(RowData rowData, ColumnBase column)
        {
            RowData = rowData;
            this.column = column;
            if (rowData.Row is INotifyPropertyChanged notifying)
                PropertyChangedEventManager.AddHandler(notifying, OnRowPropertyChanged, (column.FieldName ?? string.Empty).Split('.')[0]);
        }

        private void OnRowPropertyChanged(object sender, PropertyChangedEventArgs e) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));

        public event PropertyChangedEventHandler PropertyChanged;

        public RowData RowData { get; }

        public object Row => RowData.Row;

        /// <summary>The row's value of the cell's column.</summary>
        public object Value => FieldValue.Get(Row, column.FieldName);
    }

    public class CardData : EditGridCellData
    {
        internal CardData(RowData rowData, ColumnBase column) : base(rowData, column) { }

        public RowHandle RowHandle => RowData.RowHandle;
    }

    /// <summary>A visible row: its handle (Key) and data item.</summary>
    public class GridRowInfo
    {
        internal GridRowInfo(int rowHandle, object row)
        {
            Key = rowHandle;
            Row = row;
        }

        public int Key { get; }
        public int RowHandle => Key;
        internal object Row { get; }
    }

    /// <summary>What lies under a point of a view.</summary>
    public class TableViewHitInfo
    {
        internal TableViewHitInfo(int rowHandle, ColumnBase column)
        {
            RowHandle = rowHandle;
            ColumnCore = column;
        }

        public int RowHandle { get; }

        /// <summary>The grid column under the point (null over a tree list column).</summary>
        public GridColumn Column => ColumnCore as GridColumn;

        internal ColumnBase ColumnCore { get; }

        public bool InRowCell => RowHandle != DataControlBase.InvalidRowHandle && ColumnCore != null;
        internal bool InRow => RowHandle != DataControlBase.InvalidRowHandle;
    }

    /// <summary>The DataContext of a row context menu: the view and the row it opened on.</summary>
    public class GridCellMenuInfo
    {
        internal GridCellMenuInfo(DataViewBase view, RowData row, ColumnBase column)
        {
            View = view;
            Row = row;
            Column = column;
        }

        public DataViewBase View { get; }
        public RowData Row { get; }
        internal ColumnBase Column { get; }
    }

    /// <summary>The element that holds one cell's content.</summary>
    public class LightweightCellEditor : Decorator
    {
        internal LightweightCellEditor(RowData rowData, ColumnBase column, UIElement content)
        {
            RowData = rowData;
            Column = column;
            Child = content;
        }

        public RowData RowData { get; }

        internal ColumnBase Column { get; }

        public static LightweightCellEditor GetOwnerLightweightCellEditor(DependencyObject element) =>
            LayoutHelper.FindParentObject<LightweightCellEditor>(element);

        public static RowData GetOwnerRowData(LightweightCellEditor editor) => editor?.RowData;
    }

    /// <summary>Presents a cell's data with the column's template.</summary>
    public class GridCellContentPresenter : ContentPresenter { }

    /// <summary>Reads cell text as a number (and numbers back as text).</summary>
    public class NumericCellDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string text && double.TryParse(text, NumberStyles.Any, culture, out var number) ? number : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            targetType == typeof(string) ? System.Convert.ToString(value, culture) : value;
    }

    internal static class FieldValue
    {
        /// <summary>The value at a property path such as "Name" or "Account.Name"; null when missing.</summary>
        public static object Get(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item;
            foreach (var name in path.Split('.'))
            {
                if (item == null)
                    return null;
                var property = TypeDescriptor.GetProperties(item).Find(name, false);
                item = property?.GetValue(item);
            }
            return item;
        }
    }
}
