// Stand-in for DevExpress WPF: grid and tree list columns on WPF DataGrid columns. A cell shows
// the row's FieldName value as text, or the column's CellTemplate over an EditGridCellData; in
// edit mode a text box edits the field.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace DevExpress.Xpf.Grid
{
    public abstract class ColumnBase : DataGridColumn
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(
            nameof(FieldName), typeof(string), typeof(ColumnBase),
            new PropertyMetadata(null, (d, e) => ((ColumnBase)d).SortMemberPath = (string)e.NewValue));

        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(
            nameof(CellTemplate), typeof(DataTemplate), typeof(ColumnBase));

        /// <summary>
        /// AllowEditing is a nullable bool here, where DevExpress uses DefaultBoolean. Only false
        /// changes anything: it makes the column read-only. True does not make a column editable in
        /// a read-only grid.
        /// </summary>
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(
            nameof(AllowEditing), typeof(bool?), typeof(ColumnBase),
            new PropertyMetadata(null, (d, e) => ((ColumnBase)d).IsReadOnly = (bool?)e.NewValue == false));

        public string FieldName
        {
            get => (string)GetValue(FieldNameProperty);
            set => SetValue(FieldNameProperty, value);
        }

        public DataTemplate CellTemplate
        {
            get => (DataTemplate)GetValue(CellTemplateProperty);
            set => SetValue(CellTemplateProperty, value);
        }

        /// <summary>Null follows the view's AllowEditing.</summary>
        public bool? AllowEditing
        {
            get => (bool?)GetValue(AllowEditingProperty);
            set => SetValue(AllowEditingProperty, value);
        }

        public bool Visible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        private protected virtual DataTemplate EffectiveTemplate => CellTemplate;

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var grid = DataGridOwner as DataControlBase;
            var rowData = grid?.CreateRowData(dataItem) ?? new RowData(null, dataItem);
            UIElement content;
            if (grid?.View is CardView cards && cards.CardTemplate != null)
                content = new ContentPresenter { Content = new CardData(rowData, this), ContentTemplate = cards.CardTemplate };
            else if (EffectiveTemplate != null)
                content = new GridCellContentPresenter { Content = new EditGridCellData(rowData, this), ContentTemplate = EffectiveTemplate };
            else
            {
                var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center };
                text.SetBinding(TextBlock.TextProperty, new Binding(FieldName ?? ".") { Source = dataItem, Mode = BindingMode.OneWay, Converter = new DisplayTextConverter(grid, this, dataItem) });
                content = text;
            }
            var editor = new LightweightCellEditor(rowData, this, grid?.DecorateCell(this, dataItem, content) ?? content);
            if (ReadLocalValue(FontWeightProperty) != DependencyProperty.UnsetValue)
                cell.FontWeight = FontWeight;
            return editor;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (EffectiveTemplate != null || string.IsNullOrEmpty(FieldName))
                return GenerateElement(cell, dataItem);
            // Edit mode is always a plain text box bound to FieldName. DevExpress instead picks
            // the in-place editor from the column's EditSettings, which this stub does not have.
            var box = new TextBox { BorderThickness = new Thickness(0) };
            box.SetBinding(TextBox.TextProperty, new Binding(FieldName) { Source = dataItem, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            return box;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            if (editingElement is TextBox box)
            {
                box.Focus();
                box.SelectAll();
            }
            return null;
        }

        public static readonly DependencyProperty FontWeightProperty = TextElement.FontWeightProperty.AddOwner(typeof(ColumnBase));

        public FontWeight FontWeight
        {
            get => (FontWeight)GetValue(FontWeightProperty);
            set => SetValue(FontWeightProperty, value);
        }

        private sealed class DisplayTextConverter : IValueConverter
        {
            private readonly DataControlBase grid;
            private readonly ColumnBase column;
            private readonly object row;

            public DisplayTextConverter(DataControlBase grid, ColumnBase column, object row)
            {
                this.grid = grid;
                this.column = column;
                this.row = row;
            }

            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                grid?.GetDisplayText(column, row, value) ?? System.Convert.ToString(value, culture);

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                Binding.DoNothing;
        }
    }

    public class GridColumn : ColumnBase
    {
        public static readonly DependencyProperty ElementTemplateProperty = DependencyProperty.Register(
            nameof(ElementTemplate), typeof(DataTemplate), typeof(GridColumn));

        public static readonly DependencyProperty DataTypeProperty = DependencyProperty.Register(
            nameof(DataType), typeof(object), typeof(GridColumn));

        public static readonly DependencyProperty HorizontalHeaderContentAlignmentProperty = DependencyProperty.Register(
            nameof(HorizontalHeaderContentAlignment), typeof(HorizontalAlignment), typeof(GridColumn),
            new PropertyMetadata(HorizontalAlignment.Left, OnHeaderAlignmentChanged));

        /// <summary>The template of the cell's editor; used when there is no CellTemplate.</summary>
        public DataTemplate ElementTemplate
        {
            get => (DataTemplate)GetValue(ElementTemplateProperty);
            set => SetValue(ElementTemplateProperty, value);
        }

        /// <summary>A sample of the column's value type (for example a Byte).</summary>
        public object DataType
        {
            get => GetValue(DataTypeProperty);
            set => SetValue(DataTypeProperty, value);
        }

        public HorizontalAlignment HorizontalHeaderContentAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalHeaderContentAlignmentProperty);
            set => SetValue(HorizontalHeaderContentAlignmentProperty, value);
        }

        private protected override DataTemplate EffectiveTemplate => CellTemplate ?? ElementTemplate;

        private static void OnHeaderAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var style = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, e.NewValue));
            ((GridColumn)d).HeaderStyle = style;
        }
    }

    public class TreeListColumn : ColumnBase { }
}
