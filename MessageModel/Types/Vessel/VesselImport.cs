namespace LanvaNo.Types.Vessel
{
    /// <summary>What an import does with a row whose IMO number is already in the list.</summary>
    public enum VesselImportAction
    {
        Skip,
        Overwrite,
        AddNew,
    }

    /// <summary>How an import ended: run through, stopped by the user, or stopped by the server.</summary>
    public enum VesselImportState
    {
        Success,
        ClientTermindated,
        ServerTerminated,
    }

    /// <summary>
    /// The outcome of an import: its state, the vessels added, the vessels overwritten, and the
    /// rows left out (unreadable rows and skipped duplicates).
    /// </summary>
    public class VesselImportResult
    {
        public VesselImportState State { get; set; }

        public int ImportedDocumentsCount { get; set; }

        public int RevisionsCount { get; set; }

        public int SkippedDocuments { get; set; }
    }
}
