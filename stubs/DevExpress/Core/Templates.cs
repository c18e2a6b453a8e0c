// Stand-in for DevExpress WPF: builds the stand-in controls' templates from short XAML text.
using System.Windows.Markup;

namespace DevExpress.Xpf.Core
{
    internal static class Templates
    {
        private const string Namespaces =
            " xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'" +
            " xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'";

        /// <summary>Parses one template; the root element's name is followed by the WPF namespaces.</summary>
        public static T Parse<T>(string xaml)
        {
            int nameEnd = xaml.IndexOfAny(new[] { ' ', '>' });
            return (T)XamlReader.Parse(xaml.Insert(nameEnd, Namespaces));
        }
    }
}
