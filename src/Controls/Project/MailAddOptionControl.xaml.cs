/*
 * Declares two bool dependency properties on a user control, both defaulting to true, so XAML can
 * bind, style or animate them; the CLR properties only forward to GetValue and SetValue.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LanvaNo.Controls.Project
{
    public partial class ProjectMailAddOptionControl : UserControl
    {
        /// <summary>
        /// The registered name must match the wrapper property name, or XAML bindings will not find
        /// the property.
        /// </summary>
        public static readonly DependencyProperty WithThreadMailsProperty =
            DependencyProperty.Register("WithThreadMails", typeof(bool), typeof(ProjectMailAddOptionControl), new PropertyMetadata(true));

        public static readonly DependencyProperty AutoReceiveThreadMailsProperty =
            DependencyProperty.Register("AutoReceiveThreadMails", typeof(bool), typeof(ProjectMailAddOptionControl), new PropertyMetadata(true));

        public bool WithThreadMails
        {
            get { return (bool)GetValue(WithThreadMailsProperty); }
            // WPF bindings call SetValue directly and skip this setter, so logic added here would
            // not run for them.
            set { SetValue(WithThreadMailsProperty, value); }
        }

        public bool AutoReceiveThreadMails
        {
            get { return (bool)GetValue(AutoReceiveThreadMailsProperty); }
            set { SetValue(AutoReceiveThreadMailsProperty, value); }
        }
    }
}
