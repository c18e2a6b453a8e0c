/*
 * Chooses a cell template from the linked list control's message layout. A horizontal split gets
 * the single-line template, and a vertical split or single layout gets the multi-line one.
 */
using System.Windows;
using System.Windows.Controls;
using LanvaNo.Types.Option;

namespace LanvaNo.Controls.Circulation;

public class DraftMailItemCellDisplayTemplateSelector : DataTemplateSelector
{
   public CirculationDraftMailListControl? CirculationDraftMailListControl { get; set; }

   public DataTemplate? SingleLineTemplate { get; set; }

   public DataTemplate? MultiLineTemplate { get; set; }

   public override DataTemplate? SelectTemplate(object item, DependencyObject container)
   {
      if (CirculationDraftMailListControl?.MessageLayoutOption == LayoutOption.Split_Horizontal)
      {
         return (SingleLineTemplate);
      }

      if (CirculationDraftMailListControl?.MessageLayoutOption == LayoutOption.Split_Vertical)
      {
         return MultiLineTemplate;
      }

      if (CirculationDraftMailListControl?.MessageLayoutOption == LayoutOption.Single)
      {
         return MultiLineTemplate;
      }

      // This fallback is reached when no control is set or the layout is some other value.
      return base.SelectTemplate(item, container);
   }
}
