using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Jaldevo.App.Windows
{
    /// <summary>
    /// Reads and writes the value of an editor or a dependency property as a given type.
    /// </summary>
    public static class EditorValueExtensions
    {
        public static void SetValue(this BaseEdit edit, object value) => edit.EditValue = value;

        /// <summary>The editor's value, or the type's default when it holds none of that type.</summary>
        public static T GetValue<T>(this BaseEdit edit) => edit.EditValue is T value ? value : default;

        /// <summary>The check state of a check box or toggle button.</summary>
        public static T GetValue<T>(this ToggleButton button) => button.IsChecked is T value ? value : default;

        public static T GetValue<T>(this DependencyObject d, DependencyProperty property) => d.GetValue(property) is T value ? value : default;
    }
}
