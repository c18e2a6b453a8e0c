using System.Windows.Controls;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// The choices of the new project window for the mails it takes along: move them (else they
    /// are copied) and include their attachments. Its XAML (thread options) stays out of the build,
    /// so the control lays out these two check boxes itself.
    /// </summary>
    public partial class ProjectMailAddOptionControl
    {
        private readonly CheckBox cbMove = new CheckBox { Content = "Move", Margin = new System.Windows.Thickness(0, 0, 0, 4) };

        private readonly CheckBox cbIncludeAttachments = new CheckBox { Content = "Include attachments" };

        public ProjectMailAddOptionControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(cbMove);
            panel.Children.Add(cbIncludeAttachments);
            Content = panel;
            cbMove.IsChecked = savedMove;
            cbIncludeAttachments.IsChecked = savedIncludeAttachments;
        }

        private static bool savedMove;

        private static bool savedIncludeAttachments;

        /// <summary>Keeps the two choices: the next option control opens with them.</summary>
        public void SaveSettings()
        {
            savedMove = IsMoveChecked;
            savedIncludeAttachments = IsIncludeAttachmentsChecked;
        }

        public bool IsMoveChecked => cbMove.IsChecked == true;

        public bool IsIncludeAttachmentsChecked => cbIncludeAttachments.IsChecked == true;

        /// <summary>Clears both choices once the mails are handed on.</summary>
        public void ResetCheck()
        {
            cbMove.IsChecked = false;
            cbIncludeAttachments.IsChecked = false;
        }
    }
}
