/*
 * Runs a modal vessel picker. Select asks the window manager whether it may show, refreshes the
 * vessel manager, and shows the dialog. When the embedded control reports a vessel id, the vessel
 * is fetched and stored before the dialog closes, and Select returns it.
 */
using System;
using System.Windows;
using LanvaNo.Controls.Vessel;
using LanvaNo.Types.Card.Tonnage;
using Jaldevo.Types;
using Jaldevo.App.Windows;

namespace LanvaNo.Windows.Vessel
{
    /// <summary>
    /// Interaction logic for VesselListWindow.xaml
    /// </summary>
    public partial class VesselListWindow : BaseWindow
    {
        public Jaldevo.Types.Vessel SelectedVessel { get; private set; }

        public VesselListWindow(WindowPosition windowPostion, TonnageItem cardForApplyToVessel = null)
        {
            InitializeComponent();
            // Without a card, the control gets an empty ship id rather than null.
            vcVessel.CardShipId = cardForApplyToVessel?.ShipId ?? string.Empty;

            windowPostion.ApplyTo(this);
            SetWindowSize(new Size(Width, Height));
        }

        private void BwVesselList_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            FitToScreen();
        }

        /// <summary>
        /// SelectedVessel is assigned before DialogResult, because setting DialogResult closes the
        /// dialog and Select reads the property after ShowDialog returns.
        /// </summary>
        private async void VcVessel_OnVesselSelected(object sender, int vesselId)
        {
            var vessel = await MessageCore.Globals.Instance.MessageVesselManager.GetVessel(vesselId);

            SelectedVessel = vessel;
            DialogResult = true;
        }

        public static Jaldevo.Types.Vessel Select(Window owner)
        {
            // When the window manager refuses this position, no window is created and null is
            // returned.
            if (!WindowManager.Instance.CanShow(owner.ToWindowPosition(WindowStartupLocation.CenterOwner)))
            {
                return null;
            }

            MessageCore.Globals.Instance.MessageVesselManager.Refresh();

            VesselListWindow vesselListWindow = new(owner.ToWindowPosition(WindowStartupLocation.CenterOwner));
            bool? flag = vesselListWindow.ShowDialog();
            // A closed or cancelled dialog gives false or null, so null is returned.
            if (flag != true)
            {
                return null;
            }
            return vesselListWindow.SelectedVessel;
        }
    }
}
