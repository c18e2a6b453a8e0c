using LanvaNo.Card.Records;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using Newtonsoft.Json;
using LanvaNo.ViewModel.Vessel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Card
{
    public class CardCreatedEventArgs : EventArgs
    {
        public CardCreatedEventArgs(CardType cardType, int cardId)
        {
            CardType = cardType;
            CardId = cardId;
        }

        public CardType CardType { get; }

        public int CardId { get; }
    }

    /// <summary>
    /// The user's tonnage, cargo and TC cards and their labels: loads them from the card store, creates, saves,
    /// copies, deletes and searches them, and tells its listeners when cards were created, sent
    /// or (re)loaded. Every change is written to the store at once.
    /// </summary>
    public class CardManager
    {
        private readonly CardStore store;
        private readonly object sync = new object();
        private Dictionary<CardType, List<CardRecord>> cards;
        private Dictionary<CardType, List<CardLabelNode>> labels;
        private LoadingStatus loadingStatus;

        public CardManager(CardStore store)
        {
            this.store = store;
        }

        public event EventHandler<CardCreatedEventArgs> CardCreated;

        public event EventHandler CardSended;

        public event EventHandler<LoadingStatus> CardLoadingStatusChanged;

        /// <summary>Cards that the user chose to send; the mail compose takes them up.</summary>
        public event EventHandler<List<ICardItem>> SendRequested;

        public LoadingStatus LoadingStatus => loadingStatus;

        /// <summary>The stored cards of the type, read from the store when first asked for.</summary>
        public List<CardRecord> GetRecords(CardType cardType)
        {
            lock (sync)
            {
                EnsureLoaded();
                return cards[cardType].ToList();
            }
        }

        /// <summary>Finds the program's card manager (the card tab's), where the mail list and view read the cards made from mails; null before the program names it.</summary>
        public static Func<CardManager> Current { get; set; }

        /// <summary>The tonnage, cargo and TC cards made from the mail; with no message id, from any mail of its account.</summary>
        public List<CardRecord> GetMailRecords(CardMailInfo mailInfo)
            => new[] { CardType.Tonnage, CardType.Cargo, CardType.Tc }.SelectMany(GetRecords)
                .Where(x => x.MailAccountSid == mailInfo.AccountSid && (mailInfo.MessageId == null || x.MailMessageId == mailInfo.MessageId) && x.ProjectMailId == mailInfo.ProjectMailId).ToList();

        /// <summary>Reads all cards from the store again.</summary>
        public void Refresh()
        {
            lock (sync)
            {
                cards = null;
                EnsureLoaded();
            }
        }

        public CardRecord GetRecord(CardType cardType, int cardId)
        {
            return GetRecords(cardType).FirstOrDefault(x => x.Id == cardId);
        }

        /// <summary>The card as an item of its type, or null when there is no such card.</summary>
        public Task<ICardItem> GetItem(CardType cardType, int cardId)
        {
            return Task.FromResult(ToCardItem(GetRecord(cardType, cardId)));
        }

        /// <summary>The cards of the ids that exist, in the order of the ids.</summary>
        public Task<List<ICardItem>> GetItemListByIds(CardType cardType, List<int> cardIds)
        {
            var records = GetRecords(cardType);
            return Task.FromResult(cardIds
                .Select(id => records.FirstOrDefault(x => x.Id == id))
                .Where(x => x != null)
                .Select(ToCardItem)
                .ToList());
        }

        /// <summary>The user's vessel list, which tonnage cards link to (handed in by the composition root).</summary>
        public VesselManagerVM Vessels { get; set; }

        /// <summary>The vessel of the user's vessel list with the id; null when there is none.</summary>
        public async Task<Jaldevo.Types.Vessel> GetVesselInfo(int vesselId)
        {
            try
            {
                return await Jaldevo.Types.Vessel.GetVessel(Vessels, vesselId);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        public Task<TonnageRecord> SaveTonnage(TonnageItem item, int? cardId, CardMailInfo mailInfo, int? labelId = null)
        {
            return Task.FromResult(Save<TonnageRecord>(CardType.Tonnage, cardId, mailInfo, labelId, x => x.CopyFrom(item)));
        }

        public Task<CargoRecord> SaveCargo(CargoItem item, int? cardId, CardMailInfo mailInfo, int? labelId = null)
        {
            return Task.FromResult(Save<CargoRecord>(CardType.Cargo, cardId, mailInfo, labelId, x => x.CopyFrom(item)));
        }

        public Task<TcRecord> SaveTc(TcItem item, int? cardId, CardMailInfo mailInfo, int? labelId = null)
        {
            return Task.FromResult(Save<TcRecord>(CardType.Tc, cardId, mailInfo, labelId, x => x.CopyFrom(item)));
        }

        /// <summary>
        /// Copies the cards as new cards (new ids, not sent) after the last card; returns the new
        /// ids. Ids of no card are passed over.
        /// </summary>
        public Task<List<int>> Copy(CardType cardType, List<int> cardIds)
        {
            var newIds = new List<int>();
            lock (sync)
            {
                EnsureLoaded();
                var list = cards[cardType];
                foreach (var record in cardIds.Select(id => list.FirstOrDefault(x => x.Id == id)).Where(x => x != null).ToList())
                {
                    var copy = (CardRecord)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(record), record.GetType());
                    copy.Id = NextId(list);
                    copy.Sent = null;
                    list.Add(copy);
                    newIds.Add(copy.Id);
                }
                store.Save(cardType, list);
            }
            foreach (var id in newIds)
            {
                CardCreated?.Invoke(this, new CardCreatedEventArgs(cardType, id));
            }
            return Task.FromResult(newIds);
        }

        /// <summary>Deletes the cards; returns how many there were.</summary>
        public Task<int> Delete(CardType cardType, List<int> cardIds)
        {
            lock (sync)
            {
                EnsureLoaded();
                var count = cards[cardType].RemoveAll(x => cardIds.Contains(x.Id));
                store.Save(cardType, cards[cardType]);
                return Task.FromResult(count);
            }
        }

        /// <summary>
        /// One page of the type's cards, starred ones only when asked, those under the option's label
        /// (and the labels under it) when it names one, ordered by the option's field (by id when it
        /// names none); with a mail, only the cards made from that mail, and with vessels, only the
        /// cards about those vessels.
        /// </summary>
        public SearchPage<T> Search<T>(CardType cardType, CardSearchOption option, CardMailInfo mailInfo, List<int> vesselIds = null) where T : CardRecord
        {
            IEnumerable<T> found = GetRecords(cardType).Cast<T>();
            if (option.Starred)
            {
                found = found.Where(x => x.Starred);
            }
            if (option.LabelId > 0)
            {
                HashSet<int> labelIds;
                lock (sync)
                {
                    labelIds = LabelSubtree(labels[cardType], option.LabelId.Value);
                }
                found = found.Where(x => x.LabelId.HasValue && labelIds.Contains(x.LabelId.Value));
            }
            if (mailInfo != null && mailInfo.IsValid())
            {
                found = found.Where(x => x.MailAccountSid == mailInfo.AccountSid && x.MailMessageId == mailInfo.MessageId && x.ProjectMailId == mailInfo.ProjectMailId);
            }
            if (vesselIds != null && vesselIds.Count > 0)
            {
                found = found.Where(x => x is TonnageRecord tonnage && tonnage.VesselId.HasValue && vesselIds.Contains(tonnage.VesselId.Value));
            }

            var property = typeof(T).GetProperty(string.IsNullOrEmpty(option.OrderField) ? nameof(CardRecord.Id) : option.OrderField,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new ArgumentException($"{cardType} cards have no field '{option.OrderField}'.");
            }
            found = string.Equals(option.OrderDirection, "desc", StringComparison.OrdinalIgnoreCase)
                ? found.OrderByDescending(property.GetValue)
                : found.OrderBy(property.GetValue);

            var all = found.ToList();
            var pageSize = option.FetchCount > 0 ? option.FetchCount : Math.Max(all.Count, 1);
            var pageNumber = Math.Max(option.PageNumber, 1);
            return new SearchPage<T>
            {
                DataArray = all.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList(),
                TotalCount = all.Count,
                TotalPage = (all.Count + pageSize - 1) / pageSize,
                PageSize = pageSize,
                PageNumber = pageNumber,
            };
        }

        /// <summary>Stars or unstars the card.</summary>
        public Task EditCardItemAsync(CardType cardType, int cardId, bool starred)
        {
            lock (sync)
            {
                EnsureLoaded();
                var record = cards[cardType].FirstOrDefault(x => x.Id == cardId)
                    ?? throw new KeyNotFoundException($"There is no {cardType} card {cardId}.");
                record.Starred = starred;
                store.Save(cardType, cards[cardType]);
            }
            return Task.CompletedTask;
        }

        /// <summary>The type's labels as a tree, in the order they were made.</summary>
        public Task<List<CardLabelNode>> GetLabelList(CardType cardType)
        {
            lock (sync)
            {
                EnsureLoaded();
                var list = labels[cardType];
                List<CardLabelNode> Under(int? parentId) => list.Where(x => x.ParentId == parentId)
                    .Select(x => new CardLabelNode { Id = x.Id, Name = x.Name, ParentId = x.ParentId, Children = Under(x.Id) }).ToList();
                return Task.FromResult(Under(null));
            }
        }

        /// <summary>
        /// Makes a label (id 0) under the parent (the top for none), or renames a label and moves it
        /// under the parent when one is named (without one it keeps its place); answers the label's
        /// id. A label can't go under itself or its own.
        /// </summary>
        public Task<int> EditLabelAsync(CardType cardType, int labelId, string name, int? parentId)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A label needs a name.");
            }
            lock (sync)
            {
                EnsureLoaded();
                var list = labels[cardType];
                if (parentId.HasValue)
                {
                    CheckLabel(cardType, parentId.Value);
                }
                var label = labelId == 0 ? null : list.FirstOrDefault(x => x.Id == labelId)
                    ?? throw new KeyNotFoundException($"There is no {cardType} label {labelId}.");
                if (label == null)
                {
                    label = new CardLabelNode { Id = list.Count == 0 ? 1 : list.Max(x => x.Id) + 1 };
                    list.Add(label);
                }
                else if (parentId.HasValue && LabelSubtree(list, labelId).Contains(parentId.Value))
                {
                    throw new InvalidOperationException("A label can't go under itself.");
                }
                label.Name = name.Trim();
                label.ParentId = parentId ?? label.ParentId;
                store.SaveLabels(cardType, list);
                return Task.FromResult(label.Id);
            }
        }

        /// <summary>Deletes the label with the labels under it; their cards are left under none.</summary>
        public Task DeleteLabel(CardType cardType, int labelId)
        {
            lock (sync)
            {
                EnsureLoaded();
                var list = labels[cardType];
                CheckLabel(cardType, labelId);
                var subtree = LabelSubtree(list, labelId);
                list.RemoveAll(x => subtree.Contains(x.Id));
                store.SaveLabels(cardType, list);
                foreach (var record in cards[cardType].Where(x => x.LabelId.HasValue && subtree.Contains(x.LabelId.Value)))
                {
                    record.LabelId = null;
                }
                store.Save(cardType, cards[cardType]);
            }
            return Task.CompletedTask;
        }

        /// <summary>Files the cards under the label, or under none for null or 0; ids of no card are passed over.</summary>
        public Task SetLabel(CardType cardType, List<int> cardIds, int? labelId)
        {
            lock (sync)
            {
                EnsureLoaded();
                if (labelId > 0)
                {
                    CheckLabel(cardType, labelId.Value);
                }
                foreach (var record in cards[cardType].Where(x => cardIds.Contains(x.Id)))
                {
                    record.LabelId = labelId > 0 ? labelId : null;
                }
                store.Save(cardType, cards[cardType]);
            }
            return Task.CompletedTask;
        }

        private void CheckLabel(CardType cardType, int labelId)
        {
            if (labels[cardType].All(x => x.Id != labelId))
            {
                throw new KeyNotFoundException($"There is no {cardType} label {labelId}.");
            }
        }

        private static HashSet<int> LabelSubtree(List<CardLabelNode> list, int labelId)
        {
            var ids = new HashSet<int> { labelId };
            while (list.Where(x => x.ParentId.HasValue && ids.Contains(x.ParentId.Value)).Select(x => ids.Add(x.Id)).ToList().Contains(true))
            {
            }
            return ids;
        }

        /// <summary>Hands the cards to the mail compose, which sends them as a mail.</summary>
        public async Task Send(CardType cardType, List<int> cardIds)
        {
            var items = await GetItemListByIds(cardType, cardIds);
            SendRequested?.Invoke(this, items);
        }

        /// <summary>Marks the cards as sent now, once their mail went out.</summary>
        public void MarkSent(CardType cardType, List<int> cardIds)
        {
            lock (sync)
            {
                EnsureLoaded();
                foreach (var record in cards[cardType].Where(x => cardIds.Contains(x.Id)))
                {
                    record.Sent = DateTime.Now;
                }
                store.Save(cardType, cards[cardType]);
            }
            CardSended?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A label (above 0) files the card under it; without one the card keeps its label.</summary>
        private T Save<T>(CardType cardType, int? cardId, CardMailInfo mailInfo, int? labelId, Action<T> apply) where T : CardRecord, new()
        {
            T record;
            bool created = false;
            lock (sync)
            {
                EnsureLoaded();
                if (labelId > 0)
                {
                    CheckLabel(cardType, labelId.Value);
                }
                var list = cards[cardType];
                if (cardId.HasValue)
                {
                    record = (T)list.FirstOrDefault(x => x.Id == cardId.Value)
                        ?? throw new KeyNotFoundException($"There is no {cardType} card {cardId.Value}.");
                }
                else
                {
                    record = new T { Id = NextId(list) };
                    list.Add(record);
                    created = true;
                }
                apply(record);
                record.LabelId = labelId > 0 ? labelId : record.LabelId;
                record.SetCardMailInfo(mailInfo);
                store.Save(cardType, list);
            }
            if (created)
            {
                CardCreated?.Invoke(this, new CardCreatedEventArgs(cardType, record.Id));
            }
            return record;
        }

        private void EnsureLoaded()
        {
            if (cards != null)
            {
                return;
            }

            SetLoadingStatus(LoadingStatus.Loading);
            try
            {
                cards = Enum.GetValues<CardType>().ToDictionary(x => x, store.Load);
                labels = Enum.GetValues<CardType>().ToDictionary(x => x, store.LoadLabels);
            }
            catch
            {
                SetLoadingStatus(LoadingStatus.Failed);
                throw;
            }
            SetLoadingStatus(LoadingStatus.Loaded);
        }

        private void SetLoadingStatus(LoadingStatus status)
        {
            loadingStatus = status;
            CardLoadingStatusChanged?.Invoke(this, status);
        }

        private static int NextId(List<CardRecord> list) => list.Count == 0 ? 1 : list.Max(x => x.Id) + 1;

        public static ICardItem ToCardItem(CardRecord record)
        {
            switch (record)
            {
                case TonnageRecord tonnage:
                    return tonnage.ToCardItem();
                case CargoRecord cargo:
                    return cargo.ToCardItem();
                case TcRecord tc:
                    return tc.ToCardItem();
            }
            return null;
        }
    }
}
