/*
 * Wires the main window to notification clicks, external link handling, periodic removal of old
 * cards and per-account unanalyzed-message events. Notification clicks are dispatched by concrete
 * notification type to the mail or Mma view model, and link handlers first select the matching
 * tab, then delegate to a view model. A DispatcherTimer deletes old cards every ten seconds
 * between StartOldCardsDeleteTimer and StopOldCardsDeleteTimer. The set
 * unanalyzedSubscribedAccounts tracks which accounts carry the UnanalyzedMessageAdded handler, so
 * that handler is attached at most once per account and can be detached in full by
 * FinalizeUnanalyzedMessageSubscription.
 */
using Jaldevo.App.Extensions;
using Jaldevo.App.Windows;
using LanvaNo.Constants;
using LanvaNo.Controls.CSEditor;
using LanvaNo.Converters;
using LanvaNo.Controls.Mail;
using LanvaNo.DependencyInjection;
using LanvaNo.Settings;
using LanvaNo.Types.Mma;
using LanvaNo.Ui.Extensions;
using LanvaNo.UnitOfWork;
using LanvaNo.Utilties;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.CSEditor;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using Jaldevo.App.Views;
using LanvaNo.Controls;
using Jaldevo.Mma.Utilties;

namespace LanvaNo.Windows
{
    public partial class MainWindow : BaseWindow
    {
        #region Event Handlers

        private async void OffNotification_Click(object sender, RoutedEventArgs e)
        {
            // The prefix increment writes the new count into the settings before it is passed on,
            // so both hold the same value: a count of 2 becomes 3, and 3 is sent to the service.
            await JaldevoNotifierService.SetTurnoffCountAsync(++JaldevoNotifierSettings.TurnoffCount);
        }

        /// <summary>
        /// Any notification type not listed here yields null, which is passed on unchanged as the
        /// optional filter.
        /// </summary>
        private static MmaFilterType? GetMmaFilterType(string notificationType)
        {
            if (notificationType == NotificationTypes.AllMmaMessagesUndoneNotification)
            {
                return MmaFilterType.AllUndone;
            }
            if (notificationType == NotificationTypes.AllMmaMessagesNotification)
            {
                return MmaFilterType.All;
            }
            if (notificationType == NotificationTypes.ReminderMmaTimeIsUpNotification)
            {
                return MmaFilterType.ReminderTimeIsUp;
            }
            if (notificationType == NotificationTypes.PendingMmaRequestNotification)
            {
                return MmaFilterType.PendingRequest;
            }
            return null;
        }

        private void MailControl_VisibleModeChanged(object sender, VisibleMode visibleMode)
        {
            // Each visible mode change persists the window state at once.
            SaveWindowState();
        }

