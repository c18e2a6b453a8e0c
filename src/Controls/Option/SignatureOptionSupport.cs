/*
 * Holds the signature options page's texts and a message box that has an owner when one is given.
 */
using System.Windows;

namespace LanvaNo.Controls.Option
{
    /// <summary>The signature page's texts.</summary>
    internal static class MessageResource
    {
        public const string NEWSIGNATURE = "New signature";
        public const string SIGNATURENAME = "Signature name";
        public const string SIGNATURE = "Signature";
        /// <summary>
        /// {0} is the format placeholder for the signature's name.
        /// </summary>
        public const string DELETESIGNATURE = "Delete the signature \"{0}\"?";
    }

    /// <summary>The signature page's message box, owned by the options window.</summary>
    internal static class CustomMessageBox
    {
        /// <summary>
        /// A null owner selects the Show overload that takes no owner.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
            => owner == null ? MessageBox.Show(text, caption, button, image, defaultResult) : MessageBox.Show(owner, text, caption, button, image, defaultResult);
    }
}
