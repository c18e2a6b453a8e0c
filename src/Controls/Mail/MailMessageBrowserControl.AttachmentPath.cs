/*
 * Builds the local path for the current attachment in a folder under the user's roaming
 * application data folder, logs any error, and returns the path.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// MailMessageBrowserControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailMessageBrowserControl : BrowserControlBase
    {
        public async Task<string> Test()
        {
            string filePath = "";

            try
            {
                // The file is named by its id plus the original name's extension, e.g. id 42 and
                // "a.pdf" give "42.pdf"; with no attachment the path ends in a backslash.
                filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), JaldevoCoreEnum.MailAttachmentFolderName) + @"\" + (attachment != null ? attachment.AttachmentFileId + Path.GetExtension(attachment.AttachmentFileNm) : "");
                await Task.Run(() =>
                {
                });
            }
            catch (Exception e)
            {
                Logger.WriteMessageLog(JaldevoCore.EnumCode.CodeEnum.CodeLogLevel.Error, "[MailMessageBrowserControl.xaml.cs][Test] ERROR : " + Environment.NewLine + e);
            }

            // Still empty if building the path threw.
            return filePath;
        }
    }
}
