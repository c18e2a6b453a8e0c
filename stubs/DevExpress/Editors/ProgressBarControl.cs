// Stand-in for DevExpress WPF: a progress editor on a WPF ProgressBar (EditValue is the value);
// with ProgressBarMarqueeStyleSettings it runs as an endless marquee. The style settings classes
// name the look an editor takes.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public class ProgressBarMarqueeStyleSettings : DependencyObject { }

    public class TagCloudStyleSettings : DependencyObject { }

    public class TokenComboBoxStyleSettings : DependencyObject { }

    public class ProgressBarControl : BaseEdit
    {
        private readonly ProgressBar bar = new ProgressBar { Minimum = 0, Maximum = 100 };

        public ProgressBarControl()
        {
            Content = bar;
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            bar.Value = newValue is IConvertible number ? Convert.ToDouble(number) : 0;
            base.OnEditValueChanged(oldValue, newValue);
        }

        private protected override void OnStyleSettingsChanged() => bar.IsIndeterminate = StyleSettings is ProgressBarMarqueeStyleSettings;
    }
}
