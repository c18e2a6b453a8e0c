using Jaldevo.App.Web;
using System.Threading.Tasks;

namespace Jaldevo.App.Controls
{
    /// <summary>What the MMA tab calls of its base: its view's name and the entry of the page's requests.</summary>
    public abstract partial class BrowserControlBase
    {
        /// <summary>The name of the control's type.</summary>
        protected string TypeName => GetType().Name;

        /// <summary>The control's view, which its page is named by.</summary>
        protected virtual string ViewName => ControlKey;

        /// <summary>Answers a request of the page, as the control's own requests go.</summary>
        public virtual Task<ApiResult> ExecuteApiRequest(ApiParams param) => DispatchAsync(param);
    }
}
