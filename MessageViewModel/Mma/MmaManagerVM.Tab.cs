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
using LanvaNo.Types;
using LanvaNo.Types.Area;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Mma;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Area;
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
        /// Imports the analysis' data from a backup, a JSON file, taking the parts chosen:
        /// AccountSids (the accounts join the analysis and the options' account page, so that they
        /// last), CardFilters (by kind, Tc, Tonnage, Cargo or TonnageRanking, each filter with
        /// its Id and its parent's, ParentId) and UserAreas (the regions that the user drew, added
        /// to the areas). The program keeps no AIS filter, so that part has nothing to go to. A
        /// file that can't be read throws with why.
        /// </summary>
        public async Task ImportMmaData(string mmaDbBackupFile, bool mailAccount, bool cardFilter, bool aisFilter, bool userArea, AreaManagerVM areas)
        {
            var backup = JObject.Parse(File.ReadAllText(mmaDbBackupFile ?? throw new FileNotFoundException("No backup file was named.")));
            if (mailAccount)
            {
                var option = OptionStore.Load<MmaAccountOption>(AccountOptionName);
                foreach (var sid in backup["AccountSids"]?.ToObject<List<string>>() ?? new List<string>())
                {
                    if (!option.AnalyzedAccounts.Contains(sid))
                        option.AnalyzedAccounts.Add(sid);
                    if (!Manager.AccountSids.Contains(sid))
                        Manager.AccountSids.Add(sid);
                }
                OptionStore.Save(AccountOptionName, option);
            }
            if (cardFilter)
                await ImportCardFilters(backup["CardFilters"] as JObject ?? new JObject());
            if (userArea)
                foreach (var region in backup["UserAreas"]?.ToObject<List<AreaRegion>>() ?? new List<AreaRegion>())
                    areas.SaveUserRegion(null, region.Name, region.Polygon);
            RaisePropertyChanged(DbRenewed);
        }

        /// <summary>Each kind's filters as new filters of the card database, under the parents that the backup names.</summary>
        private static async Task ImportCardFilters(JObject filters)
        {
            var user = MessageCore.User.Current?.UserLoginID;
            var kinds = new (string Kind, Func<string, object> Insert, Func<int, int, object> Move)[]
            {
                ("Tc", json => new CallTcInsertFilterProcObj { UID_PERSON = user, FILTER = json }, (id, parent) => new CallTcMoveFilterProcObj { UID_FLT = id, UID_FLT_PRT = parent }),
                ("Tonnage", json => new CallTonnageInsertFilterProcObj { UID_PERSON = user, FILTER = json }, (id, parent) => new CallTonnageMoveFilterProcObj { UID_FLT = id, UID_FLT_PRT = parent }),
                ("Cargo", json => new CallCargoInsertFilterProcObj { UID_PERSON = user, FILTER = json }, (id, parent) => new CallCargoMoveFilterProcObj { UID_FLT = id, UID_FLT_PRT = parent }),
                ("TonnageRanking", json => new CallTonnageRankingInsertFilterProcObj { UID_PERSON = user, FILTER = json }, null),
            };
            foreach (var (kind, insert, move) in kinds)
            {
                var imported = (filters[kind] as JArray ?? new JArray()).OfType<JObject>().ToList();
                var newIds = new Dictionary<int, int>();
                foreach (var filter in imported)
                    newIds[(int?)filter["Id"] ?? 0] = (int)(await JaldevoDb.ExecProcsync<JObject>(insert(filter.ToString(Formatting.None))))["Res"]["Id"];
                foreach (var filter in imported.Where(f => move != null && (int?)f["ParentId"] is int parent && newIds.ContainsKey(parent)))
                    await JaldevoDb.ExecProcAsync(move(newIds[(int?)filter["Id"] ?? 0], newIds[(int)filter["ParentId"]]));
            }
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
