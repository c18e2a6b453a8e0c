/*
 * A WPF search control that pairs a keyword box with a DevExpress lookup editor in which the user
 * picks project filters, then raises Search. The constructor fills the lookup with one
 * ProjectFilter per ProjectFilterType value. Typing copies the keyword onto every item and opens
 * the popup. Picked items are written into the bound Filters collection, and changes to that
 * collection, or a new collection, are written back into the editor's EditValue. Enter raises
 * Search, and Tab moves focus between the editor and the search button.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Project;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvaNo.Controls.Project
{
    /// <summary>
    /// Interaction logic for ProjectSearchEdit.xaml
    /// </summary>
    public partial class ProjectSearchEdit : UserControl
    {

        /// <summary>
        /// Raised by the search button's click or by Enter in the filter editor, with this control
        /// as sender and the routed or key event args passed through.
        /// </summary>
        public event EventHandler Search;

        #region Dependency Properties

        /// <summary>
        /// 프로젝트 필터 목록
        /// </summary>
        public ObservableCollection<ProjectFilter> Filters
        {
            get { return (ObservableCollection<ProjectFilter>)GetValue(FiltersProperty); }
            set { SetValue(FiltersProperty, value); }
        }

        /// <summary>
        /// 필터에 입력되어있는 검색어
        /// </summary>
        public string EditingKeyword
        {
            get { return (string)GetValue(EditingKeywordProperty); }
            set { SetValue(EditingKeywordProperty, value); }
        }

        public static readonly DependencyProperty FiltersProperty =
            DependencyProperty.Register("Filters", typeof(ObservableCollection<ProjectFilter>), typeof(ProjectSearchEdit),
                new PropertyMetadata(FiltersChanged));


        public static readonly DependencyProperty EditingKeywordProperty =
            DependencyProperty.Register("EditingKeyword", typeof(string), typeof(ProjectSearchEdit));


        public bool AutoSearch
        {
            get { return (bool)GetValue(AutoSearchProperty); }
            set { SetValue(AutoSearchProperty, value); }
        }
        public static readonly DependencyProperty AutoSearchProperty =
            DependencyProperty.Register("AutoSearch", typeof(bool), typeof(ProjectSearchEdit));

        public bool ShowSubFolderSearchCheckBox
        {
            get { return (bool)GetValue(ShowSubFolderSearchCheckBoxProperty); }
            set { SetValue(ShowSubFolderSearchCheckBoxProperty, value); }
        }

        public static readonly DependencyProperty ShowSubFolderSearchCheckBoxProperty =
           DependencyProperty.Register("ShowSubFolderSearchCheckBox", typeof(bool), typeof(ProjectSearchEdit),
               new PropertyMetadata(false));

        public bool IsSubFolderSearch
        {
            get { return (bool)GetValue(IsSubFolderSearchProperty); }
            set { SetValue(IsSubFolderSearchProperty, value); }
        }
        public static readonly DependencyProperty IsSubFolderSearchProperty =
           DependencyProperty.Register("IsSubFolderSearch", typeof(bool), typeof(ProjectSearchEdit));
        
        private static void FiltersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as ProjectSearchEdit;
            // The cast lets the callback act only when the owner is a ProjectSearchEdit.
            me?.UpdateFilters(e.OldValue as ObservableCollection<ProjectFilter>, e.NewValue as ObservableCollection<ProjectFilter>);
        }

        #endregion

        private readonly ObservableCollection<ProjectFilter> itemsSource;
        
        public ProjectSearchEdit()
        {
            InitializeComponent();
            // Makes the control its own DataContext, so bindings without an explicit source
            // resolve against these properties.
            DataContext = this;
        
            // The item list is fixed at construction with one entry per enum value, and keywords
            // are filled in later by NewTokenEditor_KeyUp.
            var filters = Enum.GetValues(typeof(ProjectFilterType))
                .Cast<ProjectFilterType>()
                .Select(t => new ProjectFilter { FilterType = t });
        
            itemsSource = new ObservableCollection<ProjectFilter>(filters);
            lueFilter.ItemsSource = itemsSource;
        }
        
        private void UpdateFilters(ObservableCollection<ProjectFilter> oldValue, ObservableCollection<ProjectFilter> newValue)
        {
            // This handler captures this, so every delegate made from it has the same target and
            // method. That lets the -= below detach the handler that was attached earlier.
            void FilterCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                UpdateFilter();
            }

            if (oldValue != null)
                oldValue.CollectionChanged -= FilterCollectionChanged;
        
            if (newValue != null)
                newValue.CollectionChanged += FilterCollectionChanged;
        
            // Re-syncs the selection at once so the editor reflects a collection that was swapped
            // in, or cleared when none is, not only later changes to it.
            UpdateFilter();
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (Search == null)
                return;
        
            Search(this, e);
        }

        private void BtnSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Tab)
                return;
        
            lueFilter.Focus();
        }

        private void LueFilter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt combinations report Key.System, so SystemKey is used and Alt+Enter also
            // searches. The Tab check below reads e.Key directly.
            var key = e.Key == Key.System
                ? e.SystemKey
                : e.Key;
        
            if (key == Key.Return )
            {
                Search?.Invoke(this, e);

                // Marking the key handled keeps the editor from also acting on Enter.
                e.Handled = true;
                return;
            }
        
            if (e.Key == Key.Tab)
            {
                btnSearch.Focus();
                e.Handled = true;
                return;
            }
        }

        private void NewTokenEditor_KeyUp(object sender, KeyEventArgs e)
        {
            // Only an editable ButtonEdit updates the keyword.
            if (!(sender is ButtonEdit textEditor) || textEditor.IsReadOnly)
                return;
        
            var keyword = textEditor.Text;
            // Every lookup item carries the same keyword, so all filter options reflect the
            // current text.
            itemsSource.ForEach(i => i.Keyword = keyword);
            EditingKeyword = keyword;
            var isValidFilterKeyword = !string.IsNullOrEmpty(keyword);
            // An empty keyword closes the popup and exits before the Escape check.
            if (!isValidFilterKeyword)
            {
                if (lueFilter.IsPopupOpen)
                    lueFilter.ClosePopup();
                return;
            }

            // With Escape, the popup is not forced open again, so it can stay closed.
            if (e.Key == Key.Escape)
                return;

            lueFilter.IsPopupOpen = true;
        }

        private void LueFilter_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // The picked filters (one, or a list of them) are what the search reads: they go into
            // Filters, whose change shows them in the editor again.
            var picked = (e.NewValue as System.Collections.IEnumerable ?? new[] { e.NewValue }).OfType<ProjectFilter>().ToList();
            // The equality guard ends the round trip. Clear fires CollectionChanged, which sets
            // EditValue to null, and null becomes an empty picked list that matches the now-empty
            // Filters. Each Add then sets EditValue to the partial list, which again matches. A
            // re-raised handler therefore never clears Filters mid-copy. A null Filters is left
            // alone.
            if (Filters != null && !picked.SequenceEqual(Filters))
            {
                Filters.Clear();
                picked.ForEach(Filters.Add);
            }
        }
        
        private void UpdateFilter()
        {
            // A non-empty Filters becomes a list of items for the editor's selection. A null or
            // empty Filters sets EditValue to null, which clears the selection.
            lueFilter.EditValue = Filters?.Any() == true
                ? Filters.Cast<object>().ToList()
                : null;
        }
    }
}
