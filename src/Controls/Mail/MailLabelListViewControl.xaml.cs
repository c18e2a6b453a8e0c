/*
 * A WPF control that holds a bindable collection of mail labels in a dependency property, so
 * markup and outside bindings share one value.
 */
using Ical.Net;
using LanvaNo.Types.Mail;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// Interaction logic for MailLabelListViewControl.xaml
    /// </summary>
    public partial class MailLabelListViewControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty LabelListProperty = DependencyProperty.Register(
            nameof(LabelList),
            typeof(ObservableCollection<MailLabel>),
            typeof(MailLabelListViewControl));

        public ObservableCollection<MailLabel> LabelList
        {
            // Only GetValue and SetValue belong here, because WPF bindings skip this wrapper.
            get => (ObservableCollection<MailLabel>)GetValue(LabelListProperty);
            set => SetValue(LabelListProperty, value);
        }

        public MailLabelListViewControl()
        {
            // Loads the control's XAML markup.
            InitializeComponent();
        }
    }
}
