/*
 * Lets the user merge a tonnage card item with a vessel record in a web page. The page calls
 * GetInitialData to get both records in one shared JSON shape. It then sends a request whose
 * action ends in ".close.ok". If that request's Action is "overwrite", the merged fields are
 * copied onto a clone of the card. OpenAsDialog returns that clone, and returns null otherwise.
 * The nested classes turn speed and consumption data into plain objects and back.
 */
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Types.Card.Tonnage;
using Jaldevo.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Windows.Mma;

using Vessel = Jaldevo.Types.Vessel;

public partial class TonnageCardToVesselWindow : ApiWindowBase
{
	protected override string WindowKey => "tonnageToVessel";

	private string BuildPageUrl()
	{
		var serverBaseUrl = WebViewApi.GetBaseUrl();
		var appPath = "/mma/tonnage-to-vessel";
		var appQuery = WindowUrl;
		var queryParams = new Dictionary<string, string> { };
		queryParams.Add(QueryParam.THEME_KEY, LanvaNoHost.IsDarkMode ? QueryParam.THEME_DARK : QueryParam.THEME_LIGHT);
		var pageUrl = WebViewWindowDescriptor.BuildAppUrl(serverBaseUrl, appPath, appQuery, queryParams);
		return WebViewWindowDescriptor.BuildPageUrl(WebViewWindowDescriptor.WindowTemplateUrl, pageUrl);
	}

	/// <summary>
	/// The caller's tonnageItem is not changed; any merge is written to a clone.
	/// </summary>
	public static TonnageItem OpenAsDialog(Vessel vessel, TonnageItem tonnageItem, WindowPosition windowPosition)
	{
		var window = new TonnageCardToVesselWindow
		{
			originTonnageItem = tonnageItem,
			originVessel = vessel,
			windowPosition = windowPosition
		};
		var dialogResult = window.ShowDialog();

		// ShowDialog returns bool?, so both false and null give a null result.
		return dialogResult == true ? window.result : null;
	}

	public override Task<ApiResult> InvokeApi(ApiParams param)
	{
		var command = param.Action;

		// Checked in order: an exact GetInitialData match, then any action ending in ".close.ok",
		// such as "x.close.ok". Anything else, null included, throws NotSupportedException.
		return command switch
		{
			var cmd when cmd == BrMmaTonnageToVessel.Request.GetInitialData => Task.FromResult(GetInitialData()),
			var cmd when cmd != null && cmd.EndsWith(".close.ok") => Task.FromResult(CloseOverwrite(param)),
			_ => throw new NotSupportedException(command)
		};
	}

	private ApiResult GetInitialData()
	{
		// Both originTonnageItem and originVessel must be set, because From reads their members
		// directly.
		var result = new InitialDataObj
		{
			Card = VesselDataObj.From(originTonnageItem),
			Vessel = VesselDataObj.From(originVessel)
		};

		return result.ToApiResult();
	}

	private ApiResult CloseOverwrite(ApiParams param)
	{
		var requestObj = JsonParse<CloseOverwriteRequestObj>(param.Body);
		// Only the exact value "overwrite" counts. Any other value leaves result as it was and
		// gives DialogResult false.
		var isOverwrite = requestObj.Action == "overwrite";

		if (isOverwrite)
		{
			// result is assigned before DialogResult closes the window, so OpenAsDialog can read
			// it once ShowDialog returns.
			result = BuildResult(requestObj.Result);
		}

		Dispatcher.Invoke(() =>
		{
			if (IsWindowOpen(this))
			{
				DialogResult = isOverwrite;
			}
			else
			{
				Close();
			}
		});

		return ApiResult.Success();
	}

	private TonnageItem BuildResult(VesselDataObj merged)
	{
		// The clone keeps every field the merge does not cover; only the listed fields are
		// replaced.
		var result = (TonnageItem)originTonnageItem.Clone();

		result.VesselName = merged.VesselName;
		result.Dwt = merged.Dwt;
		result.Built = merged.Built;
		// Each conversion builds a new speed or consumption object from the page's data.
		result.FullSpeed = merged.FullSpeed.ToSpeed();
		result.FullBunkerConsumption = merged.FullBunkerConsumption.ToConsumptionData();
		result.EcoSpeed = merged.EcoSpeed.ToSpeed();
		result.EcoBunkerConsumption = merged.EcoBunkerConsumption.ToConsumptionData();

		return result;
	}

	// ========================================-

	private class InitialDataObj
	{
		public VesselDataObj Card { get; set; }
		public VesselDataObj Vessel { get; set; }
	}

	/// <summary>
	/// The card item and the vessel are both mapped to this one shape, so the page can compare them
	/// field by field.
	/// </summary>
	private class VesselDataObj
	{
		public string VesselName { get; set; }
		public int Dwt { get; set; }
		public int? Built { get; set; }
		public SpeedObj FullSpeed { get; set; }
		public SpeedObj EcoSpeed { get; set; }
		public ConsumptionObj FullBunkerConsumption { get; set; }
		public ConsumptionObj EcoBunkerConsumption { get; set; }

