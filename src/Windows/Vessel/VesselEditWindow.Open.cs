using System.Globalization;
using System.Windows;

namespace LanvaNo.Windows.Vessel
{
    /// <summary>How the vessel edit window is made: for a stored vessel, or for a new one with values.</summary>
    public partial class VesselEditWindow
    {
        private readonly VesselApiController vesselHandler = new VesselApiController();
        private readonly Jaldevo.Types.Vessel initVessel;
        private readonly string modeParam;
        private readonly string vesselIdParam = string.Empty;
        private readonly string folderIdParam = string.Empty;
        private readonly bool readOnlyParam;

        /// <summary>Edits the stored vessel of that id, or a new vessel in the folder for id 0.</summary>
        private VesselEditWindow(int vesselId, int? folderId, bool readOnly, Window owner)
        {
            VesselId = vesselId;
            modeParam = vesselId == 0 ? "new" : "edit";
            vesselIdParam = vesselId == 0 ? string.Empty : vesselId.ToString(CultureInfo.InvariantCulture);
            folderIdParam = folderId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            readOnlyParam = readOnly;
            Initialize(owner);
        }

        /// <summary>A new vessel that starts with the given values.</summary>
        private VesselEditWindow(Jaldevo.Types.Vessel initVessel, Window owner)
        {
            this.initVessel = initVessel;
            modeParam = "new";
            folderIdParam = initVessel?.FolderId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            Initialize(owner);
        }

        /// <summary>True while the window is shown as a dialog.</summary>
        private bool IsModal { get; set; }

        private bool IsEditMode() => modeParam == "edit";

        public new bool? ShowDialog()
        {
            IsModal = true;
            return base.ShowDialog();
        }
    }
}
