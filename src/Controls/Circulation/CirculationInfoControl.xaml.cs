using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Types.Circulation;
using LanvaNo.Controls.Mail;
using LanvaNo.ViewModel.Circulation;

namespace LanvaNo.Controls.Circulation
{
    /// <summary>
    /// CirculationInfoControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CirculationInfoControl : UserControl
    {
        public static readonly DependencyProperty CirculationVMProperty = DependencyProperty.Register("CirculationVM", typeof(CirculationItemVM), typeof(CirculationInfoControl), new PropertyMetadata(null, null));

        public CirculationItemVM CirculationVM
        {
            get { return (CirculationItemVM)this.GetValue(CirculationVMProperty); }
            set { this.SetValue(CirculationVMProperty, value); }
        }

        public CirculationInfoControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 메일 자동 수신 CheckEdit Changing 이벤트
        /// </summary>
        private async void CeAutoReceiveThreadMail_EditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            var circulationVM = this.CirculationVM;

            if (circulationVM != null && e.NewValue is bool newValue)
            {
                // The event fires before the binding writes the new value, so the view model still
                // holds the old state; the call runs only on a real change, not when the value is
                // set back to the same state.
                if (circulationVM.IsAutoReceiveMail != newValue)
                {
                    await this.CirculationVM.ModifyCirculationNoticeCHAsync();
                }
            }
        }

        /// <summary>
        /// 회람 발송 버튼 클릭
        /// </summary>
        private async void ResendingButton_Click(object sender, RoutedEventArgs e)
        {
            // With no circulation shown (another folder was picked) the buttons do nothing.
            if (this.CirculationVM == null)
                return;
            var lastWindow = Window.GetWindow(this);
            // Without a mail account to send from, the user is told so and no window opens.
            if (!await MailUtil.CanSendMailwithSyncDelete(lastWindow))
                return;

            // 메일 쓰기 Window 띄움.
            var circulationMessage = await this.CirculationVM.GetCirculationMessageAsync();
            List<MailAccountVM> accountVMs = MailAccountHelper.GetAccounts(lastWindow);
            // The compose window opens on the account whose address matches the circulation
            // sender.
            MailAccountVM accountVM = MailAccountHelper.GetDefaultAccount(lastWindow, circulationMessage.From);
            var sendMailWindow = await LanvaNo.Windows.Mail.MailSendWindow.LoadAsCirculation(accountVMs, accountVM, lastWindow, circulationMessage, this.CirculationVM.CurrentFolder?.Id, false);
            sendMailWindow.Show();
        }

        /// <summary>
        /// 회람 이력 보기 버튼 클릭
        /// </summary>
        private void SendHistory_Click(object sender, RoutedEventArgs e)
        {
            if (this.CirculationVM == null)
                return;
            LanvaNo.Windows.CirculationSendHistoryWindow circulationHistoryWindow = new LanvaNo.Windows.CirculationSendHistoryWindow(this.CirculationVM, Jaldevo.App.Windows.WindowPosition.CenterParent) { Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner };
            circulationHistoryWindow.Show();
        }

        /// <summary>
        /// 회람 프로젝트 연결 Button 클릭
        /// </summary>
        private async void SbConnectProject_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditionals make a missing circulation compare as null, which is not
            // greater than zero, so the button does nothing.
            if (this.CirculationVM?.CurrentItem?.Messages.Count > 0)
            {
                List<MessageBaseVM> messageVMs = this.CirculationVM.CurrentItem.Messages.ToList<MessageBaseVM>();

                // Replies are appended after the circulation's own messages, so the copy window
                // receives originals first.
                var replyMessageVMs = await this.CirculationVM.CurrentItem.GetReplyMessagesAsync();
                if (replyMessageVMs.Any())
                {
                    messageVMs.AddRange(replyMessageVMs);
                }

                var projectCopyWindow = new LanvaNo.Windows.Project.CopyToProjectWindow(ViewModelLocator.Instance.PortalProject, messageVMs, Jaldevo.App.Windows.WindowPosition.CenterParent) { Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner };
                // Shown modally, unlike the history and compose windows, which are modeless.
                // The project that the mails went into is the one the circulation is linked to.
                if (projectCopyWindow.ShowDialog() == true && projectCopyWindow.ptcFolders.SelectedItem is LanvaNo.ViewModel.Project.ProjectItemVM project)
                    await this.CirculationVM.CurrentItem.LinkProjectAsync(project.Item.ProjectItemId, project.Item.Name);
            }
        }

        private async void GcProjectData_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                // 셀 데이터 클릭이냐?
                var cardViewHitInfo = this.cvView.CalcHitInfo((DependencyObject)e.OriginalSource);
                // Double-clicks on card headers or empty space are ignored, because only a row
                // cell maps to a row handle.
                if (cardViewHitInfo.InRowCell == false)
                {
                    return;
                }

                // 셀 + 회람 프로젝트냐?
                var clickedRow = this.gcProjectData.GetRow(cardViewHitInfo.RowHandle);
                // Double-clicks on cards that are not circulation projects fall through silently;
                // only CirculationProjectData rows can be opened.
                if (!(clickedRow is CirculationProjectData circulationProjectData))
                {
                    return;
                }

                // When the project opens, nothing else happens; the cleanup below runs only when
                // opening fails.
                if (await App.MainWindowInstance.OpenProjectAsync(circulationProjectData.ProjectId.ToString()))
                {
                    return;
                }

                MessageViewer.Show(this, "프로젝트를 열 수 없습니다.");
                // A project that cannot be opened is disconnected and the project list reloaded,
                // so the dead card disappears after the message is dismissed.
                await PortalProjectManager.Instance.RemoveConnectedProjectAsync(circulationProjectData.ProjectId);
                await this.CirculationVM.LoadProjectDatasAsync();
            }
        }
    }
}
