using LanvaNo.ViewModel.Circulation;
using System.IO;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    public partial class MailService
    {
        /// <summary>A circulation draft's message kept as a file, for the window to read it back.</summary>
        public static Task<string> GetBodyFilePath(CirculationDraftMessageVM draft, Types.Mail.MailAccount account)
        {
            var message = draft.CirculationMessage;
            message.MessageFilePath = Path.Combine(Path.GetTempPath(), "lanvano-circulation", "draft-" + draft.Draft.Id + ".json");
            message.Save();
            return Task.FromResult(message.MessageFilePath);
        }
    }
}
