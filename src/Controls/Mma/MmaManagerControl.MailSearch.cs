/*
 * Queries mail search info using the account, card, AIS and area filters, shows the data in a tab
 * or an alert on failure, then messages the host and reloads cards.
 */
using System;
using System.Threading.Tasks;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : BrowserControlBase, IMessageHost
    {
        private async Task MmaSearchProc()
        {
            var r = await Web.API.Mma.GetMailSearchInfo(mailAccount, cardFilter, aisFilter, userArea);

            if (r.Success == false)
            {
                ShowAlert(Res.ALERT_QUERY_FAILED);
            }
            else
            {
                showTab(r.Data, new Exception(r.Message));
            }

            // These three messages and the reload follow both outcomes of the query.
            SendMessage("toggle", null);
            SendMessage(StringResourceLoader.GetString(60052), null);
            SendMessage(StringResourceLoader.GetString(60039), null);

            await ReloadCardsAsync();
        }
    }
}
