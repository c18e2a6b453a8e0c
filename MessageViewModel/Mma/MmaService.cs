using Jaldevo.App.Web;
using LanvaNo.Mma.Records.Cargo;
using LanvaNo.Mma.Records.Tc;
using LanvaNo.Mma.Records.Tonnage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mma
{
    /// <summary>
    /// A mail as the analysis reads it: the mail layer hands over its text and where it came from.
    /// </summary>
    public class MmaMail
    {
        public string MessageId { get; set; }
        public string AccountSid { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Sender { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>The licence server's free trial: its days and the address to contact.</summary>
    public class MmaFreeTrial
    {
        public int Days { get; set; }
        public string ContactEmailAddress { get; set; }
    }

    /// <summary>The cards that the analysis read out of one mail.</summary>
    public class MmaAnalysisResult
    {
        public List<MmaTonnageRecordWithMail> Tonnage { get; set; } = new List<MmaTonnageRecordWithMail>();
        public List<MmaCargoRecordWithMail> Cargo { get; set; } = new List<MmaCargoRecordWithMail>();
        public List<MmaTcRecordWithMail> Tc { get; set; } = new List<MmaTcRecordWithMail>();
    }

    /// <summary>
    /// The back-end server's mail analysis and card database (cards by type: "Tonnage", "Cargo",
    /// "Tc"), and the licence server's check of the analysis.
    /// </summary>
    public class MmaService
    {
        private static WebClient Client => WebClient.GetInstance();

        public Task<MmaAnalysisResult> AnalyzeAsync(MmaMail mail)
            => Client.PostAsync<MmaAnalysisResult>("api/mma/analyze", new { mail });

        public Task<List<T>> GetCardsAsync<T>(string type)
            => Client.PostAsync<List<T>>("api/mma/cards", new { type });

        public Task<T> GetCardAsync<T>(string type, int id)
            => Client.PostAsync<T>("api/mma/card", new { type, id });

        public Task<T> SaveCardAsync<T>(string type, T card)
            => Client.PostAsync<T>("api/mma/card/save", new { type, card });

        /// <summary>Cards of the target kind that fit the given card within the ranges (no DWT range: no limit).</summary>
        public Task<List<T>> MatchAsync<T>(string type, int id, string target, int? dwtRange, int? dateRange)
            => Client.PostAsync<List<T>>("api/mma/match", new { type, id, target, dwtRange, dateRange });

        /// <summary>The licence server's check of the user's analysis licence: fails when it refuses.</summary>
        public Task CheckLicenceAsync()
            => Client.PostAsync<object>("api/licence/check", new { product = "MMA", user = MessageCore.User.Current?.UserLoginID });

        /// <summary>Asks the licence server for the free trial: its days and whom to contact, or fails when refused.</summary>
        public Task<MmaFreeTrial> GetFreeTrialAsync()
            => Client.PostAsync<MmaFreeTrial>("api/licence/trial", new { product = "MMA", user = MessageCore.User.Current?.UserLoginID });
    }
}
