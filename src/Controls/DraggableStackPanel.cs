/*
 * Lets the user reorder this panel's direct children by dragging them with the left mouse button,
 * and draws a line above or below the child under the pointer to show where the dragged one would
 * land. A left press records the start point and the child under the pointer, and a move past the
 * system drag distance starts a Move drag whose data carries that child under a private format.
 * Drag-over checks that data and shows or hides the line, and drop rebuilds the children in the
 * new order, then raises ElementOrderChanged. All handlers hook preview events on the panel, so
 * they run before the children handle the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace LanvaNo.Controls
{
    public class DraggableStackPanel : StackPanel
    {
        /// <summary>
        /// GetDraggedElement also requires the carried element to be a child of this panel, so data
        /// in this format whose element is not a child here is refused.
        /// </summary>
        private const string DragDataFormat = "LanvaNo.DraggableStackPanel.Element";

        /// <summary>
        /// Taken with GetPosition(null) on both press and move, so the two points share one
        /// reference frame and their difference is a real pointer distance.
        /// </summary>
        private Point dragStartPosition;
        /// <summary>
        /// The child under the last left press, or null when no drag is armed; it is cleared on
        /// button up and after every drag.
        /// </summary>
        private FrameworkElement draggedElement;

        /// <summary>
        /// Set together with currentAdorner in ShowAdorner and cleared together with it in
        /// RemoveAdorner.
        /// </summary>
        private AdornerLayer adornerLayer;
        private DropLineAdorner currentAdorner;

        public event EventHandler ElementOrderChanged;

        public DraggableStackPanel()
        {
            // Without AllowDrop the panel would not receive the drag-over and drop events.
            AllowDrop = true;

            PreviewMouseLeftButtonDown += DraggableStackPanel_PreviewMouseLeftButtonDown;
            PreviewMouseMove += DraggableStackPanel_PreviewMouseMove;
            PreviewDragOver += DraggableStackPanel_PreviewDragOver;
            PreviewDrop += DraggableStackPanel_PreviewDrop;
            PreviewDragLeave += DraggableStackPanel_PreviewDragLeave;
            PreviewMouseLeftButtonUp += DraggableStackPanel_PreviewMouseLeftButtonUp;
        }

        private void DraggableStackPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPosition = e.GetPosition(null);
            draggedElement = FindElement(e.OriginalSource as DependencyObject);
        }

        private void DraggableStackPanel_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || draggedElement == null)
                return;

            Point mousePosition;
            Vector dragDistance;

            mousePosition = e.GetPosition(null);
            dragDistance = dragStartPosition - mousePosition;

            // The vertical minimum is compared with the distance in any direction: with a
            // threshold of 4, moving 3 right and 3 down gives about 4.24, which starts a drag.
            if (dragDistance.Length > SystemParameters.MinimumVerticalDragDistance)
            {
                try
                {
                    // DoDragDrop returns only after a drop or a cancel, so the finally block
                    // resets the armed element and line in both cases, even if a handler throws.
                    DragDrop.DoDragDrop(draggedElement, new DataObject(DragDataFormat, draggedElement), DragDropEffects.Move);
                }
                finally
                {
                    draggedElement = null;
                    RemoveAdorner();
                }
            }
        }

        private void DraggableStackPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            draggedElement = null;
        }

        private void DraggableStackPanel_PreviewDrop(object sender, DragEventArgs e)
        {
            FrameworkElement target;
            List<FrameworkElement> items;
            bool insertAfter;
            int insertIndex, position;

            RemoveAdorner();

            FrameworkElement draggedElement = GetDraggedElement(e.Data);

            // Data not from this panel, or a source that does not allow Move, is refused without
            // changing anything.
            if (draggedElement == null || (e.AllowedEffects & DragDropEffects.Move) == 0)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            e.Effects = DragDropEffects.Move;
            e.Handled = true;

            // Works on a list copy of the FrameworkElement children, so the new order can be built
            // before Children is touched.
            items = Children.OfType<FrameworkElement>().ToList();

            target = FindElement(e.OriginalSource as DependencyObject);
            // Dropping where no child is under the pointer, such as empty panel space, puts the
            // element after the last child.
            if (target == null)
            {
                target = items.Last();
                insertAfter = true;
            }
            else
            {
                Point mousePosition;

                mousePosition = e.GetPosition(target);
                // The lower half of the target means after it and the upper half means before it.
                insertAfter = mousePosition.Y > target.ActualHeight / 2;
            }

            if (draggedElement == target)
                return;

            // Example with A, B, C, D: dropping A on C's lower half leaves B, C, D, gives C the
            // index 1 and position 2, and ends as B, C, A, D.
            items.Remove(draggedElement);

            insertIndex = Math.Max(0, items.IndexOf(target));
            if (insertAfter)
            {
                position = insertIndex + 1;
            }
            else
            {
                position = insertIndex;
            }

            items.Insert(position, draggedElement);

            // Every child is detached and re-added in list order.
            Children.Clear();
            items.ForEach(c => Children.Add(c));

            // Raised after the children have been re-added, even when the resulting order equals
            // the old one, such as dropping A on the upper half of the next child B.
            ElementOrderChanged?.Invoke(e, new EventArgs());
        }

        private void DraggableStackPanel_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private void DraggableStackPanel_PreviewDragOver(object sender, DragEventArgs e)
        {
            FrameworkElement target;
            FrameworkElement elem;
            bool insertAfter;
            int targetIndex;

            // Runs the same data and effect checks as the drop handler, so the line appears only
            // where a drop would be accepted.
            elem = GetDraggedElement(e.Data);

            // Ignore invalid data or otherwise abort
            if (elem == null || (e.AllowedEffects & DragDropEffects.Move) == 0)
            {
                e.Effects = DragDropEffects.None;
                RemoveAdorner();
                return;
            }

            e.Effects = DragDropEffects.Move;
            e.Handled = true;

            // Find next target
            target = FindElement(e.OriginalSource as DependencyObject);

            // Abort if there is no target
            if (target == null)
                return;

            {
                Point mousePosition;

                mousePosition = e.GetPosition(target);
                insertAfter = mousePosition.Y > target.ActualHeight / 2;
            }

            // Hide adorner if dropping there would not change the order
            targetIndex = Children.IndexOf(target);
            // Example: with B at 1 and C at 2, pointing at C's upper half means B stays before C,
            // and pointing at A's lower half means B stays after A, so no line is drawn.
            int elemIndex = Children.IndexOf(elem);
            bool col1 = (elemIndex + 1 == targetIndex) && !insertAfter;
            bool col2 = ((elemIndex - 1) == targetIndex) && insertAfter;
            if (col1 || col2)
            {
                RemoveAdorner();
                return;
            }

            // Abort if target is currently dragged element
            if (target == elem)
                return;

            // Add adorner
            ShowAdorner(target, insertAfter);
        }

        /// <summary>
        /// Returns the carried element only if the data has it in the private format and it is
        /// still a direct child of this panel, otherwise null.
        /// </summary>
        private FrameworkElement GetDraggedElement(IDataObject data)
        {
            FrameworkElement elem;

            if (data.GetDataPresent(DragDataFormat))
            {
                elem = data.GetData(DragDataFormat) as FrameworkElement;
                if (elem != null && Children.Contains(elem))
                {
                    return elem;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up from the given object and returns the first one, itself included, that is a
        /// direct child of this panel. Returns null if none is a child.
        /// </summary>
        private FrameworkElement FindElement(DependencyObject dependencyObject)
        {
            while (dependencyObject != null)
            {
                DependencyObject parent;
                FrameworkElement elem;

                elem = dependencyObject as FrameworkElement;
                if (elem != null)
                {
                    if (Children.Contains(elem))
                    {
                        return elem;
                    }
                }
                // Moves one step up the visual tree, so a press or drop on any nested part of a
                // child resolves to that child.
                parent = VisualTreeHelper.GetParent(dependencyObject);
                dependencyObject = parent;
            }

            return null;
        }

        /// <summary>
        /// Removes any shown line and then adds a new one on the target's adorner layer.
        /// </summary>
        private void ShowAdorner(UIElement target, bool insertAfter)
        {
            RemoveAdorner();

            if (currentAdorner != null)
            {
                UIElement currentAdornerElement;

                currentAdornerElement = currentAdorner.Target;

                if (target == currentAdornerElement)
                {
                    if (currentAdorner.InsertAfter == insertAfter)
                        return;
                }
            }

            // Find adorner layer
            adornerLayer = AdornerLayer.GetAdornerLayer(target);
            // If no adorner layer is found above the target, no line is drawn and both fields stay
            // null.
            if (adornerLayer == null)
                return;

            // Add adorner
            currentAdorner = new DropLineAdorner(target, insertAfter);
            adornerLayer.Add(currentAdorner);
        }

        private void RemoveAdorner()
        {
            // Removal needs both the line and the layer it was added to.
            if (currentAdorner != null && adornerLayer != null)
            {
                adornerLayer.Remove(currentAdorner);
                currentAdorner = null;
                adornerLayer = null;
            }
        }

        /// <summary>
        /// Draws a thick rounded line along the top or bottom edge of the adorned child to mark the
        /// insert point.
        /// </summary>
        private class DropLineAdorner : Adorner
        {
            public bool InsertAfter { get; private set; }

            public UIElement Target { get; private set; }

            private readonly Pen pen;

            public DropLineAdorner(UIElement adornedElement, bool insertAfter)
                : base(adornedElement)
            {
                Pen pen;

                pen = new Pen(Brushes.DarkGray, 6);
                pen.StartLineCap = PenLineCap.Round;
                pen.EndLineCap = PenLineCap.Round;

                this.pen = pen;

                Target = adornedElement;
                InsertAfter = insertAfter;
                // Not hit-testable, so the pointer keeps resolving to the child beneath the line
                // during drag-over and drop.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                double y;
                Rect rect = new Rect(AdornedElement.RenderSize);

                y = InsertAfter ? rect.Bottom : rect.Top;

                // The line is inset 5 from each side, and with the 6-wide pen's round caps its
                // ends still stay inside the element's width.
                dc.DrawLine(pen, new Point(rect.Left + 5, y), new Point(rect.Right - 5, y));
            }
        }
    }
}
