using LanvaNo.Card.Records;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Mma.Records.Cargo;
using LanvaNo.Mma.Records.Tc;
using LanvaNo.Mma.Records.Tonnage;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Contacts;
using LanvaNo.Types.Contacts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mma
{
    /// <summary>What the MMA tab (MmaManagerControl) asks of the analysis.</summary>
    public partial class MmaManagerVM
    {
        /// <summary>The caption under which a card's extracted e-mail addresses are saved.</summary>
        public const string INFO_EMAIL_CAPTION = "E-mail";

        /// <summary>Refused start: no mail account is applied to the analysis.</summary>
        public class NoAnalyzableAccountsException : Exception
        {
            public NoAnalyzableAccountsException() : base("No mail account is applied to the mail analysis.") { }
        }

        /// <summary>One card of the analysis, by type and id, with its data as the server keeps it.</summary>
        public class MmaCardData
        {
            public string CardType { get; set; }
            public int CardId { get; set; }
            public JObject Card { get; set; }
        }

        /// <summary>The analysis' channel to the server: connected while the analysis runs.</summary>
        public MmaChannelInfo ChannelInfo => new MmaChannelInfo { IsConnected = Manager.IsAnalyzing };

        public class MmaChannelInfo
        {
            public bool IsConnected { get; set; }
        }

        /// <summary>Starts (true) or pauses (false) the analysis of the applied accounts' mails; a start without such an account is refused.</summary>
        public async Task<bool> MmaCardAnalyze(bool start)
        {
            if (!start)
            {
                PauseAnalysis();
                return false;
            }
            if (Manager.AccountSids.Count == 0)
                throw new NoAnalyzableAccountsException();
            return await StartAnalysisAsync();
        }

        /// <summary>Starts the analysis of the applied accounts.</summary>
        public Task StartAnalysisSelectedTrees() => StartAnalysisAsync();

        /// <summary>Pauses the analysis; for the given minutes when there are some, then it starts again.</summary>
        public async Task PauseAnalysisSelectedTrees(int? minutes)
        {
            PauseAnalysis();
            if (minutes is int span)
            {
                await Task.Delay(TimeSpan.FromMinutes(span));
                if (!Manager.IsAnalyzing)
                    await StartAnalysisAsync();
            }
        }

        /// <summary>Whether the analysis is at work on mails now.</summary>
        public bool IsProcessing() => Manager.IsAnalyzing && Manager.IncomingMessageCount > 0;

        public async Task<MmaCardData> LoadCard(string cardType, int cardId)
            => new MmaCardData { CardType = cardType, CardId = cardId, Card = await Manager.Service.GetCardAsync<JObject>(cardType, cardId) };

        public async Task<List<MmaCardData>> LoadCards(string cardType, List<int> cardIds)
        {
            var cards = new List<MmaCardData>();
            foreach (var cardId in cardIds ?? new List<int>())
                cards.Add(await LoadCard(cardType, cardId));
            return cards;
        }

        /// <summary>The analysis' card (Tonnage, Cargo or Tc) as a stored card, with the mail it was read from and its sender; null for another kind.</summary>
        public async Task<CardRecord> LoadCardRecord(string cardType, int cardId) => cardType switch
        {
            "Tonnage" => await Manager.Service.GetCardAsync<MmaTonnageRecordWithMail>(cardType, cardId),
            "Cargo" => await Manager.Service.GetCardAsync<MmaCargoRecordWithMail>(cardType, cardId),
            "Tc" => await Manager.Service.GetCardAsync<MmaTcRecordWithMail>(cardType, cardId),
            _ => null,
        };

        /// <summary>Saves the analysis' card as a new card of the card manager, linked to the mail it was read from.</summary>
        public async Task<ICardItem> SaveToCardManager(string cardType, int cardId, CardManager cardManager)
        {
            var record = await LoadCardRecord(cardType, cardId) ?? throw new InvalidOperationException("The card no longer exists.");
            var mailInfo = record.GetCardMailInfo();
            return record switch
            {
                TonnageRecord tonnage => await cardManager.SaveTonnage(tonnage.ToCardItem(), null, mailInfo),
                CargoRecord cargo => await cardManager.SaveCargo(cargo.ToCardItem(), null, mailInfo),
                _ => await cardManager.SaveTc(((TcRecord)record).ToCardItem(), null, mailInfo),
            };
        }

        /// <summary>An account applied twice to the analysis is kept once.</summary>
        public Task CheckDBDuplicate()
        {
            var accounts = Manager.AccountSids.Distinct().ToList();
            Manager.AccountSids.Clear();
            Manager.AccountSids.AddRange(accounts);
            return Task.CompletedTask;
        }

        /// <summary>On the tab's first opening without an applied account, asks the host to offer the import of the analysis' data.</summary>
        public Task CheckFirstOpen(IMmaPageHost host)
        {
            if (Manager.AccountSids.Count == 0)
                host.AskImportMma();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Imports the analysis' data from a backup (a JSON file: its accounts as AccountSids); the
        /// accounts join the analysis when chosen. Without a backup there is nothing to read.
        /// </summary>
        public Task ImportMmaData(string mmaDbBackupFile, bool mailAccount, bool cardFilter, bool aisFilter, bool userArea)
        {
            if (mmaDbBackupFile == null || !mailAccount)
                return Task.CompletedTask;
            var backup = JObject.Parse(File.ReadAllText(mmaDbBackupFile));
            foreach (var sid in backup["AccountSids"]?.ToObject<List<string>>() ?? new List<string>())
                if (!Manager.AccountSids.Contains(sid))
                    Manager.AccountSids.Add(sid);
            RaisePropertyChanged(DbRenewed);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves the card's extracted addresses as contacts under the name: new addresses are added,
        /// those the address book holds already get the name (and company) when overwriting.
        /// </summary>
        public async Task SaveExtractContactDataToAddressBook(string name, List<string> emails, string emailCaption, string company, bool overwrite,
            string phone, int? groupId, string remark, string department, AddressBookVM addressBook)
        {
            var contacts = await addressBook.GetContacts(null);
            foreach (var email in (emails ?? new List<string>()).Where(e => !string.IsNullOrWhiteSpace(e)))
            {
                var contact = contacts.FirstOrDefault(c => string.Equals(c.Pid, email.Trim(), StringComparison.OrdinalIgnoreCase));
                if (contact == null)
                    await addressBook.CreateContact(new Contact { Pid = email.Trim(), Name = name, Company = company, Phone = phone, Remark = remark }, groupId);
                else if (overwrite)
                {
                    contact.Name = name;
                    contact.Company = company;
                    await addressBook.UpdateContact(contact);
                }
            }
        }
    }

    /// <summary>The MMA tab, as the analysis asks it to offer the import on its page.</summary>
    public interface IMmaPageHost
    {
        void AskImportMma();
    }
}
