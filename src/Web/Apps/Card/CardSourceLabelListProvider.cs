/*
 * Defines the objects a web page sends and receives when it picks vessels, shows area markers,
 * opens mail and edits tonnage, cargo and TC cards, and converts between them and the domain
 * types. Each card edit object's From copies a domain item into page form: null strings become
 * empty strings, area collections become lists of AreaItemObj, and dates pass through
 * CardConversions.ToCardEditDate. ApplyTo then writes the edited values back onto an existing
 * domain item, rebuilding area collections through CardConversions.ToObservableAreas. Marker
 * conversion turns grouped areas into map points using centers supplied by the area manager view
 * model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanvaNo.Types.Card;
using LanvaNo.Web.Apps.Area;

namespace LanvaNo.Web.Apps.Card
{
	// ===== Vessel =====
	internal class VesselItemObj
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public double Dwt { get; set; }
		public double Draft { get; set; }
		public string Flag { get; set; }
		public int Built { get; set; }
		public double Grt { get; set; }
	}

	// ===== Common =====
	internal class SelectedVesselObj
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int Dwt { get; set; }
		public int? Built { get; set; }

		/// <summary>
		/// Dwt is rounded with Math.Round's default midpoint-to-even rule, so 12344.5 becomes 12344
		/// and 12345.5 becomes 12346. A Built value of zero or less becomes null, so the page sees
		/// no year rather than 0.
		/// </summary>
		public static SelectedVesselObj From(Jaldevo.Types.Vessel vessel)
		{
			return new SelectedVesselObj
			{
				Id = vessel.Id,
				Name = vessel.VesselName,
				Dwt = (int)System.Math.Round(vessel.Dwt),
				Built = vessel.Built > 0 ? (int?)vessel.Built : null
			};
		}
	}

	internal class CardAreaGroupObj
	{
		/// <summary>
		/// This label is copied unchanged onto every marker produced from the areas in this group.
		/// </summary>
		public string Group { get; set; }
		public List<LanvaNo.Web.Apps.Area.AreaItemObj> Areas { get; set; }
	}

	internal class CardAreaMarkersRequestObj
	{
		public List<CardAreaGroupObj> Groups { get; set; }
	}

	internal class CardAreaMarkerObj
	{
		public string Group { get; set; }
		public string Name { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }

		/// <summary>
		/// Walks the groups in order, and the areas within each group in order. Each area is
		/// converted to a domain AreaItem, and the view model is asked for its center. Areas with
		/// no center produce no marker, so the result can be shorter than the input. For example,
		/// groups of 3 and 2 areas, with one area lacking a center, yield 4 markers in input order.
		/// </summary>
		public static List<CardAreaMarkerObj> ConvertMarkers(CardAreaMarkersRequestObj body, LanvaNo.ViewModel.Area.AreaManagerVM viewModel)
		{
			List<CardAreaMarkerObj> markers = new List<CardAreaMarkerObj>();
			foreach (CardAreaGroupObj group in body.Groups)
			{
				foreach (LanvaNo.Web.Apps.Area.AreaItemObj area in group.Areas)
				{
					LanvaNo.Types.Area.AreaItem areaItem = area.ToAreaItem();
					Jaldevo.Geo.Types.GeoPoint center = viewModel.GetAreaCenterPosition(areaItem);
					// Casting to object makes this a plain reference check, so any == operator
					// that GeoPoint defines is not used.
					if ((object)center != null)
					{
						markers.Add(new CardAreaMarkerObj
						{
							Group = group.Group,
							Name = areaItem.Name,
							Latitude = center.Latitude,
							Longitude = center.Longitude
						});
					}
				}
			}
			return markers;
		}
	}

	internal class ShowMailRequestObj
	{
		public string Type { get; set; }
		public int? CardId { get; set; }
		public CardMailInfoObj MailInfo { get; set; }
	}

	internal class ShowSentCardMailRequestObj
	{
		public CardMailItemObj MailItem { get; set; }
	}

	internal class CardMailItemObj
	{
		public string AccountSid { get; set; }
		public string MessageId { get; set; }
		public string Subject { get; set; }
		public string To { get; set; }
		public System.DateTime SendDate { get; set; }

		/// <summary>
		/// Copies the five fields one to one into the domain mail item; no value is checked or
		/// changed.
		/// </summary>
		public CardMailItem ToCardMailItem()
		{
			return new CardMailItem
			{
				AccountSid = AccountSid,
				MessageId = MessageId,
				Subject = Subject,
				To = To,
				SendDate = SendDate
			};
		}
	}

	internal class CardSelectMessageObj
	{
		public string CardType { get; set; }
		public int? CardId { get; set; }
		public CardMailInfoObj MailInfo { get; set; }
		public string MailSubject { get; set; }
		public VesselRefObj Vessel { get; set; }
	}

	internal class VesselRefObj
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}

	internal class EditCardRequestObj
	{
		public string Type { get; set; }
		public int? CardId { get; set; }
		public int? LabelId { get; set; }
		public CardMailInfoObj MailInfo { get; set; }
	}

	internal class CloseEditRequestObj
	{
		public string Action { get; set; }
		public bool CreateVessel { get; set; }
		/// <summary>True when the page lets the window close.</summary>
		public bool AllowClose { get; set; }
	}

	internal class GetCardByIdRequestObj
	{
		public int CardId { get; set; }
	}

	internal class GetInitialCardRequestObj
	{
		public int? VesselId { get; set; }
	}

	// ===== Tonnage =====
	internal class TonnageEditObj
	{
		public int? Id { get; set; }
		public string VesselName { get; set; } = string.Empty;
		public int Dwt { get; set; }
		public int? Built { get; set; }
		public List<LanvaNo.Web.Apps.Area.AreaItemObj> OpenArea { get; set; } = new List<LanvaNo.Web.Apps.Area.AreaItemObj>();
		public System.DateTime? OpenDateStart { get; set; }
		public System.DateTime? OpenDateEnd { get; set; }
		public string Details { get; set; } = string.Empty;
		public int? VesselId { get; set; }
		public string ImoNumber { get; set; }

		/// <summary>
		/// Id, Dwt, Built, VesselId and ImoNumber are copied as they are. Only VesselName and
		/// Details are turned from null into empty strings. Each OpenArea entry is projected with
		/// AreaItemObj.From into a new list, so editing that list does not touch the item's own
		/// collection.
		/// </summary>
		public static TonnageEditObj From(Types.Card.Tonnage.TonnageItem item)
		{
			return new TonnageEditObj
			{
				Id = item.Id,
				VesselName = item.VesselName ?? string.Empty,
				Dwt = item.Dwt,
				Built = item.Built,
				OpenArea = item.OpenArea.Select(LanvaNo.Web.Apps.Area.AreaItemObj.From).ToList(),
				OpenDateStart = CardConversions.ToCardEditDate(item.OpenDateStart),
				OpenDateEnd = CardConversions.ToCardEditDate(item.OpenDateEnd),
				Details = item.Details ?? string.Empty,
				VesselId = item.VesselId,
				ImoNumber = item.ImoNumber
			};
		}

		/// <summary>
		/// Id is never written back, so the target item keeps its own identity whatever the page
		/// sent. Strings are assigned as received, so an empty string produced by From stays empty
		/// rather than turning back into null. OpenArea is replaced with the collection built by
		/// ToObservableAreas instead of being edited in place.
		/// </summary>
		public void ApplyTo(Types.Card.Tonnage.TonnageItem item)
		{
			item.VesselName = VesselName;
			item.Dwt = Dwt;
			item.Built = Built;
			item.OpenArea = CardConversions.ToObservableAreas(OpenArea);
			item.OpenDateStart = OpenDateStart;
			item.OpenDateEnd = OpenDateEnd;
			item.Details = Details;
			item.VesselId = VesselId;
			item.ImoNumber = ImoNumber;
		}
	}

	// ===== Cargo =====
	internal class CargoEditObj
	{
		public int? Id { get; set; }
		public string CargoName { get; set; } = string.Empty;
		public int QuantityMin { get; set; }
		public int QuantityMax { get; set; }
		public List<LanvaNo.Web.Apps.Area.AreaItemObj> LoadingPort { get; set; } = new List<LanvaNo.Web.Apps.Area.AreaItemObj>();
		public List<LanvaNo.Web.Apps.Area.AreaItemObj> DischargingPort { get; set; } = new List<LanvaNo.Web.Apps.Area.AreaItemObj>();
		public System.DateTime? LayDay { get; set; }
		public System.DateTime? CancelDay { get; set; }
		public string Details { get; set; } = string.Empty;

		/// <summary>
		/// Follows the same rules as TonnageEditObj.From: only CargoName and Details default to
		/// empty. Both port lists are projected separately, in their original order.
		/// </summary>
		public static CargoEditObj From(Types.Card.Cargo.CargoItem item)
		{
			return new CargoEditObj
			{
				Id = item.Id,
				CargoName = item.CargoName ?? string.Empty,
				QuantityMin = item.QuantityMin,
				QuantityMax = item.QuantityMax,
				LoadingPort = item.LoadingPort.Select(LanvaNo.Web.Apps.Area.AreaItemObj.From).ToList(),
				DischargingPort = item.DischargingPort.Select(LanvaNo.Web.Apps.Area.AreaItemObj.From).ToList(),
				LayDay = CardConversions.ToCardEditDate(item.LayDay),
				CancelDay = CardConversions.ToCardEditDate(item.CancelDay),
				Details = item.Details ?? string.Empty
			};
		}

		/// <summary>
		/// Assigns every edited field except Id. Loading and discharging ports are each replaced
		/// with a collection rebuilt from the page's lists.
		/// </summary>
		public void ApplyTo(Types.Card.Cargo.CargoItem item)
		{
			item.CargoName = CargoName;
			item.QuantityMin = QuantityMin;
			item.QuantityMax = QuantityMax;
			item.LoadingPort = CardConversions.ToObservableAreas(LoadingPort);
			item.DischargingPort = CardConversions.ToObservableAreas(DischargingPort);
			item.LayDay = LayDay;
			item.CancelDay = CancelDay;
			item.Details = Details;
		}
	}

	// ===== TC =====
	internal class TcEditObj
	{
		public int? Id { get; set; }
		public string Account { get; set; } = string.Empty;
		public int QuantityMin { get; set; }
		public int QuantityMax { get; set; }
		public List<LanvaNo.Web.Apps.Area.AreaItemObj> DeliveryArea { get; set; } = new List<LanvaNo.Web.Apps.Area.AreaItemObj>();
		public List<LanvaNo.Web.Apps.Area.AreaItemObj> RedeliveryArea { get; set; } = new List<LanvaNo.Web.Apps.Area.AreaItemObj>();
		public System.DateTime? LayDay { get; set; }
		public System.DateTime? CancelDay { get; set; }
		public int DurationMin { get; set; }
		public int DurationMax { get; set; }
		public string Details { get; set; } = string.Empty;

		/// <summary>
		/// Account and Details default to empty when null. Quantity and duration bounds are copied
		/// without checking that the minimum is no greater than the maximum.
		/// </summary>
		public static TcEditObj From(Types.Card.Tc.TcItem item)
		{
			return new TcEditObj
			{
				Id = item.Id,
				Account = item.Account ?? string.Empty,
				QuantityMin = item.QuantityMin,
				QuantityMax = item.QuantityMax,
				DeliveryArea = item.DeliveryArea.Select(LanvaNo.Web.Apps.Area.AreaItemObj.From).ToList(),
				RedeliveryArea = item.RedeliveryArea.Select(LanvaNo.Web.Apps.Area.AreaItemObj.From).ToList(),
				LayDay = CardConversions.ToCardEditDate(item.LayDay),
				CancelDay = CardConversions.ToCardEditDate(item.CancelDay),
				DurationMin = item.DurationMin,
				DurationMax = item.DurationMax,
				Details = item.Details ?? string.Empty
			};
		}

		/// <summary>
		/// Like the other ApplyTo methods, this leaves Id untouched and replaces both area
		/// collections rather than merging them.
		/// </summary>
		public void ApplyTo(Types.Card.Tc.TcItem item)
		{
			item.Account = Account;
			item.QuantityMin = QuantityMin;
			item.QuantityMax = QuantityMax;
			item.DeliveryArea = CardConversions.ToObservableAreas(DeliveryArea);
			item.RedeliveryArea = CardConversions.ToObservableAreas(RedeliveryArea);
			item.LayDay = LayDay;
			item.CancelDay = CancelDay;
			item.DurationMin = DurationMin;
			item.DurationMax = DurationMax;
			item.Details = Details;
		}
	}

	// ===== Tonnage 요청 =====
	internal class TonnageSaveRequestObj
	{
		/// <summary>
		/// The page sends the edited card together with an optional label id; both are passed on as
		/// they arrive.
		/// </summary>
		public TonnageEditObj Card { get; set; }
		public int? LabelId { get; set; }
	}

	// ===== Cargo 요청 =====
	internal class CargoSaveRequestObj
	{
		public CargoEditObj Card { get; set; }
		public int? LabelId { get; set; }
	}

	// ===== TC 요청 =====
	internal class TcSaveRequestObj
	{
		public TcEditObj Card { get; set; }
		public int? LabelId { get; set; }
	}
}

internal static partial class CardConversions
{
	/// <summary>
	/// Each AreaItemObj is converted with ToAreaItem, keeping the list order; an empty list yields
	/// an empty collection.
	/// </summary>
	public static ObservableCollection<LanvaNo.Types.Area.AreaItem> ToObservableAreas(List<LanvaNo.Web.Apps.Area.AreaItemObj> areas)
	{
		return areas.Select(area => area.ToAreaItem()).ToObservableCollection();
	}

	/// <summary>
	/// The type is set to RANGE first, then the minimum and maximum are handed to their setters as
	/// given, nulls included.
	/// </summary>
	public static DwtItem CreateDwtItem(int? min, int? max)
	{
		DwtItem dwt = new DwtItem();
		dwt.SetDwtType(DwtType.RANGE);
		dwt.SetDwtMin(min);
		dwt.SetDwtMax(max);
		return dwt;
	}
}
