/*
 * Handles main-window actions that start outside the normal tab flow: opening a project from a
 * link code, showing tonnage card windows, checking the updater for new files, opening a mail from
 * a notification, and a periodic purge of old cards. Most entry points first pass login checks and
 * stop quietly when those fail. Card windows refresh the card list before they show an item. The
 * purge timer sets its own next interval from each run's result.
 */
using MessageModel.Api;
using Jaldevo.App.MessageBoxes;
using Jaldevo.App.Windows;
using Jaldevo.Common.Helpers;
using Jaldevo.Common.Types;
using Jaldevo.Core;
using Jaldevo.Core.Extensions;
using Jaldevo.Model.Project.Request;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using LanvaNo.Types.Card.Tonnage;
using DevExpress.Xpf.Editors;
using LanvaNo.Logic;
using LanvaNo.Types.Updater.Config;
using LanvaNo.ViewModel.Application.Command;
using LanvaNo.ViewModel.Card.Tonnage;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Message.Notification.Event;
using LanvaNo.ViewModel.Project;
using LanvaNo.ViewModel.Project.ProjectTask;
using Jaldevo.Common.Events;
using LanvaNo.Enums.Application;
using LanvaNo.Extensions;
using LanvaNo.Models;
using LanvaNo.Request.Settings;
using LanvaNo.Services;
using LanvaNo.Types.Card;
using LanvaNo.UserControls;
using LanvaNo.ViewModel.Card;

namespace LanvaNo.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        private async Task OpenProject(string linkCode)
        {
            // Both the KYC check and the regular login check must pass; if either fails, the
            // method ends without further action here.
            if (this.CheckExistKycLogin())
            {
                if (this.CheckExistLogin())
                {
                    // Switches to the project tab first; if the switch is refused, the link code
                    // is not processed.
                    if (!await this.ChangeTab(CirculationCommandKind.Project)) return;
                    ProjectLinkVM projectLink = viewModel.CreateProjectLink();
                    projectLink.SetMailing(this.SelectedMailingId);
                    
                    // A null preview is treated as an invalid code, so the user gets an alert
                    // instead of a mail list.
                    var project = await projectLink.PreviewSyncState(linkCode);
                    if(project == null)
                    {
                        this.AlertInTopRight("Check project link code.");
                    }
                    else
                    {
                        MessageApi.ShowProjectMailList(project, this, ProjectSyncType.Manual);
                    }
                }
            }
        }

        private async Task ShowCardItemWindow(BaseTonnageItemVM baseCardItemVM, WindowPosition windowPosition)
        {
            // The null-conditional makes a null view model and a view model without a tonnage item
            // both end the call silently.
            var cardItem = baseCardItemVM?.TonnageItem;
            if (cardItem != null)
            {
                if (this.CheckExistLogin(windowPosition))
                {
                    // Loading, refreshing and showing run in this order, each awaited before the
                    // next starts.
                    await this.LoadCardItemAsync(baseCardItemVM, cardItem);
                    await this.FetchAndRefreshCardItems();
                    await this.ShowCardItemAsync(baseCardItemVM, cardItem);
                }
            }
        }

        private async Task ShowCardItemWindow(TonnageItem cardItem, WindowPosition windowPosition)
        {
            if (cardItem != null)
            {
                if (this.CheckExistLogin(windowPosition))
                {
                    await this.FetchAndRefreshCardItems();
                    // Unlike the view-model overload, the vessel comes from the current voyage
                    // data and is stored as the active selection after the window opens.
                    var selectedvessel = ShipData.ShipInformations.Voyage();
                    MessageApi.ShowCardItemWindow(cardItem, selectedvessel, true);

                    ActiveCardHelper.SetSelectedVessel(selectedvessel, this);
                }
            }
        }

        public async Task<bool> LoadLatestChangelogs(Progress.ProgressDialogController progressBar = null)
        {
            // Clearing first keeps repeated calls from stacking files left over from earlier
            // checks.
            updaterDownloadedFiles.Clear();
            updaterDownloadedFiles.AddRange(await updater.GetNewUpdateFiles());
            // The tooltip is set to null when no files were found, so an empty result removes an
            // earlier update hint.
            SbUpdate.ChangelogToolTip = updaterDownloadedFiles.Any() ? "New Update is Available" : null; 

            return updaterDownloadedFiles.Any();
        }

        private async void OnMailNotificationClick(object sender, MailNotificationClickEventArgs e)
        {
            if (this.CheckExistKycLogin())
            {
                // The window is shown before the mail loads and activated afterwards, so it comes
                // to the front with the mail open.
                this.Show();
                await this.mailControl.ShowMail(e.MailAccountId, e.MailId);
                this.Activate();
            }
        }


        #region OLD_CARDS_TIMER

        private async void OldCardsDeleteTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Deletion runs only while the window is not active.
                if (!this.WindowIsActive())
                {
                    // Adds this run's deleted count to the stored count: 2 earlier plus 3 now
                    // gives 5, so the next tick comes in 30 minutes, while 0 plus 0 backs off to 6
                    // hours.
                    var sumTodayDeletedCards = this.oldCardsDeletedCount + await viewModel.DeleteAllOldCards(base.oldCardsDeleteDays);
                    if (sumTodayDeletedCards > 0)
                    {
                        base.oldCardsDeleteTimer.Interval = TimeSpan.FromMinutes(30);
                    }
                    else
                    {
                        base.oldCardsDeleteTimer.Interval = TimeSpan.FromHours(6);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, since this async void handler has no
                // caller to observe them.
                JaldevoLogger.Error(ex, ex.Message, "OldCardsDeleteTimer_Tick");
            }
        }
        #endregion
    }
}
