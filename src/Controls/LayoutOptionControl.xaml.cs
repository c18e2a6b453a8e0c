/*
 * Shows a button whose content is an image for the current layout option, plus a popup of layout
 * choices that the button opens. Picking a choice raises LayoutOptionClick with the matching
 * option. The control never sets LayoutOption itself, so the button image changes only when the
 * owner assigns LayoutOption, which runs LayoutOptionChanged. The three text properties hold the
 * captions for the choices and have English defaults.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using LanvaNo.Types.Option;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanvaNo.Controls
{
    /// <summary>
    /// LayoutOptionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LayoutOptionControl : UserControl
    {
        public LayoutOptionControl()
        {
            InitializeComponent();

            // Change callbacks do not run for a property's default value, so the fit-in image is
            // set here rather than waiting for LayoutOption to be assigned.
            button.Content = Constants.LayoutOptionImageSource_FitIn;
        }

        #region Properties

        public LayoutOption LayoutOption
        {
            get { return (LayoutOption)GetValue(LayoutOptionProperty); }
            set { SetValue(LayoutOptionProperty, value); }
        }

        public string SinglePageOptionText
        {
            get { return (string)GetValue(SinglePageOptionTextProperty); }
            set { SetValue(SinglePageOptionTextProperty, value); }
        }

        public string HorizontalSplitOptionText
        {
            get { return (string)GetValue(HorizontalSplitOptionTextProperty); }
            set { SetValue(HorizontalSplitOptionTextProperty, value); }
        }

        public string VerticalSplitOptionText
        {
            get { return (string)GetValue(VerticalSplitOptionTextProperty); }
            set { SetValue(VerticalSplitOptionTextProperty, value); }
        }
        #endregion Properties

        #region DependencyProperties

        /// <summary>
        /// No default value is given, so the property starts at the enum's default, and the
        /// callback runs only when a different value is set.
        /// </summary>
        public static readonly DependencyProperty LayoutOptionProperty =
            DependencyProperty.Register("LayoutOption", typeof(LayoutOption), typeof(LayoutOptionControl), new PropertyMetadata(new PropertyChangedCallback(LayoutOptionChanged)));

        public static readonly DependencyProperty SinglePageOptionTextProperty =
            DependencyProperty.Register("SinglePageOptionText", typeof(string), typeof(LayoutOptionControl), new PropertyMetadata("One-Column"));

        public static readonly DependencyProperty HorizontalSplitOptionTextProperty =
            DependencyProperty.Register("HorizontalSplitOptionText", typeof(string), typeof(LayoutOptionControl), new PropertyMetadata("Paired Horizontal Layout"));

        public static readonly DependencyProperty VerticalSplitOptionTextProperty =
            DependencyProperty.Register("VerticalSplitOptionText", typeof(string), typeof(LayoutOptionControl), new PropertyMetadata("Paired Vertical Layout"));

        /// <summary>
        /// OFF maps to the fit-in image, and Split_Horizontal and Split_Vertical map to their own
        /// images. Any other value leaves the current image in place.
        /// </summary>
        private static void LayoutOptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LayoutOptionControl control = d as LayoutOptionControl;
            // Returns early when the object is not this control or the value is not a
            // LayoutOption, which would otherwise break the cast or the member access.
            if (control == null || !(e.NewValue is LayoutOption newValue))
                return;

            if (newValue == LayoutOption.OFF)
                control.button.Content = Constants.LayoutOptionImageSource_FitIn;
            else if (newValue == LayoutOption.Split_Horizontal)
                control.button.Content = Constants.LayoutOptionImageSource_Horizontal;
            else if (newValue == LayoutOption.Split_Vertical)
                control.button.Content = Constants.LayoutOptionImageSource_Vertical;
        }
        #endregion DependencyProperties
        #region Events
        /// <summary>
        /// Raised with the option the user picked; listeners decide whether to apply it by setting
        /// LayoutOption.
        /// </summary>
        public event EventHandler<LayoutOption> LayoutOptionClick;

        #endregion Events

        /// <summary>
        /// Each item handler does nothing when no listener is attached. Otherwise it passes this
        /// control as sender, together with that item's fixed option.
        /// </summary>
        private void Single_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (LayoutOptionClick == null)
                return;

            LayoutOptionClick(this, LayoutOption.Single);
        }

        private void Horizontal_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (LayoutOptionClick == null)
                return;

            LayoutOptionClick(this, LayoutOption.Split_Horizontal);
        }

        private void Vertical_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (LayoutOptionClick == null)
                return;

            LayoutOptionClick(this, LayoutOption.Split_Vertical);
        }

        /// <summary>
        /// The main button's only effect is to open the popup; the ItemClick handlers deal with the
        /// choice.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            buttonPopup.IsOpen = true;
        }
    }
}
