using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mail.Commands
{
    /// <summary>
    /// Labels set on and taken off messages: a mail's on its server (an IMAP keyword), another
    /// message's in its list.
    /// </summary>
    public static class MessageDataViewerService
    {
        public static async Task ApplyLabelAsync<T>(Window window, List<T> messages, MailLabel label) where T : MessageBaseVM
        {
            foreach (var message in messages)
                await SetLabelAsync(message, label, true);
        }

        public static async Task RemoveFromLabelAsync<T>(Window window, List<T> messages, MailLabel label) where T : MessageBaseVM
        {
            foreach (var message in messages)
                await SetLabelAsync(message, label, false);
        }

        public static async Task RemoveFromAllLabelsAsync<T>(Window window, List<T> messages) where T : MessageBaseVM
        {
            foreach (var message in messages)
                foreach (var label in message.Labels.ToList())
                    await SetLabelAsync(message, label, false);
        }

        private static Task SetLabelAsync(MessageBaseVM message, MailLabel label, bool add)
        {
            if (message is MailMessageVM mail)
                return mail.SetLabelAsync(label, add);
            MessageLabels.Set(message, label, add);
            return Task.CompletedTask;
        }
    }
}
