/*
 * Flattens an AisVessel, together with a marked flag and memo supplied by the caller, into the
 * vessel row sent to the web client. From copies the identity and voyage fields directly and
 * resolves the vessel type group through the portal view model's MMA manager. The received and
 * captain ETA dates pass through CardConversions.DbValue. Position and course are withheld as null
 * in the states described at the initializer.
 */
using System;
using Jaldevo.Types;

namespace LanvaNo.Web.Apps.Mma;

internal class MmaAisVesselObj
{
    public long Id { get; set; }
    public string? VesselName { get; set; }
    public string? CallSign { get; set; }
    public int Mmsi { get; set; }
    public int Imo { get; set; }
    public string? Flag { get; set; }
    public string? Type { get; set; }
    public string? VesselTypeGroup { get; set; }
    public double? Dwt { get; set; }
    public int Built { get; set; }
    public DateTime? Received { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public double Speed { get; set; }
    public double? Course { get; set; }
    public DateTime? CaptainEta { get; set; }
    public string? Destination { get; set; }
    public double Draft { get; set; }
    public string? NavigationalStatus { get; set; }
    public bool Marked { get; set; }
    public bool HasMemo { get; set; }
    public string? Memo { get; set; }

    /// <summary>
    /// Needs the portal view model to be reachable, because each call resolves the type group
    /// through it. When GetAisVesselTypeGroup returns null, VesselTypeGroup is null too.
    /// </summary>
    public static MmaAisVesselObj From(AisVessel vessel, bool marked, string? memo)
    {
        // Latitude and longitude are null unless IsValid is true and Position is non-null. Course
        // is null whenever IsNonSteaming returns true. HasMemo is false for both a null and an
        // empty memo, so a memo of "" gives HasMemo false while Memo stays "".
        var result = new MmaAisVesselObj
        {
            Id = vessel.Id,
            VesselName = vessel.VesselName,
            CallSign = vessel.CallSign,
            Mmsi = vessel.Mmsi,
            Imo = vessel.Imo,
            Flag = vessel.Flag,
            Type = vessel.Type,
            VesselTypeGroup = MessageLauncher.ViewModelFactory.GetPortalVM().MmaManagerVM.GetAisVesselTypeGroup(vessel.MarketType)?.ToString(),
            Dwt = vessel.Dwt,
            Built = vessel.Built,
            Received = CardConversions.DbValue(vessel.Received),
            Latitude = vessel.IsValid ? vessel.Position?.Latitude : null,
            Longitude = vessel.IsValid ? vessel.Position?.Longitude : null,
            Speed = vessel.Speed,
            Course = vessel.IsNonSteaming() ? null : (double?)vessel.Course,
            CaptainEta = CardConversions.DbValue(vessel.CaptainEta),
            Destination = vessel.Destination,
            Draft = vessel.Draft,
            NavigationalStatus = vessel.NavigationalStatus,
            Marked = marked,
            HasMemo = string.IsNullOrEmpty(memo) == false,
            Memo = memo,
        };

        return result;
    }
}
