using LanvaNo.Card.Records;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types.Card;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanvaNo.ViewModel.Card
{
    /// <summary>
    /// The user's cards on this machine: one JSON file per card type (tonnage.json, cargo.json,
    /// tc.json) in the store's folder, normally "Cards" under the profile's folder.
    /// </summary>
    public class CardStore
    {
        private readonly string folder;

        public CardStore(string folder)
        {
            this.folder = folder;
        }

        /// <summary>The stored cards of the type; none when the file is not there yet.</summary>
        public List<CardRecord> Load(CardType cardType)
        {
            var path = PathOf(cardType);
            if (File.Exists(path) == false)
            {
                return new List<CardRecord>();
            }

            var text = File.ReadAllText(path);
            switch (cardType)
            {
                case CardType.Tonnage:
                    return JsonConvert.DeserializeObject<List<TonnageRecord>>(text).Cast<CardRecord>().ToList();
                case CardType.Cargo:
                    return JsonConvert.DeserializeObject<List<CargoRecord>>(text).Cast<CardRecord>().ToList();
                case CardType.Tc:
                    return JsonConvert.DeserializeObject<List<TcRecord>>(text).Cast<CardRecord>().ToList();
            }

            throw new ArgumentOutOfRangeException(nameof(cardType));
        }

        /// <summary>Writes the type's whole list, replacing its file.</summary>
        public void Save(CardType cardType, IEnumerable<CardRecord> records)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(PathOf(cardType), JsonConvert.SerializeObject(records, Formatting.Indented));
        }

        private string PathOf(CardType cardType) => Path.Combine(folder, cardType.ToString().ToLowerInvariant() + ".json");
    }
}