        private void SbFeedback_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception while opening the feedback page is caught and shown as a generic
                // application error instead of escaping the click handler.
                this.OpenUriInBrowser(FeedbackUris.KeenEon, MainWindowResources.KeenEonFeedback, "");
            }
            catch
            {
                ErrorHandler.ShowAppError(this.GetWindowUnitOfWork());
            }
        }

        private async void MailVM_NotificationClick(object sender, MailNotificationClickEventArgs e)
        {
            // Notifications are processed one after another, each awaited before the next, and
            // notifications of any other type are skipped.
            foreach (var notification in e.Notifications)
            {
                if (notification is NewMmaEmailArrivalNotification)
                {
                    var emailArrivalNotification = notification as NewMmaEmailArrivalNotification;

                    // Message actions are allowed only when the click is a Select or a Read.
                    var allowMessageActionsForMyanalyzes = e.ProcessType == ProcessType.Select || e.ProcessType == ProcessType.Read;
                    var filterType = GetMmaFilterType(notification.Type);

                    await MmaVM.ProcessNewMmaEmailArrivalNotificationAsync(emailArrivalNotification, filterType, allowMessageActionsForMyanalyzes);
                }
                else if (notification is NewReceivedEmailNotification)
                {
                    var newReceivedEmailNotification = notification as NewReceivedEmailNotification;

                    await MailVM.ProcessNewReceivedMailNotificationAsync(newReceivedEmailNotification, e.ProcessType == ProcessType.Select);
                    SetMailTabSelected();
                }
                else if (notification is ReminderAlarmNotification)
                {
                    // A reminder closes the overlay popup, sets the selected mailbox id to -1 and
                    // then requests all Mma messages.
                    overlayPopup.IsOpen = false;
                    MailVM.SelectedMailboxId = -1;
                    await MmaVM.ProcessUserRequestAsync(UserRequest.MmaRequestAll);
                }
            }
        }

        /// <summary>Opens the webcal link.</summary>
        /// <param name="link">The link.</param>
        public async Task ProcessWebcalLinkAsync(string link)
        {
            SetProjectTabSelected();
            const TemplateType templateType = TemplateType.WebCalendar;
            await OpenNewQuickCardAsync(templateType, null, null, true, link);
        }

        /// <summary>Opens the mail to link.</summary>
        /// <param name="link">The link.</param>
        public async Task ProcessMailToLinkAsync(string link)
        {
            SetMailTabSelected();

            // Every occurrence of "mailto:" is removed, not only a leading one, so "mailto:x"
            // becomes "x".
            var url = link.Replace("mailto:", "");
            await MmaVM.OpenNewMessageAsync(true, url);
        }

        /// <summary>Searches the project comment with mail.</summary>
        /// <param name="projectId">The project id.</param>
        /// <param name="mailGuid">The mail guid.</param>
        /// <param name="mailSubject">The mail subject.</param>
        public async Task SearchProjectCommentWithMail(int projectId, string mailGuid, string mailSubject)
        {
            SetProjectTabSelected();
            await CeVM.SearchProjectCommentWithMail(projectId, mailGuid, mailSubject);
        }

        /// <summary>Processes the nem eml file.</summary>
        /// <param name="nemlFilePath">The neml file path.</param>
        public async Task ProcessNemlFileAsync(string nemlFilePath)
        {
            SetProjectTabSelected();
            await CeVM.OpenProjectMailCommentsAsync(nemlFilePath);
        }
        #endregion Event Handlers

        #region Methods

        #region Delete old cards
        private void StartOldCardsDeleteTimer()
        {
            // A new timer is created on each call, and its Tick runs on the dispatcher thread.
            oldCardsDeleteTimer = new DispatcherTimer();
            oldCardsDeleteTimer.Tick += DeleteOldCardsInBackground;
            oldCardsDeleteTimer.Interval = TimeSpan.FromSeconds(10);
            oldCardsDeleteTimer.Start();
        }
        private void StopOldCardsDeleteTimer()
        {
            // Start must have run first, because this dereferences the timer field.
            oldCardsDeleteTimer.Stop();
        }
        private async void DeleteOldCardsInBackground(object sender, EventArgs e)
        {
            // Asks for items older than the lifetime in hours that have no cloud item, then
            // deletes exactly that list.
            var idents = await CeVM.GetOldIdentsWithoutCloudItemAsync(CSEditorTreeViewModel.OldCardLifetimeInHours);
            await CeVM.DeleteCSEditorItems(idents, false, true);
        }
        #endregion Delete old cards

        #region UnanalyzedMessageSubscription
        private void InitializeUnanalyzedMessageSubscription()
        {
            // The handler is attached before the first refresh so that account changes made from
            // then on trigger another refresh.
            MmaVM.AnalyzableAccountsChanged += MmaVM_AnalyzableAccountsChanged;
            RefreshUnanalyzedMessageSubscription();
        }
        private void FinalizeUnanalyzedMessageSubscription()
        {
            MmaVM.AnalyzableAccountsChanged -= MmaVM_AnalyzableAccountsChanged;
            // Detaches from every tracked account and empties the set, so a later refresh would
            // subscribe them all again.
            foreach (var ac in unanalyzedSubscribedAccounts) ac.UnanalyzedMessageAdded -= Account_UnanalyzedMessageAdded;
            unanalyzedSubscribedAccounts.Clear();
        }

        private void MmaVM_AnalyzableAccountsChanged(object sender, EventArgs e)
        => RefreshUnanalyzedMessageSubscription();

        /// <summary>
        /// First drops accounts that can no longer analyze messages, then subscribes every
        /// analyzable account from all mailboxes that is not yet in the set.
        /// </summary>
        private async void RefreshUnanalyzedMessageSubscription()
        {
            // The snapshot lets the loop remove items from the set without enumerating the set it
            // changes.
            var nonAnalyzableAccounts = unanalyzedSubscribedAccounts.Where(ac => !ac.CanUserAnalycMessages).ToArray();
            foreach (var ac in nonAnalyzableAccounts)
            {
                ac.UnanalyzedMessageAdded -= Account_UnanalyzedMessageAdded;
                unanalyzedSubscribedAccounts.Remove(ac);
            }
            var newAnalyzableAccounts = from mb in MailVM.Mailboxes
                                        from ac in mb.Accounts
                                        where ac.CanUserAnalycMessages
                                                && !unanalyzedSubscribedAccounts.Contains(ac)
                                        select ac;
            // The query reads the set through Contains, so it is materialized before the loop adds
            // to that set.
            foreach (var ac in newAnalyzableAccounts.ToArray())
            {
                ac.UnanalyzedMessageAdded += Account_UnanalyzedMessageAdded;
                unanalyzedSubscribedAccounts.Add(ac);
                // After subscribing, the messages already waiting on the account are loaded, one
                // account at a time.
                await ac.LoadUnanalyzedMessagesAsync();
            }
        }
        #endregion UnanalyzedMessageSubscription
        #endregion Methods

        private async void Account_UnanalyzedMessageAdded(object sender, LanvaNo.Types.Mail.MailMessageHeader e)
        {
            // Each added message triggers analysis of the queue, then a notification update, then
            // a model refresh, in that order.
            await MmaVM.archiveAndRestoreQueue.AnalyzeMessagesAsync();
            await MmaVM.UpdateNotificationAsync();
            await MmaVM.RefreshModelAsync();
        }
    }
}
