using Jaldevo.App.Web;
using LanvaNo.ViewModel.Mma;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaNo.Windows.Mma
{
    /// <summary>The AIS card editor's analysis, the card's title on its page, and how it is shown.</summary>
    public partial class MmaCardEditWindow
    {
        private readonly MmaManagerVM mmaHandler;

        /// <summary>The card's title that the page shows.</summary>
        private string CardTitle { get; set; }

        protected override void AddUrlParams(Dictionary<string, string> urlParams) => urlParams["cardTitle"] = CardTitle;

        private bool? OpenAsDialog() => ShowDialog();
    }

    internal static class MmaManagerVMBinding
    {
        /// <summary>Runs the MMA page's request on this analysis.</summary>
        public static Task<ApiResult> BindMethods(this MmaManagerVM viewModel, ApiParams param) => new MmaCardController(viewModel).Run(param);
    }
}
