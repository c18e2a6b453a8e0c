using LanvaNo.Card.Records;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types.Card;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanvaNo.ViewModel.Card
{
    /// <summary>
    /// The user's cards on this machine: one JSON file (the storage page's card database, normally
    /// Card.ndb in the profile's folder) that holds the cards and the labels of each card type.
    /// </summary>
    public class CardStore
    {
        private readonly Func<string> path;

        public CardStore(string path) : this(() => path)
        {
        }

        /// <summary>A store whose file is looked up at each read and write, so it follows the storage page.</summary>
        public CardStore(Func<string> path)
        {
            this.path = path;
        }

        /// <summary>The stored cards of the type; none when the file is not there yet.</summary>
        public List<CardRecord> Load(CardType cardType)
        {
            var list = ReadAll()[cardType.ToString()];
            if (list == null)
            {
                return new List<CardRecord>();
            }

            switch (cardType)
            {
                case CardType.Tonnage:
                    return list.ToObject<List<TonnageRecord>>().Cast<CardRecord>().ToList();
                case CardType.Cargo:
                    return list.ToObject<List<CargoRecord>>().Cast<CardRecord>().ToList();
                case CardType.Tc:
                    return list.ToObject<List<TcRecord>>().Cast<CardRecord>().ToList();
            }

            throw new ArgumentOutOfRangeException(nameof(cardType));
        }

        /// <summary>Writes the type's whole list in place of the one stored.</summary>
        public void Save(CardType cardType, IEnumerable<CardRecord> records) => Write(cardType.ToString(), records);

        /// <summary>The labels of the type, flat; none when there are none yet.</summary>
        public List<CardLabelNode> LoadLabels(CardType cardType)
            => ReadAll()[cardType + "Labels"]?.ToObject<List<CardLabelNode>>() ?? new List<CardLabelNode>();

        public void SaveLabels(CardType cardType, IEnumerable<CardLabelNode> labels) => Write(cardType + "Labels", labels);

        private JObject ReadAll()
        {
            var file = path();
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        private void Write(string key, object value)
        {
            var all = ReadAll();
            all[key] = JArray.FromObject(value);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path())));
            File.WriteAllText(path(), all.ToString(Formatting.Indented));
        }
    }
}
