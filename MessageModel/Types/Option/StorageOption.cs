/*
 * Holds the mail folder and one file path for each local database, and lets callers reach each
 * path by its NdbType through an indexer whose getter and setter map the seven kinds to the same
 * seven properties. Clone makes a shallow copy, and since every member is a string, the copy's
 * paths can be changed without touching the original's.
 */
using System;

namespace LanvaNo.Types.Option
{
    /// <summary>The storage page: the mail folder and the file of each local database.</summary>
    public class StorageOption : ICloneable
    {
        public string MailDirectoryPath { get; set; }

        public string ProjectDbFilePath { get; set; }

        public string CirculationDbFilePath { get; set; }

        public string ContactDbFilePath { get; set; }

        public string CardDbFilePath { get; set; }

        public string VesselDbFilePath { get; set; }

        public string MmaDbFilePath { get; set; }

        public string ScheduleDbFilePath { get; set; }

        /// <summary>The file of a local database, by its kind.</summary>
        public string this[NdbType kind]
        {
            // A kind that is not one of the seven named values, such as the default 0, throws
            // ArgumentOutOfRangeException instead of returning null.
            get => kind switch
            {
                NdbType.Project => ProjectDbFilePath,
                NdbType.Circulation => CirculationDbFilePath,
                NdbType.AddressBook => ContactDbFilePath,
                NdbType.Card => CardDbFilePath,
                NdbType.Vessel => VesselDbFilePath,
                NdbType.Mma => MmaDbFilePath,
                NdbType.Schedule => ScheduleDbFilePath,
                _ => throw new ArgumentOutOfRangeException(nameof(kind))
            };
            set
            {
                switch (kind)
                {
                    case NdbType.Project: ProjectDbFilePath = value; break;
                    case NdbType.Circulation: CirculationDbFilePath = value; break;
                    // AddressBook maps to ContactDbFilePath, the one kind whose property has a
                    // different name. The getter and setter must keep this same pairing.
                    case NdbType.AddressBook: ContactDbFilePath = value; break;
                    case NdbType.Card: CardDbFilePath = value; break;
                    case NdbType.Vessel: VesselDbFilePath = value; break;
                    case NdbType.Mma: MmaDbFilePath = value; break;
                    case NdbType.Schedule: ScheduleDbFilePath = value; break;
                    default: throw new ArgumentOutOfRangeException(nameof(kind));
                }
            }
        }

        public object Clone() => MemberwiseClone();
    }
}
