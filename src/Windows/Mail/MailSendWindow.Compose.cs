using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Dialogs;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace LanvaNo.Windows.Mail
{
    /// <summary>
    /// The compose window's members that its pieces call and none holds: the openers under the
    /// names their callers use, the window's set-up, its sender choice, send and close steps.
    /// </summary>
    public partial class MailSendWindow
    {
        private const string localizationStartStr = "";

        private readonly ObservableCollection<MailAttachment> attachmentItems = new ObservableCollection<MailAttachment>();

        private bool closeConfirmed;

        private bool shownAsDialog;

        private bool IsCreatingSignatureUsing { get; set; }

        private Size PreviousSize { get; set; }

        private CancellationTokenSource SaveAsyncCancellationTokenSource { get; } = new CancellationTokenSource();

        private DevExpress.Xpf.Editors.ComboBoxEdit CbeFrom => cbeFrom;

        private ContentEditorControl VehHtmlEditor => mecEditorControl;

        private ContentEditorControl MecEditorControl => mecEditorControl;

        private ContentEditorControl MecCardMessageControl => mecEditorControl;

        private DevExpress.Xpf.Core.LoadingDecorator sb => loadingDecorator;

        private Window OwnerWindow => Owner ?? this;

        /// <summary>The window's message boxes: a text, or an error with its text looked up by key.</summary>
        private static class MessageBox
        {
            public static void Show(string message) => MessageDialog.Show(message, null);

            public static void Show(Exception exception, string captionKey, string messageKey)
            {
                LanvaNo.Core.ErrorLog.Logger.Error(exception, messageKey);
                MessageDialog.Show(Multilingual.GetMLACode(messageKey) + Environment.NewLine + exception.Message, null, MessageDialogType.Error);
            }
        }

        #region Openers

        /// <summary>The active accounts of the program's mail layer, which a mail can be sent from.</summary>
        private static List<MailAccountVM> OnlineAccounts()
            => MessageLauncher.ViewModelFactory.GetInstance().MailVM.MailAccounts.Where(a => a.IsActive).ToList();

        private static MailSendWindow LoadFromViewModel(MailSendVM viewModel, Window owner) => new MailSendWindow(viewModel, owner);

        private static MailSendWindow Display(MailSendVM viewModel, Window owner) => LoadFromViewModel(viewModel, owner);

        private static MailAccountVM GetOnlineAccountVM(List<MailAccountVM> onlineAccountVMList, MessageBaseVM messageVM) => GetMessageOwnerAccountVM(onlineAccountVMList, messageVM);

        private static MailAccountVM GetDefaultAccountVM(List<MailAccountVM> onlineAccountVMList, MessageBaseVM messageVM) => GetMessageOwnerAccountVM(onlineAccountVMList, messageVM);

        /// <summary>A window on the view model, with the subject, text and recipients given (each where not null).</summary>
        private static MailSendWindow CreateWindow(MailSendVM viewModel, string subject, string htmlContent, List<MailAddress> toAddresses, bool isCloseModalOnExitVisible)
        {
            if (subject != null)
                viewModel.Subject = subject;
            if (htmlContent != null)
                viewModel.HtmlContent = htmlContent;
            foreach (var address in toAddresses ?? new List<MailAddress>())
                viewModel.MailTo.Add(address);
            viewModel.IsModified = false;
            return new MailSendWindow(viewModel, Application.Current.MainWindow);
        }

        /// <summary>Sets the window's owner; the window is then ready to be shown.</summary>
        private MailSendWindow Load(MailSendVM viewModel, Window owner)
        {
            WindowHelper.SetOwner(owner, this);
            return this;
        }

        /// <summary>Sets the window's owner and, for a circulation, whether it is a draft and its folder.</summary>
        private Task LoadAsync(MailSendVM viewModel, Window owner, string subject, string htmlContent, List<MailAddress> toAddresses, List<ICardItem> cardItems, bool isCircuationDraft, int? parentFolderId, object meeting)
        {
            Load(viewModel, owner);
            viewModel.CirculationObject.IsDraft = isCircuationDraft;
            viewModel.CirculationObject.ParentFolderId = parentFolderId;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the cards that the card manager hands over (CardManager.SendRequested) in a new
        /// mail; once it is sent the card manager marks them sent.
        /// </summary>
        public static void OpenForCards(object sender, List<ICardItem> cardItems)
        {
            var window = LoadWithCards(OnlineAccounts(), cardItems, Application.Current.MainWindow);
            window.viewModel.CardManager = sender as CardManager;
            window.Show();
        }

        #endregion

        #region Set-up

        /// <summary>Binds the fields to the view model: sender, recipients, subject, meeting, attachments.</summary>
        private void InitializeControls()
        {
            cbeFrom.ItemsSource = viewModel.Senders.Cast<object>().Append(new FromEmailAddress()).ToList();
            cbeFrom.EditValue = viewModel.Sender;
            mleTo.SetBinding(LanvaNo.Controls.Mail.MailAddressListEdit.SelectedAddressesProperty, new System.Windows.Data.Binding(nameof(MailSendVM.MailTo)));
            mleCc.SetBinding(LanvaNo.Controls.Mail.MailAddressListEdit.SelectedAddressesProperty, new System.Windows.Data.Binding(nameof(MailSendVM.MailCc)));
            mleBcc.SetBinding(LanvaNo.Controls.Mail.MailAddressListEdit.SelectedAddressesProperty, new System.Windows.Data.Binding(nameof(MailSendVM.BccList)));
            teSubject.SetBinding(DevExpress.Xpf.Editors.TextEdit.TextProperty, new System.Windows.Data.Binding(nameof(MailSendVM.Subject)) { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            dpMeeting.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(MailSendVM.IsMeetingScheduleUsing)) { Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            sbMeeting.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding(nameof(MailSendVM.IsMeetingScheduleUsing)) { Mode = System.Windows.Data.BindingMode.OneWay });
            sbRecommend.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding(nameof(MailSendVM.UseRecommendMessage)) { Mode = System.Windows.Data.BindingMode.OneWay });
            malcAttachment.Attachments = attachmentItems;
            SyncAttachments();
            viewModel.Attachments.CollectionChanged += (s, e) => SyncAttachments();
        }

        private void SyncAttachments()
        {
            attachmentItems.Clear();
            foreach (var path in viewModel.Attachments)
                attachmentItems.Add(new MailAttachment { Name = System.IO.Path.GetFileName(path), LocalPath = path });
        }

        /// <summary>Cc hidden: its Bcc goes with it.</summary>
        private void CollapsedMenu() => dpBcc.Visibility = Visibility.Collapsed;

        private void ToggleBccVisibility()
        {
            if (dpBcc.Visibility == Visibility.Visible)
            {
                dpBcc.Visibility = Visibility.Collapsed;
                return;
            }
            SetBccVisible();
        }

        private Task OpenAddressBookPopup()
        {
            mleTo.IsPopupOpen = true;
            return Task.CompletedTask;
        }

        /// <summary>Auto-save starts once the window has shown the mail.</summary>
        private void RunAutoSavedTask()
        {
            StartAutoSave();
            ResumeAutoSave();
        }

        /// <summary>The editor's text; null while the editor page is not loaded (the view model's own text then).</summary>
        private Task<string> GetHtml() => mecEditorControl.IsEditorReady ? mecEditorControl.GetHtmlContent() : Task.FromResult<string>(null);

        #endregion

        #region Sender

        /// <summary>The From option dialog (name, address and Reply-To); false when there is no account to send from.</summary>
        private Task<bool> EditFromEmailAccountAsync()
        {
            new FromOptionDialog(this, viewModel).ShowDialog();
            cbeFrom.EditValue = viewModel.Sender;
            return Task.FromResult(viewModel.Senders.Any());
        }

        private Task ShowFromList(MailSendVM mailSendVM) => EditFromEmailAccountAsync();

        private void SelectFromEmailAddress(MailSenderViewItem item) => viewModel.Sender = item;

        #endregion

        #region Sending

        /// <summary>Checks the recipients and the sender; a refusal is shown and nothing is sent.</summary>
        private bool BeforeSend()
        {
            try
            {
                viewModel.PrepareSend();
                return true;
            }
            catch (InputInvalidException exception)
            {
                MessageDialog.Show(exception.Message, this, MessageDialogType.Error);
                return false;
            }
        }

        private Task SendAsync()
        {
            ButtonSave_Click(this, null);
            return Task.CompletedTask;
        }

        /// <summary>Takes the editor's text into the mail.</summary>
        private async Task ApplyEditorContentsAsync()
        {
            IsEnabled = false;
            if (mecEditorControl.IsEditorReady)
                viewModel.TakeEditorHtml(await GetHtml());
        }

        private void RestoreEditorState() => IsEnabled = true;

        /// <summary>A sent mail is saved as a draft no more.</summary>
        private void OnMailSent()
        {
            StopAutoSave();
            HasUnsavedChanges = false;
        }

        /// <summary>This program offers no further step once a mail is sent.</summary>
        private Task<bool> ConfirmAfterSendAsync() => Task.FromResult(false);

        private void RunAfterSend()
        {
        }

        private Task MoveFocusToEditorAsync() => mecEditorControl.SetContentFocusAsync();

        private Task ReloadAsync() => LoadEditorContentsAsync();

        private void ShowCardEditorWindow(ICardItem cardItem) => EditCard(cardItem);

        #endregion

        #region Closing

        /// <summary>Shows the window as a dialog; once its mail is sent it answers true.</summary>
        public new bool? ShowDialog()
        {
            shownAsDialog = true;
            return base.ShowDialog();
        }

        /// <summary>A sent mail closes the window: a dialog answers true (a window shown on its own has no answer to give).</summary>
        private void CloseAfterSend()
        {
            if (shownAsDialog)
                DialogResult = true;
            else
                CloseConfirmed();
        }

        /// <summary>Closes the window past the unsaved-content check (the check has run).</summary>
        private void CloseConfirmed()
        {
            closeConfirmed = true;
            Close();
        }

        private static class PendingWorkWaiter
        {
            public static Task WaitAsync(MailSendWindow window) => window.autoSaveTask;
        }

        private static class CloseConditionChecker
        {
            public static Task<bool> CheckAsync(MailSendWindow window) => window.HasUnsavedContent();
        }

        private static class DraftCloseSaver
        {
            public static Task<bool> SaveAsync(MailSendWindow window) => window.TryPrepareAsync();
        }

        private static class DraftStorer
        {
            public static Task StoreAsync(MailSendWindow window) => window.SaveDraft();
        }

        private static class BaseWindowCloser
        {
            public static void Run(MailSendWindow window) => window.CloseConfirmed();
        }

        private static class CloseStateResetter
        {
            public static void Reset(MailSendWindow window) => window.RestoreEditorState();
        }

        #endregion
    }

    public static class MailAccountFactoryExtensions
    {
        /// <summary>The program's view model factory, which made the account.</summary>
        public static IViewModelFactory GetEntityFactory(this MailAccountVM account) => MessageLauncher.ViewModelFactory.GetInstance();
    }

    /// <summary>The sender list's last entry: it opens the From option dialog.</summary>
    public class FromEmailAddress
    {
        public const string EditItemName = nameof(FromEmailAddress);

        public override string ToString() => "...";
    }
}
