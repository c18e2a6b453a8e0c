/*
 * Serves card searches for TC, tonnage and cargo records, and maps label nodes and vessel items
 * into display objects. RunClosure.HandleSearch checks access, reads one request parameter, and
 * then either returns one of two results computed at once or returns a task from a further call on
 * the owning CardApiHandlers. Each search handler holds a request and its owner. Its Search method
 * starts a state machine that binds the request, builds a search option from six request values
 * plus optional mail info, awaits the search, and turns the returned page into a
 * CardSearchResultObj with its paging totals, wrapped as an ApiResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.ViewModel;

public partial class CardApiHandlers {
    /// <summary>
    /// Builds the display object for one label node; the last field is produced through an instance
    /// call on this handler, so mapping needs a live CardApiHandlers.
    /// </summary>
    private LanvaNo.Web.Apps.Card.LabelNodeObj MapLabelNode(LanvaNo.Types.Card.CardLabelNode labelNodeInfo) {
        // The object comes from SelfInstanceHolder274. It is then passed to three further
        // delegates in turn, each time together with a value computed from labelNodeInfo.
        LanvaNo.Web.Apps.Card.LabelNodeObj labelNodeObj = SelfInstanceHolder274.Invoke();
        SelfInstanceHolder276.Invoke(labelNodeObj, SelfInstanceHolder275.Invoke(labelNodeInfo));
        SelfInstanceHolder278.Invoke(labelNodeObj, SelfInstanceHolder277.Invoke(labelNodeInfo));
        // Of the three values, only the one from SelfInstanceHolder280 depends on the handler as
        // well as on the node; it receives this as its first argument.
        SelfInstanceHolder281.Invoke(labelNodeObj, SelfInstanceHolder280.Invoke(this, SelfInstanceHolder279.Invoke(labelNodeInfo)));
        return labelNodeObj;
    }

    /// <summary>
    /// Serializable, but its only fields are static, and static fields are not part of an
    /// instance's serialized state.
    /// </summary>
    [Serializable]
    internal sealed class VesselItemMapper {
        /// <summary>
        /// One shared mapper instance is created when the type is first used and reused for every
        /// vessel item conversion.
        /// </summary>
        public static readonly CardApiHandlers.VesselItemMapper Instance = SelfInstanceHolder282.Invoke();

        public static Func<LanvaNo.Types.Vessel.VesselItem, LanvaNo.Web.Apps.Card.VesselItemObj> VesselItemConverter;

        public VesselItemMapper() {
        }

        /// <summary>
        /// Copies seven values from the vessel item into a new display object; each conversion
        /// returns a fresh object, so callers may change it freely.
        /// </summary>
        internal LanvaNo.Web.Apps.Card.VesselItemObj MapVesselItem(LanvaNo.Types.Vessel.VesselItem vesselItem) {
            // Each line feeds one value from vesselItem, through the even-numbered delegate, to
            // the odd-numbered one together with the target, from 284→285 to 296→297.
            LanvaNo.Web.Apps.Card.VesselItemObj vesselItemObj = SelfInstanceHolder283.Invoke();
            SelfInstanceHolder285.Invoke(vesselItemObj, SelfInstanceHolder284.Invoke(vesselItem));
            SelfInstanceHolder287.Invoke(vesselItemObj, SelfInstanceHolder286.Invoke(vesselItem));
            SelfInstanceHolder289.Invoke(vesselItemObj, SelfInstanceHolder288.Invoke(vesselItem));
            SelfInstanceHolder291.Invoke(vesselItemObj, SelfInstanceHolder290.Invoke(vesselItem));
            SelfInstanceHolder293.Invoke(vesselItemObj, SelfInstanceHolder292.Invoke(vesselItem));
            SelfInstanceHolder295.Invoke(vesselItemObj, SelfInstanceHolder294.Invoke(vesselItem));
            SelfInstanceHolder297.Invoke(vesselItemObj, SelfInstanceHolder296.Invoke(vesselItem));
            return vesselItemObj;
        }
    }

    /// <summary>
    /// Request and Owner must both be set before SearchTcAsync is called: the first MoveNext reads
    /// Request to bind it and Owner to reach the search, before anything is awaited.
    /// </summary>
    internal sealed class TcSearchHandler {
        public Jaldevo.App.Web.ApiParams Request;

        public CardApiHandlers Owner;

        public TcSearchHandler() {
        }

        [AsyncStateMachine(typeof(CardApiHandlers.TcSearchHandler.TcSearchStateMachine))]
        internal Task<Jaldevo.App.Web.ApiResult> SearchTcAsync() {
            // The machine is a struct held in this local. Builder.Start runs MoveNext
            // synchronously up to the first await that has not finished, so request binding
            // happens inside this call. Builder.Task is returned whether or not the search has
            // finished, and a binding failure surfaces through that task rather than as a thrown
            // exception.
            CardApiHandlers.TcSearchHandler.TcSearchStateMachine stateMachine = default;
            stateMachine.Builder = AsyncTaskMethodBuilder<Jaldevo.App.Web.ApiResult>.Create();
            stateMachine.Owner = this;
            stateMachine.State = -1;
            stateMachine.Builder.Start<CardApiHandlers.TcSearchHandler.TcSearchStateMachine>(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct TcSearchStateMachine : IAsyncStateMachine {
            public int State;

            public AsyncTaskMethodBuilder<Jaldevo.App.Web.ApiResult> Builder;

            public CardApiHandlers.TcSearchHandler Owner;

            /// <summary>
            /// Holds the pending awaiter only between suspension and resumption, that is while
            /// State is 0; otherwise it is default.
            /// </summary>
            private TaskAwaiter<SearchPage<TcRecord>> Awaiter;

            void IAsyncStateMachine.MoveNext() {
                int num = this.State;
                // Owner is the TcSearchHandler. Its own Owner is the CardApiHandlers to which
                // SelfInstanceHolder250 is applied before the search call.
                TcSearchHandler obj = this.Owner;
                Jaldevo.App.Web.ApiResult result;
                try {
                    bool flag = num != 0;
                    TaskAwaiter<SearchPage<TcRecord>> awaiter;
                    // State -1 means first entry, so the request is bound and the search started;
                    // State 0 means resumption after the awaited search completed.
                    if (flag) {
                        // The request parameters are mapped and bound into a CardSearchRequestObj.
                        // Each of six values taken from it (SelfInstanceHolder298 and 300 to 304)
                        // is then passed, together with the new option, to its own delegate.
                        LanvaNo.Web.Apps.Card.CardSearchRequestObj cardSearchRequestObj = RequestBinder.Bind<LanvaNo.Web.Apps.Card.CardSearchRequestObj>(ApiParamsMapper.Map(obj.Request));
                        LanvaNo.Types.Card.Tc.TcSearchOption tcSearchOption = SingletonHolder120.Invoke();
                        SelfInstanceHolder299.Invoke(tcSearchOption, SelfInstanceHolder298.Invoke(cardSearchRequestObj));
                        SingletonHolder121.Invoke(tcSearchOption, SelfInstanceHolder300.Invoke(cardSearchRequestObj));
                        SingletonHolder124.Invoke(tcSearchOption, SelfInstanceHolder301.Invoke(cardSearchRequestObj));
                        SingletonHolder125.Invoke(tcSearchOption, SelfInstanceHolder302.Invoke(cardSearchRequestObj));
                        SingletonHolder126.Invoke(tcSearchOption, SelfInstanceHolder303.Invoke(cardSearchRequestObj));
                        SingletonHolder127.Invoke(tcSearchOption, SelfInstanceHolder304.Invoke(cardSearchRequestObj));
                        // The tonnage and cargo handlers use the same readers, 298 to 306, so a
                        // change to one of them affects all three searches.
                        LanvaNo.Web.Apps.Card.CardMailInfoObj cardMailInfoObj = SelfInstanceHolder305.Invoke(cardSearchRequestObj);
                        LanvaNo.Types.Card.CardMailInfo cardMailInfo = ((cardMailInfoObj != null) ? SelfInstanceHolder306.Invoke(cardMailInfoObj) : null);
                        // The mail info is optional: a request without one passes null to the
                        // search rather than failing on conversion.
                        awaiter = SelfInstanceHolder307.Invoke(SelfInstanceHolder250.Invoke(obj.Owner), tcSearchOption, cardMailInfo).GetAwaiter();
                        // When SelfInstanceHolder308 returns false for the awaiter, the machine
                        // suspends. When it returns true, control goes straight on to GetResult in
                        // the same pass, with no suspension.
                        bool flag2 = !SelfInstanceHolder308.Invoke(ref awaiter);
                        if (flag2) {
                            // State and Awaiter must be stored before AwaitUnsafeOnCompleted,
                            // because the continuation may run MoveNext on another thread before
                            // that call returns.
                            this.State = 0;
                            this.Awaiter = awaiter;
                            // Suspends here when the search has not finished; the struct is boxed
                            // by the builder and MoveNext is called again with State 0, which
                            // skips the request binding and option building.
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<SearchPage<TcRecord>>, CardApiHandlers.TcSearchHandler.TcSearchStateMachine>(ref awaiter, ref this);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        // Clearing the stored awaiter and resetting State to -1 before GetResult
                        // keeps the machine from holding the finished task and from resuming
                        // twice.
                        this.Awaiter = default;
                        this.State = -1;
                    }
                    // GetResult rethrows any fault from the search, which the catch below turns
                    // into a faulted task instead of an escaping exception.
                    SearchPage<TcRecord> result2 = awaiter.GetResult();
                    LanvaNo.Web.Apps.Card.CardSearchResultObj<LanvaNo.Web.Apps.Card.TcCardObj> cardSearchResultObj = SelfInstanceHolder309.Invoke();
                    // Every record in the page's DataArray is converted, so an empty page yields
                    // an empty list rather than null.
                    List<LanvaNo.Web.Apps.Card.TcCardObj> list = Enumerable.ToList<LanvaNo.Web.Apps.Card.TcCardObj>(Enumerable.Select<TcRecord, LanvaNo.Web.Apps.Card.TcCardObj>(result2.DataArray, new Func<TcRecord, LanvaNo.Web.Apps.Card.TcCardObj>(LanvaNo.Web.Apps.Card.TcCardObj.From)));
                    SelfInstanceHolder311.Invoke(cardSearchResultObj, list);
                    // Paging totals are copied from the search page unchanged, so the client sees
                    // the same TotalCount, TotalPage and PageSize the search computed.
                    SelfInstanceHolder313.Invoke(cardSearchResultObj, result2.TotalCount);
                    SelfInstanceHolder315.Invoke(cardSearchResultObj, result2.TotalPage);
                    SelfInstanceHolder317.Invoke(cardSearchResultObj, result2.PageSize);
                    // Wrap runs inside the try, so a failure there also faults the task. SetResult
                    // is reached only after the whole try block has succeeded.
                    result = ApiResultWrapper.Wrap(cardSearchResultObj);
                } catch (Exception exception) {
                    // State -2 marks the machine as finished; it is set on both the failure and
                    // success paths so no later MoveNext runs the body again.
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult(result);
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
                // Hands the boxed copy of the machine to the builder, so later continuations run
                // on that heap copy and not on the original stack copy.
                this.Builder.SetStateMachine(stateMachine);
            }
        }
    }

    /// <summary>
    /// Same flow as TcSearchHandler. It differs in binding a TonnageSearchRequestObj, filling the
    /// option through its own delegates 319 to 324, and passing one more request value to the
    /// search.
    /// </summary>
    internal sealed class TonnageSearchHandler {
        public Jaldevo.App.Web.ApiParams Request;

        public CardApiHandlers Owner;

        public TonnageSearchHandler() {
        }

        [AsyncStateMachine(typeof(CardApiHandlers.TonnageSearchHandler.TonnageSearchStateMachine))]
        internal Task<Jaldevo.App.Web.ApiResult> SearchTonnageAsync() {
            // Starts the machine the same way SearchTcAsync does: the first MoveNext runs inside
            // Builder.Start, and the returned task completes when the tonnage search and its
            // conversion finish or fail.
            CardApiHandlers.TonnageSearchHandler.TonnageSearchStateMachine stateMachine = default;
            stateMachine.Builder = AsyncTaskMethodBuilder<Jaldevo.App.Web.ApiResult>.Create();
            stateMachine.Owner = this;
            stateMachine.State = -1;
            stateMachine.Builder.Start<CardApiHandlers.TonnageSearchHandler.TonnageSearchStateMachine>(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct TonnageSearchStateMachine : IAsyncStateMachine {
            public int State;

            public AsyncTaskMethodBuilder<Jaldevo.App.Web.ApiResult> Builder;

            public CardApiHandlers.TonnageSearchHandler Owner;

            private TaskAwaiter<SearchPage<TonnageRecord>> Awaiter;

            void IAsyncStateMachine.MoveNext() {
                int num = this.State;
                TonnageSearchHandler obj = this.Owner;
                Jaldevo.App.Web.ApiResult result;
                try {
                    bool flag = num != 0;
                    TaskAwaiter<SearchPage<TonnageRecord>> awaiter;
                    if (flag) {
                        // Binds to TonnageSearchRequestObj, yet the readers SelfInstanceHolder298
                        // and 300 to 305 are the same ones the TC and cargo handlers apply to
                        // CardSearchRequestObj, so they must accept both request types.
                        LanvaNo.Web.Apps.Card.TonnageSearchRequestObj tonnageSearchRequestObj = RequestBinder.Bind<LanvaNo.Web.Apps.Card.TonnageSearchRequestObj>(ApiParamsMapper.Map(obj.Request));
                        // The option comes from SelfInstanceHolder318, and each of the six request
                        // values goes to its own delegate, 319 to 324.
                        LanvaNo.Types.Card.Tonnage.TonnageSearchOption tonnageSearchOption = SelfInstanceHolder318.Invoke();
                        SelfInstanceHolder319.Invoke(tonnageSearchOption, SelfInstanceHolder298.Invoke(tonnageSearchRequestObj));
                        SelfInstanceHolder320.Invoke(tonnageSearchOption, SelfInstanceHolder300.Invoke(tonnageSearchRequestObj));
                        SelfInstanceHolder321.Invoke(tonnageSearchOption, SelfInstanceHolder301.Invoke(tonnageSearchRequestObj));
                        SelfInstanceHolder322.Invoke(tonnageSearchOption, SelfInstanceHolder302.Invoke(tonnageSearchRequestObj));
                        SelfInstanceHolder323.Invoke(tonnageSearchOption, SelfInstanceHolder303.Invoke(tonnageSearchRequestObj));
                        SelfInstanceHolder324.Invoke(tonnageSearchOption, SelfInstanceHolder304.Invoke(tonnageSearchRequestObj));
                        LanvaNo.Web.Apps.Card.CardMailInfoObj cardMailInfoObj = SelfInstanceHolder305.Invoke(tonnageSearchRequestObj);
                        LanvaNo.Types.Card.CardMailInfo cardMailInfo = ((cardMailInfoObj != null) ? SelfInstanceHolder306.Invoke(cardMailInfoObj) : null);
                        // The extra argument read from the tonnage request is passed between the
                        // options and the mail info, so its position must match the search call's
                        // parameters.
                        awaiter = SelfInstanceHolder326.Invoke(SelfInstanceHolder250.Invoke(obj.Owner), tonnageSearchOption, SelfInstanceHolder325.Invoke(tonnageSearchRequestObj), cardMailInfo).GetAwaiter();
                        // SelfInstanceHolder327 decides whether the machine must suspend, as
                        // SelfInstanceHolder308 does for TC.
                        bool flag2 = !SelfInstanceHolder327.Invoke(ref awaiter);
                        if (flag2) {
                            // State 0 sends the next MoveNext to the else branch, which restores
                            // this awaiter and skips the binding and the option building.
                            this.State = 0;
                            this.Awaiter = awaiter;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<SearchPage<TonnageRecord>>, CardApiHandlers.TonnageSearchHandler.TonnageSearchStateMachine>(ref awaiter, ref this);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        // Because Awaiter is cleared before GetResult, it is already default even
                        // when the search failed and the catch completes the task.
                        this.Awaiter = default;
                        this.State = -1;
                    }
                    // Returns the tonnage page, or rethrows the search's exception into the catch
                    // below.
                    SearchPage<TonnageRecord> result2 = awaiter.GetResult();
                    LanvaNo.Web.Apps.Card.CardSearchResultObj<LanvaNo.Web.Apps.Card.TonnageCardObj> cardSearchResultObj = SelfInstanceHolder328.Invoke();
                    // Records map through TonnageCardObj.From in page order, and
                    // SelfInstanceHolder330 places the list in the result.
                    List<LanvaNo.Web.Apps.Card.TonnageCardObj> list = Enumerable.ToList<LanvaNo.Web.Apps.Card.TonnageCardObj>(Enumerable.Select<TonnageRecord, LanvaNo.Web.Apps.Card.TonnageCardObj>(result2.DataArray, new Func<TonnageRecord, LanvaNo.Web.Apps.Card.TonnageCardObj>(LanvaNo.Web.Apps.Card.TonnageCardObj.From)));
                    SelfInstanceHolder330.Invoke(cardSearchResultObj, list);
                    // The totals go to the result in the order TotalCount, TotalPage, PageSize,
                    // through SelfInstanceHolder332, 334 and 336.
                    SelfInstanceHolder332.Invoke(cardSearchResultObj, result2.TotalCount);
                    SelfInstanceHolder334.Invoke(cardSearchResultObj, result2.TotalPage);
                    SelfInstanceHolder336.Invoke(cardSearchResultObj, result2.PageSize);
                    result = ApiResultWrapper.Wrap(cardSearchResultObj);
                } catch (Exception exception) {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult(result);
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
                this.Builder.SetStateMachine(stateMachine);
            }
        }
    }

    /// <summary>
    /// Same flow as the TC handler over CardSearchRequestObj, but its option is built by
    /// CargoSearchOptionFactory and the named writers B to F instead of holder delegates.
    /// </summary>
    internal sealed class CargoSearchHandler {
        public Jaldevo.App.Web.ApiParams Request;

        public CardApiHandlers Owner;

        public CargoSearchHandler() {
        }

        [AsyncStateMachine(typeof(CardApiHandlers.CargoSearchHandler.CargoSearchStateMachine))]
        internal Task<Jaldevo.App.Web.ApiResult> SearchCargoAsync() {
            CardApiHandlers.CargoSearchHandler.CargoSearchStateMachine stateMachine = default;
            stateMachine.Builder = AsyncTaskMethodBuilder<Jaldevo.App.Web.ApiResult>.Create();
            stateMachine.Owner = this;
            stateMachine.State = -1;
            stateMachine.Builder.Start<CardApiHandlers.CargoSearchHandler.CargoSearchStateMachine>(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct CargoSearchStateMachine : IAsyncStateMachine {
            public int State;

            public AsyncTaskMethodBuilder<Jaldevo.App.Web.ApiResult> Builder;

            public CardApiHandlers.CargoSearchHandler Owner;

            private TaskAwaiter<SearchPage<CargoRecord>> Awaiter;

            void IAsyncStateMachine.MoveNext() {
                int num = this.State;
                CargoSearchHandler obj = this.Owner;
                Jaldevo.App.Web.ApiResult result;
                try {
                    bool flag = num != 0;
                    TaskAwaiter<SearchPage<CargoRecord>> awaiter;
                    if (flag) {
                        LanvaNo.Web.Apps.Card.CardSearchRequestObj cardSearchRequestObj = RequestBinder.Bind<LanvaNo.Web.Apps.Card.CardSearchRequestObj>(ApiParamsMapper.Map(obj.Request));
                        // The first request value still goes through SelfInstanceHolder337; the
                        // next five go through CargoSearchOptionWriterB to F, in that order.
                        LanvaNo.Types.Card.Cargo.CargoSearchOption cargoSearchOption = CargoSearchOptionFactory.Create();
                        SelfInstanceHolder337.Invoke(cargoSearchOption, SelfInstanceHolder298.Invoke(cardSearchRequestObj));
                        CargoSearchOptionWriterB.Write(cargoSearchOption, SelfInstanceHolder300.Invoke(cardSearchRequestObj));
                        CargoSearchOptionWriterC.Write(cargoSearchOption, SelfInstanceHolder301.Invoke(cardSearchRequestObj));
                        CargoSearchOptionWriterD.Write(cargoSearchOption, SelfInstanceHolder302.Invoke(cardSearchRequestObj));
                        CargoSearchOptionWriterE.Write(cargoSearchOption, SelfInstanceHolder303.Invoke(cardSearchRequestObj));
                        CargoSearchOptionWriterF.Write(cargoSearchOption, SelfInstanceHolder304.Invoke(cardSearchRequestObj));
                        LanvaNo.Web.Apps.Card.CardMailInfoObj cardMailInfoObj = SelfInstanceHolder305.Invoke(cardSearchRequestObj);
                        // When the request carries no mail info, the search gets null, because
                        // SelfInstanceHolder306 is applied only when mail info is present.
                        LanvaNo.Types.Card.CardMailInfo cardMailInfo = ((cardMailInfoObj != null) ? SelfInstanceHolder306.Invoke(cardMailInfoObj) : null);
                        // The cargo search takes three arguments, one fewer than the tonnage
                        // search. SelfInstanceHolder250 is applied to the CardApiHandlers owner,
                        // as in the other two handlers.
                        awaiter = SelfInstanceHolder338.Invoke(SelfInstanceHolder250.Invoke(obj.Owner), cargoSearchOption, cardMailInfo).GetAwaiter();
                        bool flag2 = !SelfInstanceHolder339.Invoke(ref awaiter);
                        if (flag2) {
                            this.State = 0;
                            this.Awaiter = awaiter;
                            this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<SearchPage<CargoRecord>>, CardApiHandlers.CargoSearchHandler.CargoSearchStateMachine>(ref awaiter, ref this);
                            return;
                        }
                    } else {
                        awaiter = this.Awaiter;
                        this.Awaiter = default;
                        this.State = -1;
                    }
                    SearchPage<CargoRecord> result2 = awaiter.GetResult();
                    LanvaNo.Web.Apps.Card.CardSearchResultObj<LanvaNo.Web.Apps.Card.CargoCardObj> cardSearchResultObj = SelfInstanceHolder340.Invoke();
                    // Each CargoRecord maps through CargoCardObj.From, so an empty page gives an
                    // empty list with the page's totals still copied.
                    List<LanvaNo.Web.Apps.Card.CargoCardObj> list = Enumerable.ToList<LanvaNo.Web.Apps.Card.CargoCardObj>(Enumerable.Select<CargoRecord, LanvaNo.Web.Apps.Card.CargoCardObj>(result2.DataArray, new Func<CargoRecord, LanvaNo.Web.Apps.Card.CargoCardObj>(LanvaNo.Web.Apps.Card.CargoCardObj.From)));
                    SelfInstanceHolder342.Invoke(cardSearchResultObj, list);
                    SelfInstanceHolder344.Invoke(cardSearchResultObj, result2.TotalCount);
                    SelfInstanceHolder346.Invoke(cardSearchResultObj, result2.TotalPage);
                    SelfInstanceHolder348.Invoke(cardSearchResultObj, result2.PageSize);
                    // Wrapping inside the try means its failure faults the task instead of
                    // escaping from MoveNext.
                    result = ApiResultWrapper.Wrap(cardSearchResultObj);
                } catch (Exception exception) {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult(result);
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
                this.Builder.SetStateMachine(stateMachine);
            }
        }
    }

    /// <summary>
    /// Both fields must be set before HandleSearch runs: Request is read for the parameter and
    /// given to the general path, and Owner is passed to every branch.
    /// </summary>
    internal sealed class RunClosure {
        public Jaldevo.App.Web.ApiParams Request;

        public CardApiHandlers Owner;

        public RunClosure() {
        }

        /// <summary>
        /// The access check runs first, so a request that fails it throws before any parameter is
        /// read or search is chosen.
        /// </summary>
        internal Task<Jaldevo.App.Web.ApiResult> HandleSearch() {
            // HandleSearch is not async, so a failed check throws straight to the caller at call
            // time instead of returning a faulted task.
            bool allowed = AccessChecker2.Check(ConfigValueReader.Read(ViewModelLocator.Get()));
            if (!allowed) {
                throw ExceptionFactory6.Create();
            }

            // The chosen search path comes from one named request parameter; the first matching
            // value wins, checked in the order below.
            string scheduler = ParamReader.GetValue(ApiParamsReader.Read(this.Request), StringResourceLoader.GetString(12252));
            string text = scheduler;

            // The value from StringResourceLoader id 12202 is tried first. On a match,
            // SelfInstanceHolder349 runs before HandleSearch returns.
            if (OrdinalStringMatcher.Matches(text, StringResourceLoader.GetString(12202))) {
                // These two paths finish synchronously, so their results are wrapped in completed
                // tasks to keep one Task-returning signature.
                return Task.FromResult<Jaldevo.App.Web.ApiResult>(SelfInstanceHolder349.Invoke(this.Owner));
            }

            // This value is checked only when the first one did not match.
            if (OrdinalStringMatcher.Matches(text, StringResourceLoader.GetString(11718))) {
                return Task.FromResult<Jaldevo.App.Web.ApiResult>(SelfInstanceHolder350.Invoke(this.Owner));
            }

            // Any value that matches neither case falls through to the general request path, whose
            // task is returned as is rather than wrapped with FromResult.
            SelfInstanceHolder351.Invoke(this.Owner);
            return SelfInstanceHolder352.Invoke(this.Owner, this.Request);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct CardRequestStateMachine : IAsyncStateMachine {
        public int State;

        public AsyncTaskMethodBuilder<Jaldevo.App.Web.ApiResult> Builder;

        /// <summary>
        /// Holds the request directly, whereas the search machines read it through their handler's
        /// Request field.
        /// </summary>
        public Jaldevo.App.Web.ApiParams Parameters;

        /// <summary>
        /// The CardApiHandlers itself, not a per-request handler object as in the three search
        /// machines.
        /// </summary>
        public CardApiHandlers Owner;

        /// <summary>
        /// A non-generic TaskAwaiter: the task it waits on produces no value, unlike the SearchPage
        /// awaiters of the search machines.
        /// </summary>
        private TaskAwaiter Awaiter;
    }
}
