/*
 * A DevExpress lookup editor shows mail recipients as tokens and keeps its selection, an EditValue
 * list of AddressEditItem, in step with the MailAddress collection bound through SelectedAddresses
 * and with the shared MailAddressListVM. Items enter the selection from the bound addresses
 * (UpdateAddresses), from typed text (LookUpEdit_Validate), from pastes, from drag and drop
 * between two editors, and from contact or group pickers; each path ends in SetSelectedItems.
 * ItemsSource is built from a snapshot of the view model's items plus any selected items the
 * snapshot lacks. The view model's UpdatedTime is recorded after each resync, so later code can
 * tell when the shared items changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanvaNo.ViewModel;
using DevExpress.Xpf.Editors;
using DevExpress.Data.Filtering;
using LanvaNo.Types.Mail;
using DevExpress.Xpf.Editors.Internal;
using Jaldevo.App.Windows;
using DevExpress.Xpf.Grid;
using LanvaNo.Types.Contacts;
using LanvaNo.Controls.Contacts;
using LanvaNo.Windows.Contacts;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// Interaction logic for MailAddressListEdit.xaml
    /// </summary>
    public partial class MailAddressListEdit : DevExpress.Xpf.Grid.LookUp.LookUpEdit
    {
        /// <summary>
        /// The item being dragged out of this editor; the target editor's Drop handler reads it and
        /// clears it only after the item has moved.
        /// </summary>
        public AddressEditItem DraggingData { get; set; }
        /// <summary>
        /// The view model's UpdatedTime at the last full resync; LookUpEdit_PopupOpened compares it
        /// with the current value to decide whether UpdateSource must run.
        /// </summary>
        private DateTime selectedItemsSyncedTime;
        /// <summary>
        /// True only while AddEmails runs, making LookUpEdit_Validate return at once.
        /// </summary>
        private bool isValidating = false;
        private bool isDragging = false;
        /// <summary>
        /// When true, LookUpEdit_EditValueChanged does not push the new value back through
        /// SetSelectedItems.
        /// </summary>
        private bool isUpdatingSelectedItems = false;
        /// <summary>
        /// The exact list last given to ItemsSource; it is null until UpdateItemsSource first
        /// assigns it, and IsItemsSourceUnchanged compares against it by reference.
        /// </summary>
        private List<AddressEditItem> itemsSource;
        /// <summary>
        /// The address-book snapshot; it is rebuilt only when its timestamp no longer matches the
        /// view model.
        /// </summary>
        private AddressBookCache addressBookCache;

        private MailAddressListVM mailAddressListVM => MailAddressListVM.Instance;

        /// <summary>
        /// The bound recipient collection defaults to null, and every change to it goes through
        /// AddressesChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedAddressesProperty =
            DependencyProperty.Register(
                nameof(SelectedAddresses),
                typeof(ObservableCollection<MailAddress>),
                typeof(MailAddressListEdit)
                , new PropertyMetadata(null, AddressesChanged));

        public ObservableCollection<MailAddress> SelectedAddresses
        {
            get => (ObservableCollection<MailAddress>)GetValue(SelectedAddressesProperty);
            set => SetValue(SelectedAddressesProperty, value);
        }

        /// <summary>
        /// The sync runs only after the control has loaded; before that, UcMailAddressSearch_Loaded
        /// does the same work, so a value bound early is not lost.
        /// </summary>
        private static void AddressesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MailAddressListEdit ucMailAddressSearch)
            {
                if (ucMailAddressSearch?.IsLoaded == true)
                {
                    ucMailAddressSearch.UpdateAddresses();
                }
            }
        }

        #region TextField paste event

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            string input = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (input == null)
            {
                return;
            }

            string trimmed = input.Trim();
            if (TryAddPastedAddresses(trimmed))
            {
                e.CancelCommand();
                e.Handled = true;
                return;
            }

            // Replaces the clipboard payload for this paste only, so the default handler inserts
            // the trimmed string as Unicode text.
            e.DataObject = new DataObject(DataFormats.UnicodeText, trimmed);
            e.FormatToApply = DataFormats.UnicodeText;
        }

        #endregion TextField paste event

        #region Loaded

        /// <summary>
        /// Addresses are synced before the items source is built, so UpdateItemsSource sees the
        /// selection that UpdateAddresses has just set.
        /// </summary>
        private void UcMailAddressSearch_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            if (SelectedAddresses != null)
            {
                UpdateAddresses();
            }
            if (EditValue != null)
            {
                UpdateItemsSource();
            }
        }

        #endregion Loaded
        #region AddressEditItems creation

        /// <summary>
        /// The items source is the address-book items in view-model order, then the selected items
        /// missing from the book, with duplicates removed. ItemsSource is assigned only when that
        /// sequence differs by reference from the list assigned last time, so an unchanged list
        /// does not rebind the popup.
        /// </summary>
        private void UpdateItemsSource()
        {
            bool isAddressBookChanged = addressBookCache == null || !addressBookCache.IsSnapshotOf(mailAddressListVM);
            if (isAddressBookChanged)
            {
                addressBookCache = new AddressBookCache(mailAddressListVM);
            }

            var additionalItems = GetSelectedItems()
                .Where(item => !addressBookCache.Contains(item))
                .Distinct()
                .ToList();

            // The check runs after additionalItems is built because the local function compares
            // against it.
            if (IsItemsSourceUnchanged())
            {
                return;
            }

            itemsSource = addressBookCache.Items.Concat(additionalItems).ToList();
            ItemsSource = itemsSource;

            // Counts are checked first, then positions by reference. For example, with 10 book
            // items and 2 extra items, a cached list of 12 passes the count check, and then
            // positions 10 and 11 must be the same two extra objects.
            bool IsItemsSourceUnchanged()
            {
                if (itemsSource == null)
                {
                    return false;
                }

                int cachedCount = addressBookCache.Items.Count;
                if (itemsSource.Count != cachedCount + additionalItems.Count)
                {
                    return false;
                }

                // When the snapshot was not rebuilt, the book part of itemsSource came from this
                // same snapshot, so only the trailing extras can differ.
                if (isAddressBookChanged)
                {
                    for (int i = 0; i < cachedCount; i++)
                    {
                        if (!ReferenceEquals(itemsSource[i], addressBookCache.Items[i]))
                        {
                            return false;
                        }
                    }
                }

                for (int i = 0; i < additionalItems.Count; i++)
                {
                    if (!ReferenceEquals(itemsSource[cachedCount + i], additionalItems[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        private List<AddressEditItem> GetSelectedItems()
        {
            return ConvertSelectedItems(EditValue);
        }

        /// <summary>
        /// Only a List&lt;object&gt; is recognised; null or any other type yields an empty list.
        /// Cast throws InvalidCastException if an element is not an AddressEditItem.
        /// </summary>
        private static List<AddressEditItem> ConvertSelectedItems(object value)
        {
            // we could have been given a List from the binding
            return (value as List<object>)?.Cast<AddressEditItem>().ToList()
                ?? new List<AddressEditItem>();
        }

        /// <summary>
        /// For each bound address, every non-group item whose addresses include the same Email is
        /// selected; the candidates are the view model's items plus the current selection. An
        /// address with no match gets an item from GetOrCreateMailAddressListEditItem. Bound
        /// addresses are visited in order, so the token order follows SelectedAddresses.
        /// </summary>
        private void UpdateAddresses()
        {
            var selectedItems = new List<AddressEditItem>();
            List<AddressEditItem> addressEditItems = mailAddressListVM.AddressEditItems.Concat(GetSelectedItems())
                                               .Where(i => !i.IsContactGroup).ToList();
            foreach (var selectedAddress in SelectedAddresses ?? Enumerable.Empty<MailAddress>())
            {
                var itemsToAdd = addressEditItems
                    .Where(x => x.MailAddress.Any(mailAddress => mailAddress.Email == selectedAddress.Email))
                    .ToList();
                if (itemsToAdd.Any())
                {
                    selectedItems.AddRange(itemsToAdd);
                    continue;
                }

                var itemToAdd = mailAddressListVM.GetOrCreateMailAddressListEditItem(selectedAddress);
                selectedItems.Add(itemToAdd);
            }

            SetSelectedItems(selectedItems);
            selectedItemsSyncedTime = mailAddressListVM.UpdatedTime;
        }

        #endregion AddressEditItems creation

        #region Token Validation

        /// <summary>
        /// Typed text becomes a token only when IsEmailAddress accepts it and no existing item has
        /// exactly that Email. The new address uses the text as its display name too. The `&amp;`
        /// operator means both conditions are always evaluated.
        /// </summary>
        private void LookUpEdit_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            string searchText = EditText?.Trim();
            if (isValidating)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(searchText))
            {
                return;
            }

            var isNewAddress = itemsSource
                .SelectMany(i => i.MailAddress)
                .All(a => a.Email != searchText);
            if (!(IsEmailAddress(searchText) & isNewAddress))
            {
                return;
            }
            var mailAddress = new MailAddress();
            mailAddress.SetEmail(searchText);
            mailAddress.UpdateDisplayName(searchText);

            var selectedItems = GetSelectedItems();
            var itemToSelect = mailAddressListVM.GetOrCreateMailAddressListEditItem(mailAddress);
            selectedItems.Add(itemToSelect);
            SetSelectedItems(selectedItems);
            e.Handled = true;
        }

        /// <summary>
        /// Edits made inside the token editor are pushed into the selection, except while
        /// isUpdatingSelectedItems is set.
        /// </summary>
        private void LookUpEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (!isUpdatingSelectedItems)
            {
                SetSelectedItems(ConvertSelectedItems(e.NewValue));
            }
        }

        /// <summary>
        /// The popup is refused unless there is typed text and at least one item to show.
        /// </summary>
        private void LookUpEdit_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            e.Cancel = !CanPopupOpen();
        }

        /// <summary>
        /// After the base class has had the key, Enter, Up, Down and PageUp are consumed so the
        /// editor does not act on them further; PageDown is not included.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Enter
                || e.Key == Key.Up
                || e.Key == Key.Down
                || e.Key == Key.PageUp)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only Control on its own counts, so Ctrl+Shift+C falls through. When text is selected,
        /// the default text copy or cut runs. Otherwise the selected tokens' ContactInfoString
        /// values are joined with ";" onto the clipboard, and for Ctrl+X those tokens are then
        /// removed from the selection.
        /// </summary>
        private void LookUpEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var modifierKeyPressed = e.KeyboardDevice.Modifiers;
            if (modifierKeyPressed != ModifierKeys.Control)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.C:
                    if (!string.IsNullOrEmpty(SelectedText))
                    {
                        return;
                    }

                    var copyTargets = GetSelectedTokens();
                    Clipboard.SetText(string.Join(";", copyTargets.Select(x => x.ContactInfoString)));
                    e.Handled = true;
                    break;
                case Key.X:
                    if (!string.IsNullOrEmpty(SelectedText))
                    {
                        return;
                    }

                    var selectedTokens = GetSelectedTokens();
                    Clipboard.SetText(string.Join(";", selectedTokens.Select(x => x.ContactInfoString)));
                    e.Handled = true;
                    UncheckItemOrToken(selectedTokens);
                    break;
            }
        }

        /// <summary>
        /// Period and minus, as typed inside an address, only refocus the editor, and Tab is
        /// ignored; neither opens the popup. Any other key opens the popup with a fresh search
        /// string when CanPopupOpen allows it, except Escape. If opening is not allowed, an open
        /// popup is cancelled.
        /// </summary>
        private void LookUpEdit_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            bool canPopupOpen = CanPopupOpen();
            switch (e.Key)
            {
                case Key.OemPeriod:
                case Key.OemMinus:
                    Focus();
                    return;
                case Key.Tab:
                    return;
            }

            if (canPopupOpen)
            {
                if (e.Key != Key.Escape)
                {
                    UpdateInnerViewSearchString();
                    IsPopupOpen = true;
                }
                return;
            }

            if (IsPopupOpen)
            {
                ClosePopup(PopupCloseMode.Cancel);
            }
        }

        /// <summary>
        /// Both conditions use `&amp;`, so the items check always runs; a null EditText counts as
        /// empty.
        /// </summary>
        bool CanPopupOpen()
        {
            bool hasItems = (ItemsSource as IEnumerable)?.Cast<object>().Any() == true;
            var isNotEmptyString = false;
            if (EditText == null)
            {
                isNotEmptyString = false;
            }
            else
            {
                isNotEmptyString = EditText.Length > 0;
            }
            return isNotEmptyString & hasItems;
        }

        /// <summary>
        /// If the shared items changed since the last sync, the selection is remapped first. The
        /// inner grid then lists the view model's items in reverse order, and its search is set to
        /// the current text.
        /// </summary>
        private void LookUpEdit_PopupOpened(object sender, RoutedEventArgs e)
        {
            if (selectedItemsSyncedTime != mailAddressListVM.UpdatedTime)
            {
                UpdateSource();
            }

            GridControl innerGrid = GetGridControl();
            if (innerGrid != null)
            {
                innerGrid.ItemsSource = mailAddressListVM.AddressEditItems.Reverse().ToObservableCollection();
            }
            UpdateInnerViewSearchString();
        }

        /// <summary>
        /// The inner grid filters by Like on whatever the user has typed, so the popup narrows as
        /// text changes.
        /// </summary>
        private void UpdateInnerViewSearchString()
        {
            DataViewBase currentView = GetGridControl()?.View;

            if (currentView == null)
            {
                return;
            }
            currentView.SearchPanelFindFilter = FilterCondition.Like;
            currentView.SearchString = EditText;
        }

        /// <summary>
        /// Keeps the popup's search in step with every change to the display text, not only with
        /// key-up events.
        /// </summary>
        protected override void OnDisplayTextChanged(string displayText)
        {
            base.OnDisplayTextChanged(displayText);
            UpdateInnerViewSearchString();
        }

        #region Inner View Event Handler
        /// <summary>
        /// In the ContactInfoString column a true boolean shows as a check mark; every other value
        /// shows as blank.
        /// </summary>
        private void PART_GridControl_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (string.Equals(e.Column.FieldName, "ContactInfoString"))
            {
                e.DisplayText = e.Value is bool isChecked && isChecked ? "✔️" : "";
            }
        }
        /// <summary>
        /// Group rows cannot be collapsed, so the group headers stay expanded.
        /// </summary>
        private void PART_GridControl_GroupRowCollapsing(object sender, RowAllowEventArgs e)
        {
            e.Allow = false;
            e.Handled = true;
        }
        /// <summary>
        /// Selecting the row that already has focus is refused.
        /// </summary>
        private void TableView_CanSelectRow(object sender, DevExpress.Xpf.Grid.CanSelectRowEventArgs e)
        {
            if (Equals(((TableView)sender).FocusedRowHandle, e.RowHandle))
            {
                e.CanSelectRow = false;
            }
        }

        /// <summary>
        /// Events from a grid that does not own the view are ignored. Contact-group rows are
        /// skipped by moving to the next row; any other row commits the pending edit.
        /// </summary>
        private void PART_GridControl_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            GridControl innerGrid = (GridControl)sender;
            DataViewBase currentView = innerGrid.View;
            if (!Equals(innerGrid, currentView.DataControl))
            {
                return;
            }
            var currentItem = e.NewItem as AddressEditItem;
            if (currentItem == null)
            {
                return;
            }
            if (currentItem.IsContactGroup)
            {
                currentView.MoveNextRow();
                return;
            }
            currentView.CommitEditing();
        }

        #endregion Inner View Event Handler

        #endregion Token Validation
        #region DragDrop
        /// <summary>
        /// Each selected group or contact item is replaced by the equal item in the view model, so
        /// tokens refer to the current shared objects. An item with no counterpart is enabled and
        /// kept as it is, and plain email items are kept unchanged. The sync time is stamped last.
        /// </summary>
        public void UpdateSource()
        {
            var syncedItems = new List<AddressEditItem>();
            foreach (var item in GetSelectedItems())
            {
                if (item.IsContactGroup)
                {
                    var groupItem = mailAddressListVM.AddressEditItems.FirstOrDefault(x => x.IsContactGroup && Equals(x, item));
                    if (groupItem == null)
                    {
                        item.MakeEnabled(true);
                        groupItem = item;
                    }
                    syncedItems.Add(groupItem);
                    continue;
                }
                if (item.IsEmail)
                {
                    syncedItems.Add(item);
                    continue;
                }

                var addressEditItem = mailAddressListVM.AddressEditItems.FirstOrDefault(x => !x.IsContactGroup && Equals(x, item));
                if (addressEditItem == null)
                {
                    item.MakeEnabled(true);
                    addressEditItem = item;
                }

                syncedItems.Add(addressEditItem);
            }

            SetSelectedItems(syncedItems);
            selectedItemsSyncedTime = mailAddressListVM.UpdatedTime;
        }


        /// <summary>
        /// The group is found by RecordUid among the view model's group items and appended only if
        /// found; nothing here stops it being added twice.
        /// </summary>
        public void AddContactGroup(LanvaNo.Types.Contacts.ContactGroup group)
        {
            var groupItem = mailAddressListVM.AddressEditItems.FirstOrDefault(x =>
                x.IsContactGroup
                && x.ContactGroup is ContactGroup itemGroup
                && itemGroup.RecordUid == group.RecordUid
                );

            if (groupItem != null)
            {
                SetSelectedItems(GetSelectedItems().Append(groupItem));
            }
        }

        /// <summary>
        /// Each contact is matched against the first address of each non-group item. Contacts with
        /// no match are skipped, and the selection changes only if at least one matched.
        /// </summary>
        public void AddContactList(List<Contact> contactList)
        {
            var addressItems = mailAddressListVM.AddressEditItems.Where(x => !x.IsContactGroup);
            var tempAddEditItems = new List<AddressEditItem>();
            foreach (var contact in contactList)
            {
                var mailAddress = contact.ToMailAddress();
                var item = addressItems.FirstOrDefault(x =>
                {
                    var firstAddress = x.MailAddress.FirstOrDefault();
                    return firstAddress != null && Equals(firstAddress, mailAddress);
                });
                if (item == null)
                {
                    continue;
                }
                tempAddEditItems.Add(item);
            }
            if (tempAddEditItems.Count > 0)
            {
                SetSelectedItems(GetSelectedItems().Concat(tempAddEditItems));
            }
        }

        /// <summary>
        /// Drops come only from another editor that has something being dragged. The drop is marked
        /// handled with no effect first, so a failed add leaves the source unchanged. On success
        /// the item is removed from the source, its drag data is cleared, and the effect becomes
        /// Move.
        /// </summary>
        private void UcMailAddressSearch_Drop(object sender, DragEventArgs e)
        {
            var source = e.Data.GetData(typeof(MailAddressListEdit)) as MailAddressListEdit;
            if (source == null)
            {
                return;
            }
            if (this == source)
            {
                return;
            }
            var addressEditItem = source.DraggingData;
            if (addressEditItem == null)
            {
                return;
            }
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            if (!AddSelectedItem(addressEditItem))
            {
                return;
            }

            source.UncheckItemOrToken(addressEditItem);
            source.DraggingData = null;
            e.Effects = DragDropEffects.Move;
        }
        #endregion DragDrop

        #region ContactGroup and Contact methods

        /// <summary>
        /// The flag is reset in finally, so an exception while adding cannot leave validation
        /// switched off.
        /// </summary>
        private void AddEmails(List<string> emailList)
        {
            isValidating = true;
            try
            {
                var selectedItems = GetSelectedItems();
                List<MailAddress> mailAddresses = itemsSource
                    .Where(x => !x.IsContactGroup)
                    .SelectMany(i => i.MailAddress)
                    .ToList();
                foreach (var email in emailList)
                {
                    selectedItems.Add(ValidResult(email, mailAddresses));
                }
                SetSelectedItems(selectedItems);
            }
            finally
            {
                isValidating = false;
            }
        }

        /// <summary>
        /// Opens the group member list modally, owned by this control's window.
        /// </summary>
        private void OpenContactGroupEditor(ContactGroup contactGroup)
        {
            new ContactGroupMemberListWindow(contactGroup, Window.GetWindow(this)).ShowDialog();
        }

        /// <summary>
        /// A fixed-width, non-resizable tool window grows to the detail control's height and closes
        /// on Escape.
        /// </summary>
        private void ShowContactDetail(Contact contact)
        {
            var contentGrid = new Grid
            {
                Margin = new Thickness(10, 5, 10, 15)
            };

            var detailControl = new ContactDetailControl
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Contact = contact.Clone()
            };
            contentGrid.Children.Add(detailControl);

            var window = new BaseWindow
            {
                Owner = Window.GetWindow(this),
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.Height,
                Width = 420,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                Content = contentGrid
            };
            window.PreviewKeyDown += (s, args) =>
            {
                if (args.Key == Key.Escape)
                {
                    window.Close();
                }
            };
            window.ShowDialog();
        }

        /// <summary>
        /// The contact editor is prefilled from the address; the detail view opens only when the
        /// dialog returns true and a saved contact exists.
        /// </summary>
        private void AddToAddressBook(MailAddress mailAddress)
        {
            ViewModelLocator.Instance.ContactVM.EnsureLoaded();

            Contact addressBookContact = new LanvaNo.Types.Contacts.Contact();
            addressBookContact.FullName = mailAddress.DisplayName;
            addressBookContact.PrimaryAddress.Email = mailAddress.Email;
            var setWindow = new AddressBookEditWindow(addressBookContact, Window.GetWindow(this));

            bool? dialogResult = setWindow.ShowDialog();
            if (dialogResult != true)
            {
                return;
            }

            Contact newContact = setWindow.SavedContact;
            if (newContact != null)
            {
                ShowContactDetail(newContact);
            }
        }

        #endregion ContactGroup and Contact methods
        #region Main control methods

        /// <summary>
        /// An unknown email gets an item from the view model with the email as its display name. A
        /// known email returns the first non-group item in itemsSource that holds that address;
        /// since mailAddresses is built from those same items, a match is found.
        /// </summary>
        private AddressEditItem ValidResult(string email, List<MailAddress> mailAddresses)
        {
            // check if the search string exists in our current collection of addresses
            MailAddress findMatchedMailAddress = mailAddresses.FirstOrDefault(x => x.Email == email);
            if (findMatchedMailAddress == null)
            {
                var temp = new LanvaNo.Types.Mail.MailAddress();
                temp.SetEmail(email);
                temp.UpdateDisplayName(email);

                return mailAddressListVM.GetOrCreateMailAddressListEditItem(temp);
            }

            return itemsSource.FirstOrDefault(x =>
                !x.IsContactGroup
                && x.MailAddress.Any(y => Equals(y, findMatchedMailAddress)));
        }

        /// <summary>
        /// Tokens are read only when the inner editor is a TokenEditor; anything else yields an
        /// empty list, and entries that are not AddressEditItem are skipped.
        /// </summary>
        private List<AddressEditItem> GetSelectedTokens()
        {
            var items = new List<AddressEditItem>();
            if (EditCore as TokenEditor is TokenEditor tokenEditor)
            {
                foreach (var token in tokenEditor.SelectedItems)
                {
                    var temp = token as AddressEditItem;

                    if (temp == null)
                    {
                        continue;
                    }

                    items.Add(temp);
                }
            }

            return items;
        }

        /// <summary>
        /// List.Remove drops only the first equal entry, and tokens not in the selection are
        /// ignored.
        /// </summary>
        private void UncheckItemOrToken(List<AddressEditItem> selectedTokens)
        {
            var select = GetSelectedItems();
            foreach (var item in selectedTokens)
            {
                select.Remove(item);
            }
            SetSelectedItems(select);
        }

        /// <summary>
        /// The item is added only if not already present. The result re-reads EditValue, so it
        /// reports whether the item is selected after SetSelectedItems, not whether it was just
        /// added.
        /// </summary>
        private bool AddSelectedItem(AddressEditItem item)
        {
            var selectedItems = GetSelectedItems();
            if (!selectedItems.Contains(item))
            {
                selectedItems.Add(item);
                SetSelectedItems(selectedItems);
            }
            return GetSelectedItems().Contains(item);
        }

        #endregion Main control methods
        #region Usage count

        /// <summary>
        /// Reports the current selection to the view model so its usage counts can be raised.
        /// </summary>
        public async Task IncreaseUsageCount()
        {
            await mailAddressListVM.IncreaseUsageCount(GetSelectedItems());
        }

        #endregion Usage count

        /// <summary>
        /// A snapshot of the view model's items together with the UpdatedTime it was taken at.
        /// Duplicates are dropped but order is kept, so A, B, A becomes A, B. The HashSet serves
        /// Contains, and lookups rely on AddressEditItem equality.
        /// </summary>
        private class AddressBookCache
        {
            private readonly DateTime lastUpdated;
            public IReadOnlyList<AddressEditItem> Items
            {
                get { return items; }
            }
            private readonly List<AddressEditItem> items = new List<AddressEditItem>();
            private readonly HashSet<AddressEditItem> itemSet = new HashSet<AddressEditItem>();

            public AddressBookCache(MailAddressListVM source)
            {
                lastUpdated = source.UpdatedTime;

                foreach (var item in source.AddressEditItems)
                {
                    if (itemSet.Add(item))
                    {
                        items.Add(item);
                    }
                }
            }

            /// <summary>
            /// Only the timestamp is compared, so changes to the items that leave UpdatedTime
            /// unchanged are not detected.
            /// </summary>
            public bool IsSnapshotOf(MailAddressListVM source)
            {
                return lastUpdated == source.UpdatedTime;
            }

            public bool Contains(AddressEditItem item)
            {
                return itemSet.Contains(item);
            }

        }
    }
}
