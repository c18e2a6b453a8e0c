/*
 * Keeps the control's Filters collection in step with its inputs. Toggle buttons add or remove a
 * flag filter, and the label menu keeps a single label filter. The date editors set start and end
 * bounds, stored as tick strings, and the keyword editor replaces the keyword filters. The
 * handlers share the isChanging flag and reset it in a finally block, so a change one handler
 * makes doesn't run the others again. While the flag is set, toggle, label and keyword events are
 * ignored. After a change the Search event is usually raised, and the button states are then
 * redrawn from Filters.
 */
using DevExpress.Xpf.Bars;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModels.Mail;
using System;
using System.Collections;
using System.Linq;
using System.Windows;

namespace LanvaNo.Controls.Mail
{
    /// <summary>The filter box's conditions: on/off buttons, the label menu and the date bounds.</summary>
    public partial class MailFilterListEdit
    {
        /// <summary>The start date of the search (null: none); the keyword filters' words are searched each as a filter.</summary>
        public DateTime? SearchSince => GetFilterDate(MailFilterType.AfterTime);

        /// <summary>
        /// Toggles a flag filter: it removes the filter of that type if one exists, otherwise it
        /// adds one with the keyword "true". Example: with HasRead absent, a click adds it and
        /// raises Search, and the button shows checked; a second click removes it.
        /// </summary>
        private void SetTypeFilter(MailFilterType filterType)
        {
            if (isChanging || Filters == null)
            {
                return;
            }
            isChanging = true;
            try
            {
                MailFilter? mailFilter = Filters.FirstOrDefault(f => f.FilterType == filterType);
                if (mailFilter != null)
                {
                    Filters.Remove(mailFilter);
                }
                else
                {
                    Filters.Add(new MailFilter { FilterType = filterType, Keyword = "true" });
                }
                // Search is raised while isChanging is still set, so any toggle that a Search
                // handler causes is ignored.
                Search?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                isChanging = false;
            }
            // This runs after the guard is released, so the buttons reflect the Filters the
            // handler left.
            UpdateFilterButtons();
        }

