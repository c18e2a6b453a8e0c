/*
 * User control that exposes its window through IHostWindowService and raises mail and card events;
 * its view model is read from a shared default source.
 */
using LanvaNo.Helpers;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mma;
using System;
using System.Collections.Generic;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
	public class MmaManagerControl : UserControlBase, IHostWindowService
	{
		private MmaManagerVM ViewModel
		{
			get
			{
				// Yields null when the default object is not an MmaManagerVM.
				return IViewModelSource.Default.Object as MmaManagerVM;
			}
		}

		protected override string AccessCode
		{
			get
			{
				return "CM055";
			}
		}

		public Window HostWindow
		{
			get
			{
				return base.Window;
			}
		}

		public event EventHandler<ValueTuple<CardMailInfo, ICardItem>> OnShowMail;

		public event EventHandler<ValueTuple<CardMailInfo, ICardItem>> ReplyButtonClicked;

		public event EventHandler<ValueTuple<CardMailInfo, ICardItem>> ForwardButtonClicked;

		public event EventHandler<List<ICardItem>> ExportToCsvButtonClicked;

		/// <summary>
		/// Tuple order here is card first, then mail, unlike the events above.
		/// </summary>
		public event EventHandler<ValueTuple<ICardItem, CardMailInfo>> NewCardButtonClicked;
	}
}
