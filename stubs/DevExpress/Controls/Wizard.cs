// Stand-in for DevExpress WPF: a wizard on a tab control without tab headers. It shows one
// WizardPage at a time with Back and Next buttons; Next (cancellable) is raised before it moves
// on, also on the last page, where it finishes.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Controls
{
    public class WizardPage : TabItem { }

    public class Wizard : TabControl
    {
        private static readonly ControlTemplate WizardTemplate = Xpf.Core.Templates.Parse<ControlTemplate>(
            @"<ControlTemplate TargetType='TabControl'>
                <DockPanel>
                  <StackPanel DockPanel.Dock='Bottom' Orientation='Horizontal' HorizontalAlignment='Right' Margin='0,8,0,0'>
                    <Button x:Name='PART_Back' Content='&lt; Back' MinWidth='75' Margin='0,0,6,0'/>
                    <Button x:Name='PART_Next' Content='Next &gt;' MinWidth='75' IsDefault='True'/>
                  </StackPanel>
                  <ContentPresenter ContentSource='SelectedContent'/>
                </DockPanel>
              </ControlTemplate>");

        private ButtonBase back;
        private ButtonBase next;

        public Wizard()
        {
            Template = WizardTemplate;
        }

        /// <summary>Raised when Next is pressed; Cancel keeps the current page.</summary>
        public event CancelEventHandler Next;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (back != null)
                back.Click -= OnBack;
            if (next != null)
                next.Click -= OnNext;
            back = GetTemplateChild("PART_Back") as ButtonBase;
            next = GetTemplateChild("PART_Next") as ButtonBase;
            if (back != null)
                back.Click += OnBack;
            if (next != null)
                next.Click += OnNext;
            UpdateButtons();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateButtons();
        }

        private void OnBack(object sender, RoutedEventArgs e)
        {
            if (SelectedIndex > 0)
                SelectedIndex--;
        }

        private void OnNext(object sender, RoutedEventArgs e)
        {
            var args = new CancelEventArgs();
            Next?.Invoke(this, args);
            if (!args.Cancel && SelectedIndex < Items.Count - 1)
                SelectedIndex++;
        }

        private void UpdateButtons()
        {
            if (SelectedIndex < 0 && Items.Count > 0)
                SelectedIndex = 0;
            if (back != null)
                back.IsEnabled = SelectedIndex > 0;
            if (next != null)
                next.Content = SelectedIndex >= Items.Count - 1 ? "Finish" : "Next >";
        }
    }
}
