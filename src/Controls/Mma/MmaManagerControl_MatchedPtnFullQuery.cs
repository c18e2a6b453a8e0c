/*
 * Handles a full-query request. It binds the parameter string to a matched-data request and
 * prepares the distance MamdProgram window for the request's selected cards. It then finds the
 * requested cargo and loads pattern query data for that cargo and those cards into the window.
 */
using Jaldevo.App.Web;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Windows.Mma;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl
    {
        protected async Task<ApiResult> ShowFullQuery(string param)
        {
            var request = RequestBinder.ExecuteApiRequest<MmaRankingMatchedDataRequestObj>(new ApiParams(param));

            var parent = Window.GetWindow(this);
            MamdProgram program = MamdProgram.GetDistanceProgram();

            // Window setup comes before the cargo lookup, so a failed setup skips both the lookup
            // and the load.
            if (MamdProgram.InitializeMamdWindow(program, parent) == false)
            {
                return new ApiResult();
            }

            if (MamdProgram.ActivateMamdWindow(program, parent, request.SelectedCards.ToList()) == false)
            {
                return new ApiResult();
            }

            // CargoId is converted to int before the lookup. A null result shows an alert and ends
            // the handler.
            var cargo = this.GetViewModel().FindCargoItem(Convert.ToInt32(request.CargoId));

            if (cargo == null)
            {
                ShowAlert(StringResourceLoader.GetString(60189));
                return new ApiResult();
            }

            // Each selected card is passed as a (CardId, Seq) pair.
            var ptnQueryData = await this.GetViewModel().LoadMamdData(cargo, request.SelectedCards.Select(key => (key.CardId, key.Seq)));

            MamdWindowCommand.ShowMamd(program, ptnQueryData);

            return new ApiResult();
        }
    }
}
