/*
 * A WPF search bar that edits a bound collection of mail filters: free-text tokens, toggle
 * buttons, a label button and a start/end date range with preset shortcuts. When the bound
 * collection is replaced or changes, the control moves its CollectionChanged subscription and
 * redraws the editors from it. Button, key and date handlers write back into that same collection
 * and raise Search. The isChanging flag is shared by all of these paths, so the control's own
 * edits to Filters do not trigger a redraw while they are in progress.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using Jaldevo.App;
using LanvaNo.Converters.Mail;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModels.Mail;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LanvaNo.Controls.Mail
{
	public partial class MailFilterListEdit : UserControl
	{
		/// <summary>
		/// One suggestion entry per filter type, built once in the constructor. It stays null in
		/// design mode because construction skips that step there.
		/// </summary>
		private readonly ObservableCollection<MailFilter> itemsSource;

		/// <summary>
		/// Reentrancy guard. While it is set, FilterCollectionChanged and the date and button
		/// handlers return at once, so an edit made by one handler is not handled again by another.
		/// </summary>
		private bool isChanging;

		public static readonly DependencyProperty FiltersProperty;

		public static readonly DependencyProperty EditingKeywordProperty;

		public static readonly DependencyProperty AutoSearchProperty;

		public static readonly DependencyProperty AutoSearchDefaultDateShortcutProperty;

		public static readonly DependencyProperty ShowSubFolderSearchCheckBoxProperty;

		public static readonly DependencyProperty IsSubFolderSearchProperty;

		public static readonly DependencyProperty HasCardsButtonVisibleProperty;

		public static readonly DependencyProperty HasMemoButtonVisibleProperty;

		public static readonly DependencyProperty HasCommentButtonVisibleProperty;

		public static readonly DependencyProperty StarredButtonVisibleProperty;

		public static readonly DependencyProperty ReadButtonVisibleProperty;

		public static readonly DependencyProperty LabelButtonVisibleProperty;

		public static readonly DependencyProperty CalendarButtonVisibleProperty;

		/// <summary>
		/// Raised with either the routed event args or EventArgs.Empty, depending on which handler
		/// fires it, so subscribers should not rely on the args.
		/// </summary>
		public event EventHandler? Search;

		public ObservableCollection<MailFilter>? Filters
		{
			get
			{
				return (ObservableCollection<MailFilter>)GetValue(FiltersProperty);
			}
			set
			{
				SetValue(FiltersProperty, value);
			}
		}

		public string? EditingKeyword
		{
			get
			{
				return (string)GetValue(EditingKeywordProperty);
			}
			set
			{
				SetValue(EditingKeywordProperty, value);
			}
		}

		public bool AutoSearch
		{
			get
			{
				return (bool)GetValue(AutoSearchProperty);
			}
			set
			{
				SetValue(AutoSearchProperty, value);
			}
		}

		public SearchDateShortcut? AutoSearchDefaultDateShortcut
		{
			get
			{
				return(SearchDateShortcut?)GetValue(AutoSearchDefaultDateShortcutProperty);
			}
			set
			{
				SetValue(AutoSearchDefaultDateShortcutProperty, value);
			}
		}

		public bool ShowSubFolderSearchCheckBox
		{
			get
			{
				return (bool)GetValue(ShowSubFolderSearchCheckBoxProperty);
			}
			set
			{
				SetValue(ShowSubFolderSearchCheckBoxProperty, value);
			}
		}

		public bool IsSubFolderSearch
		{
			get
			{
				return (bool)GetValue(IsSubFolderSearchProperty);
			}
			set
			{
				SetValue(IsSubFolderSearchProperty, value);
			}
		}

		public bool HasCardsButtonVisible
		{
			get
			{
				return (bool)GetValue(HasCardsButtonVisibleProperty);
			}
			set
			{
				SetValue(HasCardsButtonVisibleProperty, value);
			}
		}

		public bool HasMemoButtonVisible
		{
			get
			{
				return (bool)GetValue(HasMemoButtonVisibleProperty);
			}
			set
			{
				SetValue(HasMemoButtonVisibleProperty, value);
			}
		}

		public bool HasCommentButtonVisible
		{
			get
			{
				return (bool)GetValue(HasCommentButtonVisibleProperty);
			}
			set
			{
				SetValue(HasCommentButtonVisibleProperty, value);
			}
		}

		public bool StarredButtonVisible
		{
			get
			{
				return (bool)GetValue(StarredButtonVisibleProperty);
			}
			set
			{
				SetValue(StarredButtonVisibleProperty, value);
			}
		}

		public bool ReadButtonVisible
		{
			get
			{
				return (bool)GetValue(ReadButtonVisibleProperty);
			}
			set
			{
				SetValue(ReadButtonVisibleProperty, value);
			}
		}

		public bool LabelButtonVisible
		{
			get
			{
				return (bool)GetValue(LabelButtonVisibleProperty);
			}
			set
			{
				SetValue(LabelButtonVisibleProperty, value);
			}
		}

		public bool CalendarButtonVisible
		{
			get
			{
				return (bool)GetValue(CalendarButtonVisibleProperty);
			}
			set
			{
				SetValue(CalendarButtonVisibleProperty, value);
			}
		}

		private static void FiltersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Detaches from the old collection and attaches to the new one, so only the currently
			// bound collection can trigger redraws.
			if (d is MailFilterListEdit { } mailFilterListEdit)
			{
				mailFilterListEdit.UpdateFilters(e.OldValue as ObservableCollection<MailFilter>, e.NewValue as ObservableCollection<MailFilter>);
			}
		}

		public MailFilterListEdit()
		{
			InitializeComponent();
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				DataContext = base.DataContext;
				// Two filter types are left out of the suggestion list. Every other value of the
				// enum becomes one suggestion.
				MailFilterType[] array = EnumsExtension.GetValues<MailFilterType>().Where((MailFilterType x) => x != MailFilterType.IncludeTrashAndJunk && x != MailFilterType.IncludeSentItem).ToArray();
				itemsSource = array.Select((MailFilterType t) => new MailFilter { FilterType = t }).ToObservableCollection();
				// The suggestions become the token editor's source list, and NewTokenEditor_KeyUp
				// later stamps the typed text into each of them.
				lueFilter.ItemsSource = itemsSource;
			}
		}

		private void UpdateFilters(ObservableCollection<MailFilter>? oldValue, ObservableCollection<MailFilter>? newValue)
		{
			if (oldValue is not null)
			{
				oldValue.CollectionChanged -= FilterCollectionChanged;
			}
			if (newValue is not null)
			{
				newValue.CollectionChanged += FilterCollectionChanged;
			}
			// The redraw runs even when the new value is null, which clears the editors.
			UpdateFilterEditor();
		}

		private void FilterCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if (isChanging)
			{
				return;
			}
			UpdateFilterEditor();
		}

		/// <summary>
		/// Saves and restores the previous flag instead of clearing it. A call made from inside an
		/// already guarded handler then leaves the guard set for that handler's remaining steps.
		/// </summary>
		private void UpdateFilterEditor()
		{
			bool wasChanging = isChanging;
			isChanging = true;
			try
			{
				UpdateTextFilterEditor();
				UpdateLabelButton();
				UpdateFilterButtons();
				ClearDateEditor();
			}
			finally
			{
				isChanging = wasChanging;
			}
		}

		private void UpdateTextFilterEditor()
		{
			// Only filters flagged SearchTargetFilter appear as tokens. Date and toggle filters
			// are reflected by other controls.
			List<MailFilter>? list = Filters?.Where((MailFilter i) => i.SearchTargetFilter).ToList();
			List<MailFilter>? list2 = list;
			List<object>? editValue;
			// An empty selection becomes null rather than an empty list, so the editor shows no
			// tokens.
			if (list2 == null || !Enumerable.Any(list2))
			{
				editValue = null;
			}
			else
			{
				editValue = list2.Cast<object>().ToList();
			}
			lueFilter.EditValue = editValue;
		}

		private void UpdateLabelButton()
		{
			MailFilter? labelFilter = Filters?.FirstOrDefault((MailFilter f) => f.FilterType == MailFilterType.Label);
			// The caution image is the default. It stays when there is no Label filter, or when
			// the keyword matches no label Id in the label list.
			btnLabel.Content = LabelImageConverter.Caution;
			if (labelFilter != null)
			{
				MailLabel? mailLabel = MailLabelViewModelLocator.Get.MailLabelList.FirstOrDefault((MailLabel l) => l.Id == labelFilter.Keyword);
				if (mailLabel != null)
				{
					LabelImageConverter labelImageConverter = new LabelImageConverter();
					btnLabel.Content = (ImageSource)labelImageConverter.Convert(mailLabel, typeof(ImageSource), null, null);
				}
			}
		}

		private DateTime? GetFilterDate(MailFilterType filterType)
		{
			// The filter keyword holds the date as a tick count. For example, "abc", an empty
			// keyword or a value beyond DateTime.MaxValue.Ticks all yield null rather than
			// throwing.
			MailFilter? mailFilter = Filters.FirstOrDefault((MailFilter f) => f.FilterType == filterType);
			long result;
			string? text;
			if (mailFilter == null)
			{
				text = null;
			}
			else
			{
				text = mailFilter.Keyword;
			}
			if (long.TryParse(text, out result) && result <= DateTime.MaxValue.Ticks && result >= DateTime.MinValue.Ticks)
			{
				return new DateTime(result);
			}
			return null;
		}

		private DateTime? GetDisplayEndDate()
		{
			// The BeforeTime bound is shown one day earlier, so a stored bound at midnight of day
			// N is displayed as day N-1. Values within four days of DateTime.MinValue give null,
			// so subtracting a day can never go below the minimum.
			if (GetFilterDate(MailFilterType.BeforeTime) is DateTime { } value && !(value < DateTime.MinValue.AddDays(4.0)))
			{
				return value.AddDays(-1.0);
			}
			return null;
		}

		private void ClearDateEditor()
		{
			// Collapsing the date tab and resetting the shortcut to -1 means no preset appears
			// selected after a redraw.
			deStart.EditValue = null;
			gSearchDateTab.Visibility = Visibility.Collapsed;
			deEnd.EditValue = null;
			cbeDateShortcuts.SelectedIndex = -1;
		}

		private void BtnSearch_Click(object sender, RoutedEventArgs e)
		{
			EventHandler? eventHandler = this.Search;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		private void LueFilter_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Key key = e.Key;
			// Enter searches and Tab moves focus. Any other key passes through untouched.
			if (key != Key.Enter)
			{
				if (e.Key == Key.Tab)
				{
					// Tab here and Tab in BtnSearch_KeyDown send focus back and forth between the
					// editor and the search button. Marking the event handled stops normal tab
					// navigation from leaving the control.
					btnSearch.Focus();
					e.Handled = true;
				}
			}
			else
			{
				EventHandler? eventHandler = this.Search;
				if (eventHandler != null)
				{
					eventHandler(this, e);
				}
				// Refreshes the toggle buttons after subscribers have handled Search, because they
				// may have changed Filters.
				UpdateFilterButtons();
				e.Handled = true;
				return;
			}
		}

		private void BtnSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				lueFilter.Focus();
				e.Handled = true;
			}
		}

		private void NewTokenEditor_KeyUp(object sender, KeyEventArgs e)
		{
			// Reacts only when the keyboard focus is inside the editor, so key-ups that belong to
			// other elements are ignored.
			if (sender is ButtonEdit { } buttonEdit && buttonEdit.IsKeyboardFocusWithin)
			{
				string? keyword = buttonEdit.Text;
				EditingKeyword = keyword;
				// Every suggestion carries the same typed keyword, so picking any filter type from
				// the popup applies it to the current text.
				itemsSource.ForEach(delegate(MailFilter i)
				{
					i.Keyword = keyword;
				});
				// Blank text closes the popup. Escape never reopens it, so the user can dismiss
				// suggestions while text remains.
				if (string.IsNullOrWhiteSpace(keyword))
				{
					if (lueFilter.IsPopupOpen)
					{
						lueFilter.ClosePopup();
					}
				}
				else if (e.Key != Key.Escape)
				{
					lueFilter.IsPopupOpen = true;
				}
			}
		}

		private void BtnStarred_Click(object sender, RoutedEventArgs e)
		{
			SetTypeFilter(MailFilterType.HasFlag);
		}

		private void BtnRead_Click(object sender, RoutedEventArgs e)
		{
			// The read button cycles through three states: no HasRead filter, then keyword "true",
			// then "false", then the filter is removed. The guard keeps the Add and Remove calls
			// from redrawing the editor through FilterCollectionChanged.
			if (isChanging)
			{
				return;
			}
			isChanging = true;
			try
			{
				MailFilter? mailFilter = Filters?.FirstOrDefault((MailFilter i) => i.FilterType == MailFilterType.HasRead);
				if (mailFilter != null)
				{
					string? keyword = mailFilter.Keyword;
					if (keyword != null && string.Equals(keyword, "true", StringComparison.Ordinal))
					{
						mailFilter.Keyword = "false";
					}
					else
					{
						Filters?.Remove(mailFilter);
					}
				}
				else
				{
					Filters?.Add(new MailFilter
					{
						FilterType = MailFilterType.HasRead,
						Keyword = "true"
					});
				}
				this.Search?.Invoke(this, EventArgs.Empty);
			}
			finally
			{
				isChanging = false;
			}
			// This runs after the guard is released, so the button refresh sees the final state of
			// Filters.
			UpdateFilterButtons();
		}

		private void BtnHasMemo_Click(object sender, RoutedEventArgs e)
		{
			SetTypeFilter(MailFilterType.HasMemo);
		}

		private void BtnHasComment_Click(object sender, RoutedEventArgs e)
		{
			SetTypeFilter(MailFilterType.HasComment);
		}

		private void BtnHasCards_Click(object sender, RoutedEventArgs e)
		{
			SetTypeFilter(MailFilterType.HasCards);
		}

		private void BbiNone_ItemClick(object sender, ItemClickEventArgs e)
		{
			// Shares the generic label handler so that choosing "none" follows the same path as
			// choosing any label.
			LabelButton_ItemClick(sender, e);
		}

		private void DeStart_EditValueChanged(object sender, EditValueChangedEventArgs e)
		{
			if (isChanging)
			{
				return;
			}
			isChanging = true;
			try
			{
				// The guard also stops CbeDateShortcuts_SelectedIndexChanged from reacting when
				// SelectDateShortcut changes the combo box just below.
				UpdateStartDateFilter(e.NewValue);
				// Editing a date by hand always marks the preset combo box as Custom.
				SelectDateShortcut(SearchDateShortcut.Custom);
				EventHandler? eventHandler = this.Search;
				if (eventHandler != null)
				{
					eventHandler(this, EventArgs.Empty);
				}
			}
			finally
			{
				isChanging = false;
			}
		}

		private void DeEnd_EditValueChanged(object sender, EditValueChangedEventArgs e)
		{
			if (isChanging)
			{
				return;
			}
			isChanging = true;
			try
			{
				UpdateEndDateFilter(e.NewValue);
				SelectDateShortcut(SearchDateShortcut.Custom);
				EventHandler? eventHandler = this.Search;
				if (eventHandler != null)
				{
					eventHandler(this, EventArgs.Empty);
				}
			}
			finally
			{
				isChanging = false;
			}
		}

		private void CbeDateShortcuts_SelectedIndexChanged(object sender, RoutedEventArgs e)
		{
			if (isChanging)
			{
				return;
			}
			isChanging = true;
			try
			{
				// Only items tagged with a SearchDateShortcut act. Any other selection leaves the
				// filters alone and raises no Search.
				if (cbeDateShortcuts.SelectedItem is ComboBoxEditItem { } comboBoxEditItem && comboBoxEditItem.Tag is SearchDateShortcut shortcut)
				{
					SetDateShortcut(shortcut);
					this.Search?.Invoke(this, EventArgs.Empty);
				}
			}
			finally
			{
				isChanging = false;
			}
		}

		private void BtnCollapseSearchDateTab_Click(object sender, RoutedEventArgs e)
		{
			if (isChanging)
			{
				return;
			}
			isChanging = true;
			try
			{
				// The check happens before SetDateShortcut(null), so Search is raised only when a
				// date filter actually existed beforehand.
				bool num = Filters.Any((MailFilter f) => f.SearchDateFilter);
				SetDateShortcut(null);
				if (num)
				{
					this.Search?.Invoke(this, EventArgs.Empty);
				}
			}
			finally
			{
				isChanging = false;
			}
		}

		private void BbiSearchDatePopup_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (isChanging)
			{
				return;
			}
			isChanging = true;
			try
			{
				if (sender is BarButtonItem { } barButtonItem && barButtonItem.Tag is SearchDateShortcut shortcut)
				{
					SetDateShortcut(shortcut);
					// Search is raised only when deStart holds a value after the shortcut has been
					// applied.
					if (deStart.EditValue != null)
					{
						EventHandler? eventHandler = this.Search;
						if (eventHandler != null)
						{
							eventHandler(this, EventArgs.Empty);
						}
					}
				}
			}
			finally
			{
				isChanging = false;
			}
		}

		private void SelectDateShortcut(SearchDateShortcut shortcut)
		{
			// If no item's Tag equals the shortcut, FirstOrDefault returns null and the combo box
			// ends up with no selection.
			cbeDateShortcuts.SelectedItem = Enumerable.OfType<ComboBoxEditItem>((IEnumerable)cbeDateShortcuts.Items).FirstOrDefault(delegate(ComboBoxEditItem item)
			{
				if (item.Tag is SearchDateShortcut searchDateShortcut)
				{
					return searchDateShortcut == shortcut;
				}
				return false;
			});
		}

		private DateTime? GetShortcutStartDate(SearchDateShortcut shortcut)
		{
			// Presets count back from App.ServerNow. AddMonths clamps to the end of a shorter
			// month, so the 31st minus one month lands on that month's last day. All gives no
			// start bound, and Custom reuses whatever deStart already holds.
			return shortcut switch
			{
				SearchDateShortcut.All => null, 
				SearchDateShortcut.Week => App.ServerNow.AddDays(-7.0), 
				SearchDateShortcut.TwoWeeks => App.ServerNow.AddDays(-14.0), 
				SearchDateShortcut.Month => App.ServerNow.AddMonths(-1), 
				SearchDateShortcut.ThreeMonths => App.ServerNow.AddMonths(-3), 
				SearchDateShortcut.SixMonths => App.ServerNow.AddMonths(-6), 
				SearchDateShortcut.Year => App.ServerNow.AddYears(-1), 
				SearchDateShortcut.Custom => deStart.EditValue as DateTime?, 
				_ => throw new InvalidOperationException("Unexpected shortcut value."), 
			};
		}

		/// <summary>
		/// Turns the token editor's values into filters. MailFilter tokens that are target filters
		/// are added through Clone() rather than by reference, and non-blank strings become All
		/// filters. Other values are dropped.
		/// </summary>
		internal static List<MailFilter> ToFilterList(List<object> values)
		{
			List<MailFilter> list = new List<MailFilter>();
			foreach (object value in values)
			{
				MailFilter? newFilter = null;
				if (value is MailFilter mailFilter && mailFilter.SearchTargetFilter)
				{
					newFilter = (MailFilter)mailFilter.Clone();
				}
				else if (value is string text && !string.IsNullOrWhiteSpace(text))
				{
					newFilter = new MailFilter
					{
						FilterType = MailFilterType.All,
						Keyword = text
					};
				}
				MailFilter? existingFilter = list.FirstOrDefault((MailFilter f) => f.FilterType == newFilter?.FilterType);
				if (existingFilter != null)
				{
					// Two keyword filters of the same type are merged into one, their keywords
					// kept as separate words, so typing "a" then "b" as free text yields a single
					// All filter with keyword "a b" (each word is searched). When the value is
					// neither a target filter nor non-blank text, newFilter stays null; a match only
					// happens if a list entry has a null FilterType, which an enum property cannot have.
					existingFilter.Keyword = existingFilter.Keyword + " " + newFilter!.Keyword;
				}
				else if (newFilter != null)
				{
					list.Add(newFilter);
				}
			}
			return list;
		}

		private void UpdateAutoSearchDateShortcut()
		{
			// While the date tab is collapsed, a lone text filter applies the default preset.
			// While it is open, a lone date filter with no text clears the dates.
			if (gSearchDateTab.Visibility == Visibility.Collapsed)
			{
				if (Filters.Count == 1 && Filters[0].SearchTargetFilter)
				{
					SetDateShortcut(AutoSearchDefaultDateShortcut.Value);
				}
			}
			else if (Filters.Count == 1 && Filters[0].SearchDateFilter)
			{
				SetDateShortcut(null);
			}
		}

		static MailFilterListEdit()
		{
			// Filters is the only property given a change callback. The others are plain values
			// read by the control or its bindings.
			FiltersProperty = DependencyProperty.Register("Filters", typeof(ObservableCollection<MailFilter>), typeof(MailFilterListEdit), new PropertyMetadata(FiltersChanged));
			EditingKeywordProperty = DependencyProperty.Register("EditingKeyword", typeof(string), typeof(MailFilterListEdit));
			AutoSearchProperty = DependencyProperty.Register("AutoSearch", typeof(bool), typeof(MailFilterListEdit));
			AutoSearchDefaultDateShortcutProperty = DependencyProperty.Register("AutoSearchDefaultDateShortcut", typeof(SearchDateShortcut?), typeof(MailFilterListEdit));
			// All of the visibility flags registered from here on default to true. AutoSearch and
			// IsSubFolderSearch default to false, and AutoSearchDefaultDateShortcut defaults to
			// null.
			ShowSubFolderSearchCheckBoxProperty = DependencyProperty.Register("ShowSubFolderSearchCheckBox", typeof(bool), typeof(MailFilterListEdit), new PropertyMetadata(true));
			IsSubFolderSearchProperty = DependencyProperty.Register("IsSubFolderSearch", typeof(bool), typeof(MailFilterListEdit));
			HasCardsButtonVisibleProperty = DependencyProperty.Register("HasCardsButtonVisible", typeof(bool), typeof(MailFilterListEdit), new PropertyMetadata(true));
			HasMemoButtonVisibleProperty = DependencyProperty.Register("HasMemoButtonVisible", typeof(bool), typeof(MailFilterListEdit), new PropertyMetadata(true));
			HasCommentButtonVisibleProperty = DependencyProperty.Register("HasCommentButtonVisible", typeof(bool), typeof(MailFilterListEdit), new PropertyMetadata(true));
			StarredButtonVisibleProperty = DependencyProperty.Register("StarredButtonVisible", typeof(bool), typeof(MailFilterListEdit), new PropertyMetadata(true));
			ReadButtonVisibleProperty = DependencyProperty.Register("ReadButtonVisible", typeof(bool), typeof(MailFilterListEdit), new PropertyMetadata(true));
			LabelButtonVisibleProperty = DependencyProperty.Register("LabelButtonVisible", typeof(bool), typeof(MailFilterListEdit), new PropertyMetadata(true));
			CalendarButtonVisibleProperty = DependencyProperty.Register("CalendarButtonVisible", typeof(bool), typeof(MailFilterListEdit), new PropertyMetadata(true));
		}
	}
}
