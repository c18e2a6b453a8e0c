/*
 * Extends the main window with handlers for opening tonnage cards, mail account options, the
 * update button, sending and checking project mail, and periodic client statistics. The statistics
 * flow has a fixed order: client settings are loaded, and only if statistics are allowed is a
 * DispatcherTimer started. Its first tick comes after a start interval and switches the timer to
 * the regular interval. Each tick then collects counts from the storages and the mail analyzer and
 * sends them.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using Jaldevo.App.Windows;
using LanvaNo.Constants;
using LanvaNo.Constants.Links;
using LanvaNo.Controls;
using LanvaNo.Converters.Project;
using LanvaNo.Extensions;
using LanvaNo.Services;
using LanvaNo.Types.Card.CalendarUser;
using LanvaNo.Types.Card.EquipmentList;
using LanvaNo.Types.Card.Multipoint;
using LanvaNo.Types.Card.OrganizationTree;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Client;
using LanvaNo.Types.Settings;
using LanvaNo.ViewModel.BaseTypes;
using LanvaNo.ViewModel.CalendarTypes;
using LanvaNo.ViewModel.CommunicationLogTypes;
using LanvaNo.ViewModel.OtherViewModels;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Thread = System.Threading.Thread;
using DevExpress.Xpf.Editors.Helpers;
using LanvaNo.Controls.ConnectionStatusControl;
using LanvaNo.Controls.CommonUserControls;
using LanvaNo.Extensions.View;
using Microsoft.Web.WebView2.Wpf;
using System.CodeDom;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.Native;
using DevExpress.Data.Filtering;
using DevExpress.Data;
using System.Windows.Resources;
using StandardResourceKey;
using DevExpress.Xpf.Layout.Core;
using System.Windows.Media.Animation;
using System.Collections.Concurrent;
using LanvaNo.Types.Card.ProductionReport;
using Jaldevo.UpdateInfrastructure.Updater;
using LanvaNo.Controls.TrendChart.Extensions;
using LanvaNo.Windows.Update;
using LanvaNo.Controls.TrendChart.Wpf.Interaction;
using DevExpress.Xpf.Editors;
using LanvaNo.Controls.TrendChart;
using LanvaNo.ViewModel;
using Jaldevo.MessageStat;
using Jaldevo.Core.Common.Tools.Extensions;
using LanvaNo.Controls.Interfaces;
using Jaldevo.Core.Common.Tools;
using static LanvaNo.Tools.MessageConstants;
using DevExpress.Xpf.Docking;
using DevExpress.Mvvm;
using System.Windows.Threading;

namespace LanvaNo.Windows
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// The createNew flag picks between creating a new tonnage card and opening the given one.
        /// Both use a position centered on the owner window.
        /// </summary>
        private async Task ShowTonnageCardAsync(TonnageItem tonnageCard, object sender, bool createNew)
        {
            WindowContext.ShowImportMessage();

            var control = sender as UserControl;
            // If sender is not a UserControl, including when it is null, the main window becomes
            // the owner.
            Window owner = control != null ? Window.GetWindow(control) : this;
            var windowPosition = owner.GetWindowPosition(WindowStartupLocation.CenterOwner);

            if (createNew)
            {
                await CreateTonnageCardAsync(windowPosition, tonnageCard);
            }
            else
            {
                await OpenTonnageCardAsync(windowPosition, tonnageCard);
            }
        }

        private async void ShowAccountOptions()
        {
            // Opens the General options page for the currently selected mail account, with this
            // window as owner.
            await viewModel.MailVM.ShowAccountOptionsAsync(viewModel.MailVM.SelectedAccount, this, OptionPage.General);
        }

        private async void sbUpdate_Click(object sender, RoutedEventArgs e)
        {
            // When the updater has already downloaded files, the update window is shown and no new
            // refresh runs.
            if (updaterDownloadedFiles.Any())
            {
                ShowUpdateWindow();
                return;
            }

            // Otherwise RefreshAsync runs through RunTaskAsync with a null argument.
            await RunTaskAsync(RefreshAsync, null);
        }

        private async Task SendMailToProjectAsync(int projectId, string mailGuid, string mailSubject)
        {
            await mailControl.SendMailToProjectAsync(projectId, mailGuid, mailSubject);
            // The project list is refreshed and project mode is turned off only after the send has
            // completed.
            RefreshProjectList();
            SetProjectMode(false);
        }

        private async Task<bool> CheckProjectMailAsync(int projectId)
        {
            return await mailControl.CheckProjectMailAsync(projectId);
        }

        private async Task StartStatisticsTimerAsync()
        {
            // Client settings are awaited before IsStatisticsAllowed is read. When it is false, no
            // timer is created and no statistics are ever sent.
            await viewModel.LoadClientSettingsAsync();

            if (!IsStatisticsAllowed)
                return;

            statisticsTimer = new DispatcherTimer();
            // The first tick waits StatisticsTimerStartInterval. The tick handler then replaces it
            // with StatisticsTimerInterval.
            statisticsTimer.Interval = StatisticsTimerStartInterval;
            statisticsTimer.Tick += StatisticsTimer_Tick;
            statisticsTimer.Start();
        }

        private async void StatisticsTimer_Tick(object sender, EventArgs e)
        {
            // The interval is set again on every tick, before any await, so every tick after the
            // first uses the regular interval.
            statisticsTimer.Interval = StatisticsTimerInterval;

            try
            {
                // Each count is awaited in turn, in the order listed. An exception in any of them
                // stops the statistics from being sent for that tick.
                var statistics = new ClientStatistics
                {
                    UserId = DataSource.UserId,
                    MailCount = await MailStorage.GetMailCountAsync(),
                    ContactCount = await ContactStorage.GetContactCountAsync(),
                    CardCount = await CardStorage.GetCardCountAsync(),
                    ProjectCount = await ProjectStorage.GetProjectCountAsync(),
                    MmaStatistics = await MailAnalyzer.GetStatisticsAsync()
                };

                StatisticsClient.Instance.SendStatistics(statistics);
            }
            catch (Exception ex)
            {
                // Failures are reported with two resource strings. The timer is not stopped, so
                // the next tick tries again.
                ErrorReporter.Report(ex, StringResourceLoader.GetString(27144), StringResourceLoader.GetString(27464));
            }
        }
    }
}
