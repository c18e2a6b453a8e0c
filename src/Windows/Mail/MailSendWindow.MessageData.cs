#pragma warning disable IDE1006 // 표준 명명 규칙의 스타일 보기
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Helper;
using Jaldevo.App.Windows;
using LanvaNo.Dialogs;
using LanvaNo.ViewModel;
using LanvaNo.Windows.Project;
using LanvaNo.Windows.Vessel;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using LanvaNo;
#pragma warning restore IDE1006 // 표준 명명 규칙의 스타일 보기

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// MailSendWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailSendWindow : BaseWindow
    {
        #region Csharp Async Method

        /// <summary>
        /// 메시지 데이터를 문자열 형태로 반환하는 메서드
        /// </summary>
        /// <returns>MailContent</returns>
        private async Task<string> GetMessageDataString()
        {
            // Awaited so the caller resumes only after the editor has produced its HTML; the text
            // is passed back unchanged, with no trimming or null check.
            var mailContent = await this.mecEditorControl.GetHtmlText();

            return mailContent;
        }

        #endregion

    }

}
