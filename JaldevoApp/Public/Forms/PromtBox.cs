using System.Threading.Tasks;
using System.Windows;

namespace Jaldevo.Public.Forms
{
    public enum PromptBoxButtons { OK, YesNo, YesNoCancel }

    public enum PromptBoxIcon { None, Information, Question, Warning, Error }

    public enum PromptBoxResult { None, OK, Yes, No, Cancel }

    /// <summary>How a form was left: confirmed or cancelled.</summary>
    public enum NavigateResult { Success, Cancel }

    /// <summary>A question to the user over an owner window, answered with one of its buttons.</summary>
    public class PromtBox
    {
        private readonly string title;
        private readonly string text;
        private readonly Window owner;
        private readonly PromptBoxButtons buttons;
        private readonly PromptBoxIcon icon;

        public PromtBox(string title, string text, Window owner, PromptBoxButtons buttons, PromptBoxIcon icon)
        {
            this.title = title;
            this.text = text;
            this.owner = owner;
            this.buttons = buttons;
            this.icon = icon;
        }

        public Task<PromptBoxResult> ShowInformationDialog()
        {
            var button = buttons == PromptBoxButtons.OK ? MessageBoxButton.OK : buttons == PromptBoxButtons.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.YesNoCancel;
            var image = icon switch
            {
                PromptBoxIcon.Information => MessageBoxImage.Information,
                PromptBoxIcon.Question => MessageBoxImage.Question,
                PromptBoxIcon.Warning => MessageBoxImage.Warning,
                PromptBoxIcon.Error => MessageBoxImage.Error,
                _ => MessageBoxImage.None,
            };
            var result = owner == null ? MessageBox.Show(text, title, button, image) : MessageBox.Show(owner, text, title, button, image);
            return Task.FromResult(result switch
            {
                MessageBoxResult.OK => PromptBoxResult.OK,
                MessageBoxResult.Yes => PromptBoxResult.Yes,
                MessageBoxResult.No => PromptBoxResult.No,
                MessageBoxResult.Cancel => PromptBoxResult.Cancel,
                _ => PromptBoxResult.None,
            });
        }
    }
}
