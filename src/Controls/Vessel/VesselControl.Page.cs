using System;
using System.Threading.Tasks;
using Jaldevo.App.Web;

namespace LanvaNo.Controls.Vessel
{
    /// <summary>The vessel control's page and the handlers that answer its requests.</summary>
    public partial class VesselControl
    {
        private readonly VesselApiController vesselHandler = new VesselApiController();

        private readonly EmailRequestHandler emailHandler = new EmailRequestHandler();

        /// <summary>The ship id of the tonnage card that the chosen vessel is for; empty for none.</summary>
        public string CardShipId { get; set; } = string.Empty;

        protected override string PageUrl => BuildPageUrl();
    }

    /// <summary>
    /// Hands the vessel page's mail requests (a vessel sent as mail) to the mail layer, which
    /// registers its handler here; while none is registered, no request is the mail layer's.
    /// </summary>
    public sealed class EmailRequestHandler
    {
        public static Func<ApiParams, bool> Accepts { get; set; }

        public static Func<ApiParams, Task<ApiResult>> Handler { get; set; }

        public bool CanHandle(ApiParams param) => Accepts?.Invoke(param) == true && Handler != null;

        public Task<ApiResult> HandleAsync(ApiParams param) => Handler(param);
    }
}
