/*
 * Extends the grid drag-drop manager with two string dependency properties. While rows are dragged
 * over the manager's own grid, it writes a summary of the dragged row count into DraggingInfo.
 * Drag-over and drop events from any other element are not passed to the base handling.
 */
using System.Windows;
using System.Windows.Markup;
using DevExpress.Xpf.Grid;

namespace LanvaNo.Controls.Circulation;
public partial class CirculationGridDragDropManager : GridDragDropManager, IComponentConnector
{
   public static readonly DependencyProperty DropDisabledCirculationProperty;

   public static readonly DependencyProperty DraggingInfoProperty;

   public string DropDisabledCirculation { get => (string)GetValue(DropDisabledCirculationProperty); set => SetValue(DropDisabledCirculationProperty, value); }

   public string DraggingInfo { get => (string)GetValue(DraggingInfoProperty); set => SetValue(DraggingInfoProperty, value); }

   static CirculationGridDragDropManager()
   {
      DropDisabledCirculationProperty = DependencyProperty.Register(nameof(DropDisabledCirculation), typeof(string), typeof(CirculationGridDragDropManager), new PropertyMetadata(string.Empty));
      DraggingInfoProperty = DependencyProperty.Register(nameof(DraggingInfo), typeof(string), typeof(CirculationGridDragDropManager), new PropertyMetadata(""));
   }

   public CirculationGridDragDropManager()
   {
      InitializeComponent();
   }

   public override void OnDragOver(DragDropManagerBase sourceManager, UIElement source, Point pt)
   {
      // Drag-over from any other element is ignored, so DraggingInfo keeps whatever value it last
      // had.
      if (GridControl == source)
      {
         base.OnDragOver(sourceManager, source, pt);
         string dragInfo = "Number of Mail Items: " + sourceManager.SelectedRows.Count;
         // For example, three selected rows give "Number of Mail Items: 3 (with attachments)",
         // while a single row gives no suffix.
         if (sourceManager.SelectedRows.Count > 1)
         {
            dragInfo += " (with attachments)";
         }

         DraggingInfo = dragInfo;
      }
   }

   protected override void OnDrop(DragDropManagerBase sourceManager, UIElement source, Point pt)
   {
      // Drops from a different source are not passed to the base, so nothing happens for them.
      if (GridControl == source)
      {
         base.OnDrop(sourceManager, source, pt);
      }
   }
}
