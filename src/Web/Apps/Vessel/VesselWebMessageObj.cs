namespace LanvaNo.Web.Apps.Vessel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json.Serialization;
    using Jaldevo.App.Data;
    using ViewModel = LanvaNo.ViewModel.Vessel;


    /// <summary>
    /// Carries only the "type" discriminator, so a message can be routed by type before its full
    /// payload is bound to a specific request class.
    /// </summary>
    internal class VesselWebMessageObj
    {
        [JsonPropertyNameAttribute("type")]
        public string Type { get; set; }
    }

    internal class VesselLoadingStatusObj
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public bool IsLoading { get; set; }
    }

    internal class VesselRefreshStatusObj
    {
        public string Status { get; set; }

        public string Message { get; set; }

        public bool IsChanged { get; set; }

        /// <summary>
        /// Maps the view-model refresh state to the lowercase strings the web screen expects; a
        /// state outside the three listed leaves Status null rather than throwing.
        /// </summary>
        public static VesselRefreshStatusObj From(ViewModel.VesselRefreshStatus status)
        {
            string? status1 = null;
            switch (status.Status)
            {
                case ViewModel.VesselRefreshState.Processing:
                    status1 = "processing";
                    break;

                case ViewModel.VesselRefreshState.Completed:
                    status1 = "completed";
                    break;

                case ViewModel.VesselRefreshState.Failed:
                    status1 = "failed";
                    break;
            }
            return new VesselRefreshStatusObj
            {
                Status = status1,
                Message = status.Message,
                IsChanged = status.IsChanged
            };
        }
    }

    /// <summary>
    /// Vessel is declared non-null but is set only by deserialization, so a message without a
    /// vessel leaves it null.
    /// </summary>
    internal class NewVesselObj
    {
        public Jaldevo.Types.Vessel Vessel { get; set; } = null!;

        public int? FolderId { get; set; }
    }

    internal class FolderRequestObj
    {
        public int? FolderId { get; set; }

        public int? ParentFolderId { get; set; }

        public string? Name { get; set; }
    }
    /// <summary>
    /// Either VesselId or VesselIds may be used, depending on whether a call acts on one vessel or
    /// on several.
    /// </summary>
    internal class VesselRequestObj
    {
        public int? VesselId { get; set; }

        public List<int>? VesselIds { get; set; }

        public int? FolderId { get; set; }
    }

    internal class WindowRequestObj
    {
        public int? VesselId { get; set; }

        public string? Mode { get; set; }
    }
    internal class VesselSearchRequestObj
    {
        public int? FolderId { get; set; }

        public string? VesselName { get; set; }

        public string? Flag { get; set; }

        /// <summary>
        /// The DWT and built-year bounds are each optional; null means that side of the range is
        /// open.
        /// </summary>
        public int? DwtMin { get; set; }

        public int? DwtMax { get; set; }

        public int? BuiltMin { get; set; }

        public int? BuiltMax { get; set; }

        public string? OrderBy { get; set; }

        public string? OrderDir { get; set; }

        /// <summary>
        /// Skip and Fetch page the search results; Total in ItemsResultObj gives the full count so
        /// the screen can page.
        /// </summary>
        public int? Skip { get; set; }

        public int? Fetch { get; set; }
    }

    internal class ShareLinkRequestObj
    {
        public bool ReadOnly { get; set; }
    }

    internal class SharedUserReleaseRequestObj
    {
        public bool UnlinkAll { get; set; }

        public List<SharedUser>? Users { get; set; }
    }
    internal class ExportRequestObj
    {
        public string? DirectoryPath { get; set; }

        public int VesselId { get; set; }
    }
    internal class ImportResultObj
    {
        public string? Result { get; set; }

        public string? Path { get; set; }

        public string? VesselName { get; set; }

        /// <summary>
        /// Zero when the import found no duplicate, since the field is a non-nullable int.
        /// </summary>
        public int DuplicatedVesselId { get; set; }
    }

    internal class ImportRequestObj
    {
        public string? FilePath { get; set; }

        public string? VesselName { get; set; }

        public string? Action { get; set; }

        public string? NewName { get; set; }

        /// <summary>
        /// Echoes the duplicate id reported in ImportResultObj so the chosen Action applies to that
        /// vessel.
        /// </summary>
        public int DuplicatedVesselId { get; set; }

        public int? FolderId { get; set; }
    }

    internal class ItemsResultObj
    {
        public List<Types.Vessel.VesselItem> Items { get; set; } = null!;

        public int Total { get; set; }
    }

    internal class EditRequestObj
    {
        public string? Mode { get; set; }

        public string? Action { get; set; }

        public int? VesselId { get; set; }

        public int? FolderId { get; set; }

        public bool ReadOnly { get; set; }
    }

    internal class CardRequestObj
    {
        public int VesselId { get; set; }
    }

    internal class VesselFolderNodeObj
    {
        public Types.Vessel.VesselFolder Data { get; set; } = null!;

        public List<VesselFolderNodeObj> Children { get; set; } = new();

        /// <summary>
        /// Converts the folder tree recursively, one node object per tree node; the depth of
        /// recursion equals the depth of the tree.
        /// </summary>
        public static VesselFolderNodeObj From(Jaldevo.Types.Node<Types.Vessel.VesselFolder> node)
        {
            return new VesselFolderNodeObj
            {
                Data = node.Data,
                Children = node.Children.Select(From).ToList()
            };
        }
    }
}