        /// <summary>
        /// Each toggle button is checked only when a filter of its type is in Filters, and all are
        /// unchecked when Filters is null. Each button's visibility comes from its own ...Visible
        /// property, and Collapsed takes it out of the layout.
        /// </summary>
        private void UpdateFilterButtons()
        {
            btnStarred.IsChecked = Filters?.Any(f => f.FilterType == MailFilterType.HasFlag) == true;
            btnRead.IsChecked = Filters?.Any(f => f.FilterType == MailFilterType.HasRead) == true;
            btnHasMemo.IsChecked = Filters?.Any(f => f.FilterType == MailFilterType.HasMemo) == true;
            btnHasComment.IsChecked = Filters?.Any(f => f.FilterType == MailFilterType.HasComment) == true;
            btnHasCards.IsChecked = Filters?.Any(f => f.FilterType == MailFilterType.HasCards) == true;
            btnStarred.Visibility = StarredButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            btnRead.Visibility = ReadButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            btnHasMemo.Visibility = HasMemoButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            btnHasComment.Visibility = HasCommentButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            btnHasCards.Visibility = HasCardsButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            btnLabel.Visibility = LabelButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            btnSearchDate.Visibility = CalendarButtonVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Shows the date row with the shortcut's start date; null takes the date bounds away.</summary>
        private void SetDateShortcut(SearchDateShortcut? shortcut)
        {
            if (shortcut == null)
            {
                UpdateStartDateFilter(null);
                UpdateEndDateFilter(null);
                ClearDateEditor();
                return;
            }
            gSearchDateTab.Visibility = Visibility.Visible;
            SelectDateShortcut(shortcut.Value);
            DateTime? start = GetShortcutStartDate(shortcut.Value);
            deStart.EditValue = start;
            UpdateStartDateFilter(start);
            // Only the Custom shortcut keeps the end editor and its end bound. Every other
            // shortcut has no end, so the end date and its filter are cleared.
            if (shortcut != SearchDateShortcut.Custom)
            {
                deEnd.EditValue = null;
                UpdateEndDateFilter(null);
            }
        }

        /// <summary>
        /// Only the date part is kept. A value that isn't a DateTime, including null, removes the
        /// AfterTime filter.
        /// </summary>
        private void UpdateStartDateFilter(object? value) => SetDateFilter(MailFilterType.AfterTime, (value as DateTime?)?.Date);

        /// <summary>The end editor's day is kept as the next day's start, an exclusive bound.</summary>
        private void UpdateEndDateFilter(object? value) => SetDateFilter(MailFilterType.BeforeTime, (value as DateTime?)?.Date.AddDays(1.0));

        /// <summary>
        /// Replaces the filter of the given type. It removes the first existing match, then adds a
        /// new filter whose keyword is the date's Ticks as a decimal string, unless date is null.
        /// Example: an end day of 5 March is stored as the ticks of 6 March at 00:00. Only one
        /// match is removed, so each type is kept to a single filter.
        /// </summary>
        private void SetDateFilter(MailFilterType filterType, DateTime? date)
        {
            MailFilter? mailFilter = Filters?.FirstOrDefault(f => f.FilterType == filterType);
            if (mailFilter != null)
            {
                // A match is only found when Filters isn't null.
                Filters!.Remove(mailFilter);
            }
            if (date != null)
            {
                Filters?.Add(new MailFilter { FilterType = filterType, Keyword = date.Value.Ticks.ToString() });
            }
        }

        /// <summary>The typed keywords become the keyword filters; with AutoSearch the search runs at once.</summary>
        private void LueFilter_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (isChanging || Filters == null)
            {
                return;
            }
            isChanging = true;
            try
            {
                // Every filter marked SearchTargetFilter is removed first. ToList copies them so
                // the collection isn't changed while it is being enumerated.
                foreach (MailFilter old in Filters.Where(f => f.SearchTargetFilter).ToList())
                {
                    Filters.Remove(old);
                }
                // A list gives one filter source per item. A string, though enumerable, counts as
                // one keyword, as does any other value: "abc" gives one item, not three
                // characters.
                IEnumerable values = e.NewValue is IEnumerable list and not string ? list : new[] { e.NewValue };
                foreach (MailFilter mailFilter in ToFilterList(values.Cast<object>().ToList()))
                {
                    Filters.Add(mailFilter);
                }
                if (AutoSearch)
                {
                    UpdateAutoSearchDateShortcut();
                    Search?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                isChanging = false;
            }
        }

        /// <summary>
        /// Rebuilds the label menu at each opening from the current label list, keeping only
        /// bbiNone. Old items are removed first so that labels aren't duplicated from one opening
        /// to the next.
        /// </summary>
        private void PopupMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (sender is PopupMenu popupMenu)
            {
                foreach (BarButtonItem old in popupMenu.Items.OfType<BarButtonItem>().Where(i => i != bbiNone).ToList())
                {
                    popupMenu.Items.Remove(old);
                }
                foreach (MailLabel mailLabel in MailLabelViewModelLocator.Get.MailLabelList)
                {
                    BarButtonItem item = new BarButtonItem { Content = mailLabel.Name, Tag = mailLabel };
                    item.ItemClick += LabelButton_ItemClick;
                    popupMenu.Items.Add(item);
                }
            }
        }

        /// <summary>A label's item filters by that label; the None item takes the label filter away.</summary>
        private void LabelButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (isChanging || Filters == null)
            {
                return;
            }
            isChanging = true;
            try
            {
                // Only one label filter is kept. The old one is always removed, and a new one is
                // added only when the clicked item's Tag is a MailLabel, so an untagged item
                // leaves no label filter.
                MailFilter? labelFilter = Filters.FirstOrDefault(f => f.FilterType == MailFilterType.Label);
                if (labelFilter != null)
                {
                    Filters.Remove(labelFilter);
                }
                if ((sender as BarItem)?.Tag is MailLabel mailLabel)
                {
                    Filters.Add(new MailFilter { FilterType = MailFilterType.Label, Keyword = mailLabel.Id });
                }
                Search?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                isChanging = false;
            }
            // Redraws the label button after the guard is released.
            UpdateLabelButton();
        }
    }
}
