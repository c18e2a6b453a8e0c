/*
 * Declares the message and request shapes that the vessel pages exchange: a typed message header,
 * loading and refresh status, folder and vessel requests, search with paging, sharing, import,
 * export, edit requests and folder trees. Most are plain property holders filled by binding. The
 * few From methods convert view-model values: they map the refresh state to lower-case words, copy
 * share details, and copy a folder tree recursively.
 */
namespace LanvaNo.Web.Apps.Vessel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json.Serialization;
    using Jaldevo.App.Data;
    using ViewModel = LanvaNo.ViewModel.Vessel;


    internal class VesselWebMessageObj
    {
        /// <summary>
        /// Serialized under the exact name "type", whatever naming policy the serializer otherwise
        /// applies.
        /// </summary>
        [JsonPropertyNameAttribute("type")]
        public string Type { get; set; }
    }

    internal class VesselLoadingStatusObj
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public bool IsLoading { get; set; }

        public string Status { get; set; }

        public int StatusCode { get; set; }

        public bool HasWarning { get; set; }
    }

    internal class VesselRefreshStatusObj
    {
        public string Status { get; set; }

        public string Message { get; set; }

        public bool IsChanged { get; set; }

        public static VesselRefreshStatusObj From(ViewModel.VesselRefreshStatus status)
        {
            // Maps the refresh state to a lower-case word; a state other than the three listed
            // leaves Status null instead of failing.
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

    internal class NewVesselObj
    {
        /// <summary>
        /// The null! initializer only silences the nullable warning, so Vessel is null until
        /// binding sets it.
        /// </summary>
        public Jaldevo.Types.Vessel Vessel { get; set; } = null!;

        public int? FolderId { get; set; }
    }

    internal class FolderRequestObj
    {
        public int? TreeId { get; set; }

        public int? ParentId { get; set; }

        public string? Name { get; set; }
    }
    internal class VesselRequestObj
    {
        public int? VesselId { get; set; }

        public List<int>? VesselIds { get; set; }

        public int? FolderId { get; set; }

        public int? ParentFolderId { get; set; }
    }

    internal class WindowRequestObj
    {
        public int? VesselId { get; set; }

        public string? Mode { get; set; }

        public string? WindowName { get; set; }
    }
    internal class VesselSearchRequestObj
    {
        public int? FolderId { get; set; }

        public string? Name { get; set; }

        public string? Imo { get; set; }

        public int? TypeId { get; set; }

        public string? Flag { get; set; }

        public int? MinDwt { get; set; }

        public int? MaxDwt { get; set; }

        public int? BuiltYear { get; set; }

        public int? BuiltMin { get; set; }

        public int? BuiltMax { get; set; }

        public string? OrderBy { get; set; }

        public string? OrderDirection { get; set; }

        /// <summary>
        /// PageIndex and PageSize page the search results; TotalCount in ItemsResultObj gives the
        /// full count so the screen can page.
        /// </summary>
        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }

    internal class ShareLinkRequestObj
    {
        public bool ReadOnly { get; set; }

        public int? ExpirationTimeInDays { get; set; }
    }

    internal class SharedUserReleaseRequestObj
    {
        public int VesselId { get; set; }

        public string? UserId { get; set; }

        public bool UnlinkAll { get; set; }

        public List<SharedUser>? Users { get; set; }
    }
    internal class ExportRequestObj
    {
        public string? FolderPath { get; set; }

        public int VesselId { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so code reading it needs no null check when
        /// nothing was assigned.
        /// </summary>
        public List<int> ExportIds { get; set; } = new();
    }
    internal class ImportResultObj
    {
        public string? Result { get; set; }

        public string? Path { get; set; }

        public string? VesselName { get; set; }

        public int DuplicatedVesselId { get; set; }

        public string? ErrorMessage { get; set; }

        public int ImportedDocumentsCount { get; set; }

        public int RevisionsCount { get; set; }

        public int SkippedDocuments { get; set; }
    }

    internal class ImportRequestObj
    {
        public string? FilePath { get; set; }

        public string? VesselName { get; set; }

        public string? ImportAction { get; set; }

        public string? ImportType { get; set; }

        public string? NewName { get; set; }

        public int DuplicatedVesselId { get; set; }

        public int? FolderId { get; set; }
    }

    internal class ItemsResultObj
    {
        /// <summary>
        /// Items is null until it is assigned, because null! only silences the nullable warning.
        /// </summary>
        public List<Types.Vessel.VesselItem> Items { get; set; } = null!;

        public int TotalCount { get; set; }
    }

    internal class EditRequestObj
    {
        public string? Mode { get; set; }

        public string? Action { get; set; }

        public string? Result { get; set; }

        public int? VesselId { get; set; }

        public int? FolderId { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>"report": the vessel's particulars are to be edited.</summary>
        public string? TemplateType { get; set; }

        public string? ImoNumber { get; set; }

        public string? VesselName { get; set; }
    }

    /// <summary>The share that the page shows: its link and end, or the days a new share lasts.</summary>
    internal class ShareInfoObj
    {
        public string? Link { get; set; }

        public DateTime? ExpiresAt { get; set; }

        public int? ExpirationTimeInDays { get; set; }

        /// <summary>
        /// The two overloads fill different members. A current share sets Link and ExpiresAt, while
        /// share settings set only ExpirationTimeInDays, and the members not set stay null.
        /// </summary>
        public static ShareInfoObj From(ViewModel.VesselShareInfo info) => new ShareInfoObj { Link = info.Link, ExpiresAt = info.ExpiresAt };

        public static ShareInfoObj From(ViewModel.VesselShareSettings settings) => new ShareInfoObj { ExpirationTimeInDays = settings.ExpirationTimeInDays };
    }

    internal class CardRequestObj
    {
        public int VesselId { get; set; }
    }

    internal class VesselFolderNodeObj
    {
        public Types.Vessel.VesselFolder Data { get; set; } = null!;

        /// <summary>
        /// Starts empty, so a leaf node carries an empty list instead of null.
        /// </summary>
        public List<VesselFolderNodeObj> Children { get; set; } = new();

        /// <summary>
        /// Copies the tree depth-first by passing From itself to Select, which converts each child
        /// subtree before its parent's list is complete. For example, a root with two children, one
        /// of which has its own child, takes four From calls in all.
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
