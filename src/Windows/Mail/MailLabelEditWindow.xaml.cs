/*
 * Dialog for creating or editing a mail label's name and color. Without an argument the
 * constructor builds a new label with a Guid id and a random opaque color; otherwise it works on a
 * DeepClone of the given label. OK, Enter or Ctrl+S checks the name, writes both controls back
 * into Label and sets DialogResult to true.
 */
using Jaldevo.App.Classes;
using LanvaNo.Types.Mail;
using System;
using System.Windows;
using System.Windows.Input;

namespace LanvaNo.Windows.Mail
{
    public partial class MailLabelEditWindow : Jaldevo.App.Windows.BaseWindow
    {
        public MailLabel Label { get; private set; }

        public MailLabelEditWindow(MailLabel mailLabel = null)
        {
            InitializeComponent();

            if (mailLabel.IsNull() == true)
            {
                var random = new Random();
                // Next(1, 255) excludes 255, so each channel falls in 1..254, while alpha is fixed
                // at 255.
                int red = random.Next(1, 255);
                int green = random.Next(1, 255);
                int blue = random.Next(1, 255);

                Label = new MailLabel()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "",
                    Color = System.Drawing.Color.FromArgb(255, red, green, blue)
                };
            }
            else
            {
                Label = mailLabel.DeepClone();
            }

            teName.SetText(Label.Name);
            pceColor.SetSelectedColor(Label.Color.ToColor());
        }

        #region EVENTS

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty name only warns and returns, leaving Label untouched and the dialog open.
            if (teName.IsEmptyText() == true)
            {
                this.ShowWarningDialog(ST.Get(Message_Code.EditName_Empty));
                return;
            }

            // The picker's color arrives as one packed ARGB integer.
            Label.Color = System.Drawing.Color.FromArgb(pceColor.GetSelectedColorAsInt32());
            Label.Name = teName.GetText();

            DialogResult = true;
        }

        private void BaseWindow_ContentRendered(object sender, EventArgs e)
        {
            teName.Focus();
        }

        private void BaseWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.S:
                    // An exact comparison, so Ctrl+Shift+S does not trigger saving.
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        // Null arguments work because the handler never reads sender or e.
                        OkButton_Click(null, null);
                    }
                    break;

                case Key.Return:
                    OkButton_Click(null, null);
                    break;
            }
        }

        #endregion EVENTS
    }
}
