/*
 * Runs the card API handlers as explicit IAsyncStateMachine structs. Each one binds the incoming
 * ApiParams into a typed request object, calls a card manager or save method on the owning
 * CardApiHandlers, and completes its builder with an ApiResult or card item. Every MoveNext
 * follows the same cycle. When the task is not yet done, it stores the awaiter, sets State to that
 * awaiter's slot and returns after AwaitUnsafeOnCompleted. On resume, it clears the awaiter and
 * sets State to -1 before reading the result. Failures from binding, lookups or the awaited task
 * go to Builder.SetException instead of being thrown, and State ends at -2 on both paths.
 */
using Jaldevo.App.Web;
using LanvaNo.Card.Records.Cargo;
using LanvaNo.Card.Records.Tc;
using LanvaNo.Card.Records.Tonnage;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Card;
using LanvaNo.Web.Apps.Card;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public partial class CardApiHandlers
{
	private partial struct CardRequestStateMachine : IAsyncStateMachine
	{
		/// <summary>
		/// Only State 0 resumes; any other value starts a new request by binding Parameters, so the
		/// first run must begin with State not equal to 0.
		/// </summary>
		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			CardApiHandlers owner = Owner;
			ApiResult result;
			try
			{
				TaskAwaiter pending;
				if (state != 0)
				{
					LabelCardsRequestObj translateRequestObj = RequestBinder.Bind<LabelCardsRequestObj>(ApiParamsMapper.Map(Parameters));
					CardManagerVM cardManager = owner.GetCardManager();
					CardType cardType = owner.GetCardType(translateRequestObj.CardType);
					int? inDate = translateRequestObj.InDate;
					// inDate.Value throws InvalidOperationException when the bound InDate is null;
					// the catch below turns that into a faulted task.
					pending = cardManager.GetLabelCards(cardType, inDate.Value, translateRequestObj.InCodes).GetAwaiter();
					if (!pending.IsCompleted)
					{
						// State and Awaiter are set before AwaitUnsafeOnCompleted because the
						// builder copies this struct when it first suspends, so fields written
						// after the call would not be seen by the resumed run.
						State = 0;
						Awaiter = pending;
						Builder.AwaitUnsafeOnCompleted(ref pending, ref this);
						return;
					}
				}
				else
				{
					pending = Awaiter;
					// Resetting the stored awaiter drops the machine's reference to the finished
					// task.
					Awaiter = default(TaskAwaiter);
					State = -1;
				}
				// GetResult rethrows a fault or cancellation of the awaited task; the task yields
				// no value, so the response is an empty ApiResult.
				pending.GetResult();
				result = new ApiResult();
			}
			catch (Exception exception)
			{
				// -2 marks the machine finished before the builder's task is completed, on both
				// the failure and success exits.
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		/// <summary>
		/// Forwards the boxed machine to the builder, which keeps it for later resumptions.
		/// </summary>
		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Binds a CardIdsRequestObj, passes its Iinos and InCodes to GetCardIds, awaits that void task
	/// and answers with an empty ApiResult.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct CardIdsStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<ApiResult> Builder;

		public ApiParams Parameters;

		public CardApiHandlers Owner;

		/// <summary>
		/// Holds a pending awaiter only while State is 0; it is default otherwise.
		/// </summary>
		private TaskAwaiter awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			CardApiHandlers owner = Owner;
			ApiResult result;
			try
			{
				TaskAwaiter pending;
				if (state != 0)
				{
					CardIdsRequestObj translateRequestObj = RequestBinder.Bind<CardIdsRequestObj>(ApiParamsMapper.Map(Parameters));
					CardType cardType = owner.GetCardType(translateRequestObj.CardType);
					// GetCardManager and GetCardType run synchronously before the await, so their
					// failures fault the task just as a failed GetCardIds does.
					pending = owner.GetCardManager().GetCardIds(cardType, translateRequestObj.Iinos, translateRequestObj.InCodes).GetAwaiter();
					if (!pending.IsCompleted)
					{
						State = 0;
						awaiter = pending;
						Builder.AwaitUnsafeOnCompleted(ref pending, ref this);
						return;
					}
				}
				else
				{
					pending = awaiter;
					awaiter = default(TaskAwaiter);
					State = -1;
				}
				pending.GetResult();
				result = new ApiResult();
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Binds a CargoSaveRequestObj and saves it through SaveCargoBy, returning the resulting
	/// CargoRecord wrapped in an ApiResult.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct CargoSaveStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<ApiResult> Builder;

		public ApiParams Parameters;

		public CardApiHandlers Owner;

		private TaskAwaiter<CargoRecord> awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			CardApiHandlers owner = Owner;
			ApiResult result;
			try
			{
				TaskAwaiter<CargoRecord> pending;
				if (state != 0)
				{
					CargoSaveRequestObj translateRequestObj = RequestBinder.Bind<CargoSaveRequestObj>(ApiParamsMapper.Map(Parameters));
					// Passes the request's own Iino and no mail info. CreateCardState calls the
					// same method with a null identifier and a MailInfo.
					pending = owner.SaveCargoBy(translateRequestObj, translateRequestObj.Iino, null).GetAwaiter();
					if (!pending.IsCompleted)
					{
						State = 0;
						awaiter = pending;
						Builder.AwaitUnsafeOnCompleted(ref pending, ref this);
						return;
					}
				}
				else
				{
					pending = awaiter;
					awaiter = default(TaskAwaiter<CargoRecord>);
					State = -1;
				}
				// The saved record is read only after the await, so a failed save never produces
				// an ApiResult.
				result = new ApiResult(pending.GetResult());
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Looks up a label through GetLabelIino and answers with a LabelNodeObj that pairs the
	/// returned number with the requested InCode.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct CreateLabelStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<ApiResult> Builder;

		public ApiParams Parameters;

		public CardApiHandlers Owner;

		/// <summary>
		/// The bound request is a field rather than a local because InCode is still needed after
		/// the await, and locals do not survive a suspension.
		/// </summary>
		private LabelRequestObj Request;

		private TaskAwaiter<int> awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			CardApiHandlers owner = Owner;
			ApiResult result;
			try
			{
				TaskAwaiter<int> pending;
				if (state != 0)
				{
					Request = RequestBinder.Bind<LabelRequestObj>(ApiParamsMapper.Map(Parameters));
					CardType cardType = owner.GetCardType(Request.CardType);
					pending = owner.GetCardManager().GetLabelIino(cardType, Request.InCode, Request.InDate).GetAwaiter();
					if (!pending.IsCompleted)
					{
						State = 0;
						awaiter = pending;
						Builder.AwaitUnsafeOnCompleted(ref pending, ref this);
						return;
					}
				}
				else
				{
					pending = awaiter;
					awaiter = default(TaskAwaiter<int>);
					State = -1;
				}
				// The awaited int becomes AreaNo. For example, a result of 7 for a request with
				// InCode "A1" yields a node with AreaNo 7 and InCode "A1".
				int areaNo = pending.GetResult();
				LabelNodeObj labelNode = new LabelNodeObj();
				labelNode.AreaNo = areaNo;
				labelNode.InCode = Request.InCode;
				result = new ApiResult(labelNode);
			}
			catch (Exception exception)
			{
				State = -2;
				// Request is cleared on both exits so the finished machine does not keep the bound
				// request alive.
				Request = null;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Request = null;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Despite its name, saves a Tc record through SaveTcBy with the request's Iino and returns
	/// that record; it builds no list.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct GetTcCardListStateMachine : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<ApiResult> Builder;

		public ApiParams Parameters;

		public CardApiHandlers Owner;

		private TaskAwaiter<TcRecord> awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			CardApiHandlers owner = Owner;
			ApiResult result;
			try
			{
				TaskAwaiter<TcRecord> pending;
				if (state != 0)
				{
					TcSaveRequestObj translateRequestObj = RequestBinder.Bind<TcSaveRequestObj>(ApiParamsMapper.Map(Parameters));
					pending = owner.SaveTcBy(translateRequestObj, translateRequestObj.Iino, null).GetAwaiter();
					if (!pending.IsCompleted)
					{
						State = 0;
						awaiter = pending;
						Builder.AwaitUnsafeOnCompleted(ref pending, ref this);
						return;
					}
				}
				else
				{
					pending = awaiter;
					awaiter = default(TaskAwaiter<TcRecord>);
					State = -1;
				}
				// The TcRecord from the save is wrapped directly as the response payload.
				result = new ApiResult(pending.GetResult());
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Saves a tonnage record through SaveTonnageBy with the request's Iino and no mail info, and
	/// returns the saved TonnageRecord in an ApiResult.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct PrintCardsState : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<ApiResult> Builder;

		public ApiParams Parameters;

		public CardApiHandlers Owner;

		private TaskAwaiter<TonnageRecord> awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			CardApiHandlers owner = Owner;
			ApiResult result;
			try
			{
				TaskAwaiter<TonnageRecord> pending;
				if (state != 0)
				{
					TonnageSaveRequestObj translateRequestObj = RequestBinder.Bind<TonnageSaveRequestObj>(ApiParamsMapper.Map(Parameters));
					pending = owner.SaveTonnageBy(translateRequestObj, translateRequestObj.Iino, null).GetAwaiter();
					if (!pending.IsCompleted)
					{
						State = 0;
						awaiter = pending;
						Builder.AwaitUnsafeOnCompleted(ref pending, ref this);
						return;
					}
				}
				else
				{
					pending = awaiter;
					awaiter = default(TaskAwaiter<TonnageRecord>);
					State = -1;
				}
				result = new ApiResult(pending.GetResult());
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	/// <summary>
	/// Creates a card of the given CardType by choosing one of three save paths, and completes with
	/// the saved record as an ICardItem rather than an ApiResult.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct CreateCardState : IAsyncStateMachine
	{
		public int State;

		public AsyncTaskMethodBuilder<ICardItem> Builder;

		public CardApiHandlers Owner;

		public CardType CardType;

		public ApiParams Parameters;

		public CardMailInfo MailInfo;

		/// <summary>
		/// Each save returns a different record type, so each path has its own awaiter field; State
		/// 0, 1 or 2 says which one holds the pending save.
		/// </summary>
		private TaskAwaiter<TonnageRecord> tonnageAwaiter;

		private TaskAwaiter<CargoRecord> cargoAwaiter;

		private TaskAwaiter<TcRecord> tcAwaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int state = State;
			CardApiHandlers owner = Owner;
			ICardItem result;
			try
			{
				TaskAwaiter<TonnageRecord> tonnage;
				TaskAwaiter<CargoRecord> cargo;
				TaskAwaiter<TcRecord> tc;
				// Cases 0 to 2 resume the matching save; any other State, including the initial
				// one, starts a new create.
				switch (state)
				{
				case 0:
					tonnage = tonnageAwaiter;
					tonnageAwaiter = default(TaskAwaiter<TonnageRecord>);
					State = -1;
					result = tonnage.GetResult();
					break;
				case 1:
					cargo = cargoAwaiter;
					cargoAwaiter = default(TaskAwaiter<CargoRecord>);
					State = -1;
					result = cargo.GetResult();
					break;
				case 2:
					tc = tcAwaiter;
					tcAwaiter = default(TaskAwaiter<TcRecord>);
					State = -1;
					result = tc.GetResult();
					break;
				default:
					// EnsureViewModel runs once, on the first pass only, before any request is
					// bound; resumed runs skip it.
					owner.EnsureViewModel();
					// Only Tonnage and Cargo are matched explicitly; every other CardType value
					// takes the Tc path.
					if (CardType == CardType.Tonnage)
					{
						TonnageSaveRequestObj translateIi = RequestBinder.Bind<TonnageSaveRequestObj>(ApiParamsMapper.Map(Parameters));
						// A null identifier together with MailInfo is what separates this create
						// call from the tonnage save handler, which passes Iino and null.
						tonnage = owner.SaveTonnageBy(translateIi, null, MailInfo).GetAwaiter();
						if (!tonnage.IsCompleted)
						{
							State = 0;
							tonnageAwaiter = tonnage;
							Builder.AwaitUnsafeOnCompleted(ref tonnage, ref this);
							return;
						}
						result = tonnage.GetResult();
					}
					else if (CardType == CardType.Cargo)
					{
						CargoSaveRequestObj translateHsc = RequestBinder.Bind<CargoSaveRequestObj>(ApiParamsMapper.Map(Parameters));
						cargo = owner.SaveCargoBy(translateHsc, null, MailInfo).GetAwaiter();
						if (!cargo.IsCompleted)
						{
							State = 1;
							cargoAwaiter = cargo;
							Builder.AwaitUnsafeOnCompleted(ref cargo, ref this);
							return;
						}
						result = cargo.GetResult();
					}
					else
					{
						TcSaveRequestObj translateTi = RequestBinder.Bind<TcSaveRequestObj>(ApiParamsMapper.Map(Parameters));
						tc = owner.SaveTcBy(translateTi, null, MailInfo).GetAwaiter();
						if (!tc.IsCompleted)
						{
							State = 2;
							tcAwaiter = tc;
							Builder.AwaitUnsafeOnCompleted(ref tc, ref this);
							return;
						}
						result = tc.GetResult();
					}
					break;
				}
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct CardIdsStateMachine2 : IAsyncStateMachine
	{
		/// <summary>
		/// Its fields follow the CardIdsStateMachine layout: builder, request parameters, owner and
		/// a single void awaiter.
		/// </summary>
		public int State;

		public AsyncTaskMethodBuilder<ApiResult> Builder;

		public ApiParams Parameters;

		public CardApiHandlers Owner;

		private TaskAwaiter awaiter;
	}
}
