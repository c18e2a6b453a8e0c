/*
 * WPF control part that exposes its DataContext as a typed view model and its containing window,
 * and declares events that carry mail info and card items to subscribers.
 */
using LanvaNo.Types;
using Jaldevo.App.Controls;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mma;
using System;
using System.Collections.Generic;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
	public partial class MmaManagerControl : BrowserControlBase, IMessageHost
	{
		/// <summary>
		/// A non-null DataContext of another type throws InvalidCastException here; a null
		/// DataContext gives null.
		/// </summary>
		MmaManagerVM ViewModel => (MmaManagerVM)DataContext;
		protected override string ViewName => TypeName;
		/// <summary>
		/// Null while the control is not inside a window.
		/// </summary>
		public Window HostWindow => Window.GetWindow(this);
		public event EventHandler<(CardMailInfo info, ICardItem item)> OnShowMail;
		public event EventHandler<(CardMailInfo info, ICardItem item)> ReplyButtonClicked;
		public event EventHandler<(CardMailInfo info, ICardItem item)> ForwardButtonClicked;
		public event EventHandler<List<ICardItem>> ExportToCsvButtonClicked;
		public event EventHandler<(ICardItem card, CardMailInfo info)> NewCardButtonClicked;
	}
}