		public static VesselDataObj From(TonnageItem cardItem)
		{
			return new VesselDataObj
			{
				VesselName = cardItem.VesselName,
				Dwt = cardItem.Dwt,
				Built = cardItem.Built,
				FullSpeed = SpeedObj.From(cardItem.FullSpeed),
				EcoSpeed = SpeedObj.From(cardItem.EcoSpeed),
				FullBunkerConsumption = ConsumptionObj.From(cardItem.FullBunkerConsumption),
				EcoBunkerConsumption = ConsumptionObj.From(cardItem.EcoBunkerConsumption),
			};
		}

		public static VesselDataObj From(Vessel vessel)
		{
			return new VesselDataObj
			{
				VesselName = vessel.VesselName,
				Dwt = (int)vessel.Dwt,
				Built = vessel.Built,
				FullSpeed = SpeedObj.From(vessel.FullSpeed),
				EcoSpeed = SpeedObj.From(vessel.EcoSpeed),
				FullBunkerConsumption = ConsumptionObj.From(vessel.FullBunkerConsumption),
				EcoBunkerConsumption = ConsumptionObj.From(vessel.EcoBunkerConsumption),
			};
		}
	}

	private class SpeedObj
	{
		public string Name { get; set; }
		public double Ballast { get; set; }
		public double Laden { get; set; }

		public static SpeedObj From(VesselDataSpeed speed)
		{
			return new SpeedObj { Name = speed.Name, Ballast = speed.Ballast, Laden = speed.Laden };
		}

		public VesselDataSpeed ToSpeed()
		{
			return new VesselDataSpeed { Name = Name, Ballast = Ballast, Laden = Laden };
		}
	}

	private class ConsumptionObj
	{
		/// <summary>
		/// Main and Sub each hold a normal and an ECA list. ToConsumptionData splits them back into
		/// the four fields that From read.
		/// </summary>
		public ConsumptionGroupObj Main { get; set; }
		public ConsumptionGroupObj Sub { get; set; }

		public static ConsumptionObj From(VesselDataConsumptionData consumption)
		{
			// Flattens NormalMain and EcaMain into Main, and NormalSub and EcaSub into Sub.
			return new ConsumptionObj
			{
				Main = ConsumptionGroupObj.From(consumption.NormalMain, consumption.EcaMain),
				Sub = ConsumptionGroupObj.From(consumption.NormalSub, consumption.EcaSub)
			};
		}

		public VesselDataConsumptionData ToConsumptionData()
		{
			return new VesselDataConsumptionData
			{
				NormalMain = Main.ToNormalConsumption(),
				EcaMain = Main.ToEcaConsumption(),
				NormalSub = Sub.ToNormalConsumption(),
				EcaSub = Sub.ToEcaConsumption(),
			};
		}
	}

	private class ConsumptionGroupObj
	{
		public List<ConsumptionItemObj> Normal { get; set; }
		public List<ConsumptionItemObj> Eca { get; set; }

		public static ConsumptionGroupObj From(VesselDataConsumption normal, VesselDataConsumption eca)
		{
			return new ConsumptionGroupObj
			{
				Normal = normal.Items.Select(ConsumptionItemObj.From).ToList(),
				Eca = eca.Items.Select(ConsumptionItemObj.From).ToList(),
			};
		}

		public VesselDataConsumption ToNormalConsumption()
		{
			return ConvertConsumption(Normal);
		}

		public VesselDataConsumption ToEcaConsumption()
		{
			return ConvertConsumption(Eca);
		}

		private static VesselDataConsumption ConvertConsumption(List<ConsumptionItemObj> items)
		{
			return new VesselDataConsumption
			{
				Items = new ObservableCollection<VesselDataConsumptionItem>(
					items.Select(item => item.ToConsumptionItem())
				),
			};
		}
	}

	private class ConsumptionItemObj
	{
		public string BunkerName { get; set; }
		public double Ballast { get; set; }
		public double Laden { get; set; }
		public double Sea { get; set; }
		public double Idle { get; set; }
		public double Work { get; set; }

		public static ConsumptionItemObj From(VesselDataConsumptionItem item)
		{
			return new ConsumptionItemObj
			{
				BunkerName = item.BunkerName,
				Ballast = item.Ballast,
				Laden = item.Laden,
				Sea = item.Sea,
				Idle = item.Idle,
				Work = item.Work
			};
		}

		public VesselDataConsumptionItem ToConsumptionItem()
		{
			return new VesselDataConsumptionItem
			{
				BunkerName = BunkerName,
				Ballast = Ballast,
				Laden = Laden,
				Sea = Sea,
				Idle = Idle,
				Work = Work,
			};
		}
	}

	private class CloseOverwriteRequestObj
	{
		public string Action { get; set; }
		/// <summary>
		/// Read only when Action is "overwrite"; otherwise it is ignored.
		/// </summary>
		public VesselDataObj Result { get; set; }
	}
}
