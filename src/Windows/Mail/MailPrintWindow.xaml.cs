using System;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel;
using System.Windows;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// 메일 인쇄 윈도우
    /// </summary>
    public partial class MailPrintWindow : BaseWindow
    {
        private readonly MessageBaseVM message;

        /// <summary>
        /// 윈도우를 보여줌
        /// </summary>
        /// <param name="message"></param>
        public static void Show(MessageBaseVM message)
        {
            new MailPrintWindow(message).ShowDialog();
        }

        /// <summary>
        /// 메일 인쇄 윈도우
        /// </summary>
        /// <param name="message"></param>
        public MailPrintWindow(MessageBaseVM message)
        {
            this.InitializeComponent();

            // Subscribed before the message is stored.
            this.mivcView.ClosedPrintDialog += this.MivcView_ClosedPrintDialog;
            
            this.message = message;
        }

        /// <summary>
        /// 인쇄창이 닫힘 이벤트 처리
        /// </summary>
        private void MivcView_ClosedPrintDialog()
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true, so the print window closes as soon as the print dialog does.
            this.DialogResult = true;
        }

        /// <summary>
        /// 윈도우의 콘텐츠 랜더링 시작 이벤트 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Printing starts only after the window has drawn its content, so the message view is
            // rendered before printing.
            mivcView.Print(message);
        }
    }
}
