/*
 * A grid drag-and-drop manager that accepts drag-over and drop only when the source element is its
 * own grid, so rows can move within that grid while drags from other controls get no handling.
 * Each drag over its own grid also sets DraggingInfo to the DropDisabledCirculation text, which
 * bindings can display.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
namespace LanvaNo.Controls.Circulation
{
    public partial class CirculationMemberDragDropManager : GridDragDropManager
    {
        /// <summary>
        /// The default is a fixed message, and a binding or style can override it per instance.
        /// </summary>
        public static readonly DependencyProperty DropDisabledCirculationProperty = DependencyProperty.Register(nameof(DropDisabledCirculation), typeof(string), typeof(CirculationMemberDragDropManager), new PropertyMetadata("Alıcı listesine eklenecek alan bulunamadı"));
        public string DropDisabledCirculation
        {
            get => (string)GetValue(DropDisabledCirculationProperty);
            set => SetValue(DropDisabledCirculationProperty, value);
        }

        /// <summary>
        /// Empty until the first drag over its own grid fills it.
        /// </summary>
        public static readonly DependencyProperty DraggingInfoProperty = DependencyProperty.Register(nameof(DraggingInfo), typeof(string), typeof(CirculationMemberDragDropManager), new PropertyMetadata(""));
        public string DraggingInfo
        {
            get => (string)GetValue(DraggingInfoProperty);
            set => SetValue(DraggingInfoProperty, value);
        }

        public CirculationMemberDragDropManager()
        {
            InitializeComponent();
        }

        public override void OnDragOver(DragDropManagerBase sourceManager, UIElement source, System.Windows.Point pt)
        {
            // This is a reference check against the attached grid. Drags from any other element
            // skip the base call, so they get no drop feedback.
            if (this.GridControl == source)
            {
                base.OnDragOver(sourceManager, source, pt);

                // This runs after the base logic on every drag over the grid, whatever the drop
                // position, so the info always ends up as the disabled text.
                DraggingInfo = DropDisabledCirculation;
            }
        }

        protected override void OnDrop(DragDropManagerBase sourceManager, UIElement source, System.Windows.Point pt)
        {
            // Drops coming from other elements are ignored entirely.
            if (this.GridControl == source)
            {
                base.OnDrop(sourceManager, source, pt);
            }
        }
    }
}
