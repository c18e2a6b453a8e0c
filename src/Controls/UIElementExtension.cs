/*
 * Provides keyboard focus navigation helpers for WPF and DevExpress editors. HandleKeyEvent sends
 * combo boxes to their own handler and every other element to a general one. Both handlers end in
 * FocusToNext or FocusToPrevious. These focus an explicit target control and/or run a callback,
 * and they fall back to moving focus from the keyboard-focused element only when neither is given.
 * SearchParentCellEditor walks up the visual tree to find an enclosing grid cell editor.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using LanvaNo.Utils;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Keyboard = System.Windows.Input.Keyboard;

namespace LanvaNo.Controls
{
    public static class UIElementExtension
    {
        /// <summary>
        /// Created once and reused by every fallback MoveFocus call in this class.
        /// </summary>
        private static readonly TraversalRequest nextDirection = new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true };
        private static readonly TraversalRequest prevDirection = new TraversalRequest(FocusNavigationDirection.Previous) { Wrapped = true };

        public static void HandleKeyEvent(this UIElement element, KeyEventArgs e, UIElement prevControl, UIElement nextControl)
        {
            // The public entry passes null callbacks, so only the given controls or the fallback
            // traversal can move focus.
            element.HandleKeyEvent(e, prevControl, nextControl, null, null);
        }

        private static void HandleKeyEvent(this UIElement element, KeyEventArgs e, UIElement prevControl, UIElement nextControl, Action prevFocus, Action nextFocus)
        {
            // ComboBoxEdit is tested first because Enter must open its popup instead of moving on.
            if (element is ComboBoxEdit combobox) {
                combobox.HandleComboBoxKeyEvent(e, prevControl, nextControl, prevFocus, nextFocus);
                return;
            }

            element.HandleUIElementKeyEvent(e, prevControl, nextControl, prevFocus, nextFocus);
        }

        private static void HandleComboBoxKeyEvent(this ComboBoxEdit element, KeyEventArgs e, UIElement prevControl, UIElement nextControl, Action prevFocus, Action nextFocus)
        {
            Key key = e.Key;
            switch (key)
            {
                case Key.Return:
                    // Enter on a closed popup opens it and consumes the key; on an open popup the
                    // key is left unhandled for the editor.
                    if (!element.IsPopupOpen)
                    {
                        e.Handled = true;
                        element.IsPopupOpen = true;
                        return;
                    }
                    return;
                case Key.Tab:
                    e.Handled = true;
                    // Only an exact Shift modifier goes back; for example Ctrl+Shift+Tab breaks
                    // out and moves to the next control.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        element.FocusToPrevious(prevControl, prevFocus);
                        return;
                    }
                    break;
                default:
                    return;
            }

            // Reached only from the Tab case without exactly Shift.
            element.FocusToNext(nextControl, nextFocus);
        }

        public static void FocusToNext(this UIElement element, UIElement nextControl = null, Action nextFocus = null)
        {
            // When both a control and a callback are given, both run: the control gets focus
            // first, then the callback.
            if (nextControl != null) {
                _ = nextControl.Focus();
            }

            nextFocus?.Invoke();

            if (nextControl != null || (nextFocus != null))
            {
                return;
            }

            // Fallback traversal starts from the keyboard-focused element, not from the element
            // passed in; if that element is not a UIElement, focus stays put.
            if (Keyboard.FocusedElement is UIElement elem)
            {
                _ = elem.MoveFocus(nextDirection);
            }
        }

        public static void FocusToPrevious(this UIElement element, UIElement prevControl = null, Action prevFocus = null)
        {
            // Mirrors FocusToNext: an explicit control and/or callback suppress the fallback
            // traversal.
            if (prevControl != null)
            {
                _ = prevControl.Focus();
            }

            prevFocus?.Invoke();

            if (prevControl != null || (prevFocus != null))
            {
                return;
            }

            if (Keyboard.FocusedElement is UIElement elem)
            {
                _ = elem.MoveFocus(prevDirection);
            }
        }

        private static void HandleUIElementKeyEvent(this UIElement element, KeyEventArgs e, UIElement prevControl, UIElement nextControl, Action prevFocus, Action nextFocus)
        {
            Key key = e.Key;
            switch (key)
            {
                case Key.Return:
                    // Enter always advances and is consumed, unlike in combo boxes.
                    e.Handled = true;
                    element.FocusToNext(nextControl, nextFocus);
                    return;
                case Key.Tab:
                    if ((Keyboard.Modifiers != ModifierKeys.Shift))
                    {
                        e.Handled = true;
                        element.FocusToNext(nextControl, nextFocus);
                        return;
                    }
                    e.Handled = true;
                    element.FocusToPrevious(prevControl, prevFocus);
                    return;
                default:
                    {
                        Key key2 = key;
                        // Key.Prior is Page Up and breaks to the shared "previous" step below;
                        // Key.Next is Page Down and advances.
                        if (key2 == Key.Prior)
                        {
                            break;
                        }
                        if (key2 == Key.Next)
                        {
                            e.Handled = true;
                            element.FocusToNext(nextControl, nextFocus);
                            return;
                        }
                        return;
                    }
            }

            // Reached only from Page Up.
            e.Handled = true;
            element.FocusToPrevious(prevControl, prevFocus);
        }

        /// <summary>
        /// Checks the source itself first, so a source that is already a LightweightCellEditor is
        /// returned as is; null comes back when no ancestor matches or the source is null.
        /// </summary>
        public static LightweightCellEditor SearchParentCellEditor(this DependencyObject source)
        {
            var current = source;
            while (current != null)
            {
                if (current is LightweightCellEditor)
                {
                    break;
                }
                current = WindowServices.GetParentVisual(current);
            }

            return current as LightweightCellEditor;
        }
    }
}
