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

        public object Clone() => MemberwiseClone();
    }
}
