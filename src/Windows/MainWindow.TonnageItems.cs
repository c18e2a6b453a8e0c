/*
 * Adds vessels to a tonnage card's placement list and turns card contact details into phone-number
 * entries, with small helpers for matching, saving and vessel lookup. AddTonnageItem checks the
 * user's access, opens a vessel picker, and passes the chosen vessel to AddPlacementListItemClick
 * only when the dialog is confirmed. That method creates the item, attaches it to the vessel and
 * refreshes the tonnage view. BuildPhoneNumbers returns at most two entries, phone first and
 * mobile second.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Jaldevo.App.Controls;
using LanvaNo.Controls.Mma;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Contacts;

namespace LanvaNo.Windows;

public partial class MainWindow
{
    private async Task AddPlacementListItemClick(Jaldevo.Types.Vessel vessel)
    {
        TonnageItem tonnageItem = vessel.AddPlacementListItem(tonnageCard, windowPosition);

        // A null item means no placement was created, so nothing is attached or refreshed.
        if (tonnageItem == null)
        {
            return;
        }

        tonnageItem.AddPlacementListToVessel(vessel, false);

        await RefreshTonnage(vessel);
    }

    private async Task AddTonnageItem()
    {
        if (CheckUserAccesses(windowPosition))
        {
            var form = new Vessel.VesselListWindow(windowPosition, tonnageCard);

            bool? dialogResult = form.ShowDialog();

            // ShowDialog returns a nullable bool, so both false and null (cancel or close) end
            // without adding anything.
            if (dialogResult != true)
            {
                return;
            }

            await AddPlacementListItemClick(form.SelectedVessel);
        }
    }

    private List<PhoneNumber> BuildPhoneNumbers(CardContactInfo contactInfo)
    {
        var phoneNumberEdit = new PhoneNumberEdit();
        var extendedProperties = new List<PhoneNumber>();
        // Only countries that pass IsCountryAvailable are tried, each reduced to its ISO code.
        var countryCodes = (from c in phoneNumberEdit.CountryCodes.OfType<CountryCodeInfo>() where IsCountryAvailable(c) select GetCountryISOCode(c)).ToList();
        string code = string.Empty;
        string secondaryPhoneCode = string.Empty;

        // Each country is tested in list order and a later match overwrites an earlier one, so if
        // two countries both match a number, the last one wins; phone and mobile are resolved
        // independently.
        foreach (string isoCode in countryCodes)
        {
            if (contactInfo.Phone != null)
            {
                string phone = GetPhone(contactInfo.Phone);

                if (phone != null && PhoneMatchesCountry(phone, isoCode))
                {
                    code = isoCode;
                }
            }

            if (contactInfo.Mobile == null)
            {
                continue;
            }

            string mobile = GetPhone(contactInfo.Mobile);

            if (mobile != null && PhoneMatchesCountry(mobile, isoCode))
            {
                secondaryPhoneCode = isoCode;
            }
        }

        if (!string.IsNullOrEmpty(contactInfo.Phone))
        {
            var firstPhone = new PhoneNumber();

            // With a matched country, the number is normalized and its dial code stripped; with no
            // match, the raw text is kept and CountryCode is left unset.
            if (!string.IsNullOrEmpty(code))
            {
                firstPhone.CountryCode = code;
                firstPhone.Number = RemoveDialCode(NormalizePhone(contactInfo.Phone), GetDialCode(code));
            }
            else
            {
                firstPhone.Number = contactInfo.Phone;
            }

            extendedProperties.Add(firstPhone);
        }

        // The mobile number follows the same rule, using its own matched country.
        if (!string.IsNullOrEmpty(contactInfo.Mobile))
        {
            var secondPhone = new PhoneNumber();

            if (!string.IsNullOrEmpty(secondaryPhoneCode))
            {
                secondPhone.CountryCode = secondaryPhoneCode;
                secondPhone.Number = RemoveDialCode(NormalizePhone(contactInfo.Mobile), GetDialCode(secondaryPhoneCode));
            }
            else
            {
                secondPhone.Number = contactInfo.Mobile;
            }

            extendedProperties.Add(secondPhone);
        }

        return extendedProperties;
    }

    /// <summary>
    /// The comparison is ordinal and ignores case, so a country name given in any capitalization
    /// matches.
    /// </summary>
    private static bool MatchesContactInfo(CardContactInfo contactInfo, string m) => string.Equals(m, contactInfo.GetCountryName(), StringComparison.OrdinalIgnoreCase);

    private static bool MatchesTab(Grid grid, string tabName)
    {
        return grid.Name == tabName;
    }

    private static Task SavePromotionControlAsync(MmaPromotionControl promotionControl)
    {
        return promotionControl.SaveAsync();
    }

    private async Task<bool> CheckVesselAsync(int vesselId)
    {
        // The result is true when the view finds a vessel with this id.
        return await vesselsView.GetVessel(vesselId) != null;
    }
}
