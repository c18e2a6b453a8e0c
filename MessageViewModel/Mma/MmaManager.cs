using Jaldevo.App.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mma
{
    /// <summary>
    /// Mail analysis: the mails of the analysis accounts are handed in as they arrive and, while
    /// the analysis runs, read by the server into cards. Starting the analysis asks the licence
    /// server first; without a licence it stays stopped and the mails wait.
    /// </summary>
    public partial class MmaManager
    {
        private readonly Queue<MmaMail> pending = new Queue<MmaMail>();

        public MmaManager(MmaService service)
        {
            Service = service;
        }

        public MmaService Service { get; }

        /// <summary>The accounts whose mails are analysed.</summary>
        public List<string> AccountSids { get; } = new List<string>();

        public bool IsAnalyzing { get; private set; }

        public bool IsLicensed { get; private set; }

        /// <summary>Why the analysis is stopped, when it is.</summary>
        public string StatusMessage { get; private set; }

        /// <summary>Mails analysed so far.</summary>
        public int MessageCount { get; private set; }

        /// <summary>Mails handed in and waiting for the analysis.</summary>
        public int IncomingMessageCount => pending.Count;

        /// <summary>The subjects of the mails analysed so far, by message id.</summary>
        public Dictionary<string, string> AnalyzedSubjects { get; } = new Dictionary<string, string>();

        /// <summary>Raised after a mail was read into cards.</summary>
        public event EventHandler<MmaAnalysisResult> CardsAnalyzed;

        public async Task<bool> StartAnalysisAsync()
        {
            try
            {
                await Service.CheckLicenceAsync();
            }
            catch (WebClientException ex)
            {
                IsLicensed = false;
                IsAnalyzing = false;
                StatusMessage = ex.Message;
                return false;
            }
            IsLicensed = true;
            IsAnalyzing = true;
            StatusMessage = null;
            await RunPendingAsync();
            return true;
        }

        public void PauseAnalysis() => IsAnalyzing = false;

        /// <summary>A mail of an analysis account arrived: it is read at once while the analysis runs, else kept.</summary>
        public Task AddMailAsync(MmaMail mail)
        {
            pending.Enqueue(mail);
            return IsAnalyzing ? RunPendingAsync() : Task.CompletedTask;
        }

        /// <summary>Reads one mail into cards.</summary>
        public async Task<MmaAnalysisResult> AnalyzeAsync(MmaMail mail)
        {
            var result = await Service.AnalyzeAsync(mail);
            MessageCount++;
            AnalyzedSubjects[mail.MessageId ?? string.Empty] = mail.Subject;
            CardsAnalyzed?.Invoke(this, result);
            return result;
        }

        private async Task RunPendingAsync()
        {
            while (IsAnalyzing && pending.Count > 0)
                await AnalyzeAsync(pending.Dequeue());
        }
    }
}
