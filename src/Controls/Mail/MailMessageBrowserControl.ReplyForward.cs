/*
 * Opens the forward and reply windows for a message, owned by the window that holds this browser.
 * A reply goes through RunUserAction with false passed to OpenReplyAsync, while a forward is
 * awaited directly.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Web;
using System.Net.Mail;
using System.IO;
using System.Windows.Controls;
using Jaldevo.Core;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Schedule;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;

namespace LanvaNo.Controls.Mail;
public partial class MailMessageBrowserControl
{
    private async Task ForwardMessage(MessageBaseVM messageVM)
    {
        await Window.GetWindow(this).ForwardAsync(messageVM);
    }

    private void ReplyMessage(MessageBaseVM messageVM)
    {
        RunUserAction(() => MailMessageWindowJobs.OpenReplyAsync(Window.GetWindow(this), messageVM, false));
    }
}
