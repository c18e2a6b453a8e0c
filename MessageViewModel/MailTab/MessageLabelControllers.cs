using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Project;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>A label on a message that the program keeps (not a mail on a server): a project's mail keeps it in the project's store.</summary>
    public static class MessageLabels
    {
        public static void Set(MessageBaseVM message, MailLabel label, bool add)
        {
            var shown = message.Labels.FirstOrDefault(item => item.Id == label.Id);
            if (add && shown == null)
                message.Labels.Add(label);
            else if (!add && shown != null)
                message.Labels.Remove(shown);
            (message as ProjectMessageVM)?.KeepLabels();
        }
    }
}

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>The mail jobs over several messages: moves, and labels (IMAP keywords).</summary>
    public class MailController
    {
        public async Task MoveMailMessageAsync(List<MailMessageVM> messages, MailFolderVM folder)
        {
            foreach (var message in messages.Where(m => m.Folder != folder))
                await message.MoveToAsync(folder);
        }

        public async Task SetLabelAsync(List<MailMessageVM> messages, MailLabel label)
        {
            foreach (var message in messages)
                await message.SetLabelAsync(label, true);
        }
    }
}

namespace LanvaNo.ViewModel.Project
{
    /// <summary>Labels on the messages of projects.</summary>
    public class ProjectController
    {
        private static readonly ProjectController instance = new ProjectController();

        public static ProjectController GetInstance() => instance;

        public Task SetLabelAsync(List<ProjectMessageVM> messages, MailLabel label)
        {
            messages.ForEach(message => MessageLabels.Set(message, label, true));
            return Task.CompletedTask;
        }
    }
}

namespace LanvaNo.ViewModel.Circulation
{
    /// <summary>Labels on the messages of circulations.</summary>
    public class CirculationController
    {
        private static readonly CirculationController instance = new CirculationController();

        public static CirculationController GetInstance() => instance;

        public Task SetLabelAsync(List<CirculationMessageVM> messages, MailLabel label)
        {
            messages.ForEach(message => MessageLabels.Set(message, label, true));
            return Task.CompletedTask;
        }
    }
}
