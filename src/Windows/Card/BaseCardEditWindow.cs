/*
 * Builds the web page address for a card editing window and routes API requests from that page to
 * close handling, vessel selection, area and option handlers, or the card service. BuildPageUrl
 * gathers the base query parameters, then lets subclasses add to them through AddUrlParams.
 * ExecuteAsync picks one handler per request. A close request first goes to the ApplyCloseRequest
 * hook, then queues the actual close on the UI dispatcher.
 */
using Jaldevo.App.Web;
using Jaldevo.App.Windows;
using LanvaNo.Types.Card;
using LanvaNo.Web.Apps.Card;
using Jaldevo.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace LanvaNo.Windows.Card
{
    public abstract partial class BaseCardEditWindow : ApiWindowBase
    {
        public CardType CardType => cardType;
        public int CardId => cardId;

        protected override string WindowTitle => CardTitleProvider.GetTitle(this);

        private string BuildPageUrl()
        {
            string url;
            var urlParams = new Dictionary<string, string>();
            // The mapToLocal value is one of two resource strings, picked by whether the current
            // user's license info passes BoolChecker.IsSet.
            urlParams["mapToLocal"] = BoolChecker.IsSet(LicenseInfoProvider.GetLicenseInfo(CurrentUserProvider.GetCurrentUser()))
                ? StringResourceLoader.GetString(21690)
                : StringResourceLoader.GetString(21684);
            urlParams["cardType"] = FileNameSanitizer.Sanitize(CardType.ToString());
            urlParams["mode"] = modeParam;
            // A zero cardId gives an empty parameter, and any other id is formatted with a
            // resource format string.
            urlParams["cardId"] = cardId != 0 ? Formatter.Format(StringResourceLoader.GetString(21815), cardId) : string.Empty;
            urlParams["windowId"] = WindowId;
            // Subclasses run after the base keys are set, so a subclass that writes an existing
            // key replaces the base value.
            AddUrlParams(urlParams);

            url = UrlBuilder.Build(ContextFactory.GetContext(), StringResourceLoader.GetString(21778), ControllerName.Get(this), urlParams);
            // The built address is resolved against a resource string before it is returned.
            return UrlResolver.Resolve(StringResourceLoader.GetString(21767), url);
        }

        /// <summary>
        /// Empty by default, so the base parameters are used unchanged unless a subclass overrides
        /// this.
        /// </summary>
        protected virtual void AddUrlParams(Dictionary<string, string> urlParams) { }

        /// <summary>
        /// Requests are tried in a fixed order: close, vessel selection, area handler, option
        /// handler, then the card service; the first match wins.
        /// </summary>
        public override async Task<ApiResult> ExecuteAsync(ApiParams param)
        {
            ApiResult rslt;

            string op = ParamReader.GetValue(ApiParamsReader.GetParams(param), StringResourceLoader.GetString(23486));
            if (OrdinalStringMatcher.AreEqual(op, StringResourceLoader.GetString(23978)))
            {
                rslt = CloseEditWindow(param);
            }
            else if (OrdinalStringMatcher.AreEqual(op, StringResourceLoader.GetString(23962)))
            {
                rslt = await SelectVessel(param);
            }
            else if (AreaRequestMatcher.CanHandle(areaHandler, param))
            {
                rslt = await AreaHandlerInvoker.HandleAsync(areaHandler, param);
            }
            else if (OptionRequestMatcher.CanHandle(dwtOptionHandler, param))
            {
                rslt = await OptionHandlerInvoker.HandleAsync(dwtOptionHandler, param);
            }
            else
            {
                rslt = await RunCardService(param);
            }

            return rslt;
        }

        private Task<ApiResult> SelectVessel(ApiParams param)
        {
            // The lookup runs synchronously through the dispatcher, and its result is wrapped in
            // an already completed task; with no selected vessel the result is empty.
            return Task.FromResult(DispatcherInvoker.Invoke(new Func<ApiResult>(() =>
            {
                var vessel = SelectedVesselProvider.GetSelectedVessel(this);
                if (vessel == null)
                {
                    return ApiResultFactory.Empty();
                }
                return ApiResultWrapper.Wrap(VesselInfoMapper.ToInfo(vessel));
            }), (DispatcherPriority)ConstantProvider.GetValue(10)));
        }

        private ApiResult CloseEditWindow(ApiParams param)
        {
            CloseEditRequestObj body = RequestBinder.Bind<CloseEditRequestObj>(ApiParamsMapper.GetData(param));
            // Subclass handling of the body runs before the close is queued, while the window is
            // still open.
            ApplyCloseRequest(body);
            // The close is posted rather than done inline, so this method returns its empty result
            // without waiting for it.
            UiDispatcher.Post(() =>
            {
                if (ModalWindowChecker.IsModal(this))
                {
                    // A modal window gets a dialog result that is true only when the request's
                    // action equals a resource string.
                    DialogResultSetter.Set(this, OrdinalStringMatcher.AreEqual(CloseRequestReader.GetAction(body), StringResourceLoader.GetString(23542)));
                }
                else
                {
                    WindowCloser.Close(this);
                }
            });
            return ApiResultFactory.Empty();
        }

        internal virtual void ApplyCloseRequest(CloseEditRequestObj body)
        { }

    }
}
