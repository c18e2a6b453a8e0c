/*
 * Shows one mail message in a WPF control, using the DataContext as the bound message. Show sets
 * the DataContext, toggles a loading overlay and hands the message to viewContentControl, which
 * renders it. If there is no message, the logo page is shown; if rendering throws, an error page
 * with a retry is shown. The remaining handlers pass starring, auto-receive, zoom, encoding, memo
 * and back-button actions to the view model, the content control or the host.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.EmlFile;
using LanvaNo.ViewModel.Project;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// MailItemViewControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailItemViewControl : UserControl
    {
        /// <summary>
        /// Property-change notifications whose name equals this constant trigger Reload; see
        /// MessageBaseVM_PropertyChanged.
        /// </summary>
        private const string ReloadPropertyName = "";
        /// <summary>
        /// Returns null when the DataContext is missing or is not a MessageBaseVM, so every caller
        /// checks for null before using it.
        /// </summary>
        private MessageBaseVM ViewModel
        {
            get
            {
                return this.DataContext as MessageBaseVM;
            }
        }
        /// <summary>
        /// Raised after the top bar has been rescaled, carrying the zoom factor that
        /// viewContentControl reported.
        /// </summary>
        public event EventHandler<double> ZoomChanged;
        /// <summary>
        /// Assigned in the static constructor, which sets the default to true.
        /// </summary>
        public static readonly DependencyProperty EnableThreadViewProperty;
        public bool EnableThreadView
        {
            get
            {
                return (bool)GetValue(MailItemViewControl.EnableThreadViewProperty);
            }
            set
            {
                base.SetValue(MailItemViewControl.EnableThreadViewProperty, value);
            }
        }
        public static readonly DependencyProperty VisibleBackwardButtonProperty;
        public bool VisibleBackwardButton
        {
            get
            {
                return (bool)GetValue(MailItemViewControl.VisibleBackwardButtonProperty);
            }
            set
            {
                base.SetValue(MailItemViewControl.VisibleBackwardButtonProperty, value);
            }
        }
        public static readonly DependencyProperty HideMessageContextMenuProperty;
        public bool HideMessageContextMenu
        {
            get
            {
                return (bool)GetValue(MailItemViewControl.HideMessageContextMenuProperty);
            }
            set
            {
                base.SetValue(MailItemViewControl.HideMessageContextMenuProperty, value);
            }
        }
        public event EventHandler BackwardButtonClick;
        public MailItemViewControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 컨트롤이 로드될 때 발생하는 이벤트입니다.
        /// 현재 이벤트 핸들러 본문은 비어 있습니다.
        /// </summary>
        private void UcControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// DataContext가 변경될 때 호출됩니다.
        /// 기존 DataContext가 MessageBaseVM 타입인 경우 PropertyChanged 이벤트 핸들러를 해제하고,
        /// 새로운 DataContext가 MessageBaseVM 타입인 경우 PropertyChanged 이벤트 핸들러를 등록합니다.
        /// </summary>
        private void UcControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is moved from the old view model to the new one only when
            // EnableThreadView is true at the moment the DataContext changes.
            if (this.EnableThreadView)
            {
                if ((e.OldValue as MessageBaseVM != null))
                {
                    (e.OldValue as MessageBaseVM).PropertyChanged -= this.MessageBaseVM_PropertyChanged;
                }
                if ((e.NewValue as MessageBaseVM != null))
                {
                    (e.NewValue as MessageBaseVM).PropertyChanged += this.MessageBaseVM_PropertyChanged;
                }
            }
        }
        private void MessageBaseVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // string.Equals also treats two null names as equal.
            if (string.Equals(e.PropertyName, ReloadPropertyName))
            {
                this.Reload();
            }
        }
        /// <summary>
        /// Binding the message first means ViewModel reads it back, and DataContextChanged handles
        /// the property-change subscription.
        /// </summary>
        public void Show(MessageBaseVM messageVM)
        {
            this.DataContext = messageVM;
            // A null message, or one that is not a MessageBaseVM, clears the loading state and
            // shows the logo instead of content.
            if ((ViewModel == null))
            {
                this.SetLoading(false);
                this.ShowLogo();
                return;
            }
            else
            {
                this.SetLoading(true);
            }
            this.bdTop.Visibility = Visibility.Visible;
            try
            {
                // Any exception from rendering is caught, so Show does not throw back to its
                // caller.
                this.viewContentControl.Refresh(this.ViewModel, this.EnableThreadView, this.RefreshDataMenuMode_Handler(messageVM));
            }
            catch (Exception e)
            {
                // The error page and the loading reset apply only while the DataContext still
                // refers to this message, so a later Show that replaced it is not overwritten.
                if ((this.ViewModel == messageVM))
                {
                    this.ShowError(e.Message);
                }
            }
            finally
            {
                if ((this.ViewModel == messageVM))
                {
                    this.SetLoading(false);
                }
            }
        }
        /// <summary>
        /// Picks the refresh menu mode. A non-EmlFileVM message gets None. An EmlFileVM gets All
        /// when VisibleBackwardButton is true and RefreshCurrentData otherwise.
        /// </summary>
        private RefreshDataMenuMode RefreshDataMenuMode_Handler(MessageBaseVM messageVM)
        {
            EmlFileVM emlFileVM = (messageVM as EmlFileVM);
            if ((emlFileVM == null))
            {
                return RefreshDataMenuMode.None;
            }
            bool visibleBackwardButton = this.VisibleBackwardButton;
            if ((visibleBackwardButton == true))
            {
                return RefreshDataMenuMode.All;
            }
            return RefreshDataMenuMode.RefreshCurrentData;
        }
        /// <summary>
        /// Hides the top bar because there is no message header to display.
        /// </summary>
        private void ShowLogo()
        {
            this.bdTop.Visibility = Visibility.Collapsed;
            this.viewContentControl.ShowLogoPage();
        }
        private void ShowError(string errorMessage)
        {
            this.bdTop.Visibility = Visibility.Collapsed;
            // The retry callback re-runs Show with whatever message is bound when it is clicked,
            // and does nothing if none is bound.
            this.viewContentControl.ShowErrorPage(errorMessage, delegate
            {
                MessageBaseVM messageVM = this.ViewModel;
                if ((messageVM != null))
                {
                    this.Show(messageVM);
                }
            });
        }
        /// <summary>
        /// Uses the bound message, which may be null; this method does not check it.
        /// </summary>
        public async Task ChangeContentEncoding(EncodingInfo encodingInfo)
        {
            await this.viewContentControl.ChangeEncoding(this.ViewModel, encodingInfo);
        }
        private async void CeStarred_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the control from toggling itself, so the view
            // model's Flagged value alone drives its state.
            e.Handled = true;
            MessageBaseVM messageVM = this.ViewModel;
            if ((messageVM == null))
            {
                return;
            }
            // Inverts the current flag. For example, Flagged false becomes true.
            await messageVM.SetFlaggedAsync(messageVM.Flagged == false);
        }
        /// <summary>
        /// Applies only to ProjectMessageVM. It ignores new values that are not bool and values
        /// equal to the current AutoReceiveThreadMail, so no redundant save is made.
        /// </summary>
        private async void CeAutoReceiveThreadMail_EditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            ProjectMessageVM projectMessageVM = (this.ViewModel as ProjectMessageVM);
            if ((projectMessageVM == null))
            {
                return;
            }
            object viewInfoObj = e.NewValue;
            if ((viewInfoObj is bool) == false)
            {
                return;
            }
            bool viewInfo = (bool)viewInfoObj;
            if ((projectMessageVM.AutoReceiveThreadMail == viewInfo))
            {
                return;
            }
            await projectMessageVM.SetAutoReceiveThreadMailAsync(viewInfo);
        }
        /// <summary>
        /// While loading, ContentGrid is disabled so the user cannot interact with a message that
        /// is only partly rendered.
        /// </summary>
        private void SetLoading(bool loading)
        {
            if ((loading == true))
            {
                this.pbeLoading.Visibility = Visibility.Visible;
                this.ContentGrid.IsEnabled = false;
                return;
            }
            this.pbeLoading.Visibility = Visibility.Collapsed;
            this.ContentGrid.IsEnabled = true;
        }
        /// <summary>
        /// Forwards the mouse event arguments to the host; nothing happens when no handler is
        /// attached.
        /// </summary>
        private void Backward_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if ((this.BackwardButtonClick == null))
            {
                return;
            }
            this.BackwardButtonClick(this, e);
        }
        private void ViewContentControl_ZoomChanged(object sender, double zoom)
        {
            // Scales the top bar by the same factor as the content. For example, a zoom of 1.5
            // enlarges both axes by 150%.
            this.stTop.ScaleX = zoom;
            this.stTop.ScaleY = zoom;
            if ((this.ZoomChanged == null))
            {
                return;
            }
            // Re-raised with the content control as sender, not this control.
            this.ZoomChanged(sender, zoom);
        }
        /// <summary>
        /// Delegates entirely to viewContentControl and does not re-run Show or the loading
        /// overlay.
        /// </summary>
        public void Reload()
        {
            this.viewContentControl.Reload();
        }
        public async Task OpenMemoDialog()
        {
            await this.viewContentControl.OpenMemoDialog(this.ViewModel);
        }
        /// <summary>
        /// Registers the three dependency properties before any instance exists, with the defaults
        /// true, false and false.
        /// </summary>
        static MailItemViewControl()
        {
            MailItemViewControl.EnableThreadViewProperty = DependencyProperty.Register("EnableThreadView", typeof(bool), typeof(MailItemViewControl), new PropertyMetadata(true));
            MailItemViewControl.VisibleBackwardButtonProperty = DependencyProperty.Register("VisibleBackwardButton", typeof(bool), typeof(MailItemViewControl), new PropertyMetadata(false));
            MailItemViewControl.HideMessageContextMenuProperty = DependencyProperty.Register("HideMessageContextMenu", typeof(bool), typeof(MailItemViewControl), new PropertyMetadata(false));
        }
    }
}
