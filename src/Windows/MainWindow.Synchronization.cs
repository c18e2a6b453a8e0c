/*
 * Part of the main window covering mail synchronization, connection checks and refresh, updater
 * options and the vessel manager tab. Refreshing checks the updater's connection first and the
 * window's own connection second, and only then may show the login dialog.
 */
using DevExpress.Xpf.Core;
using Jaldevo.App.Windows;
using LanvaNo.Controls;
using LanvaNo.Controls.Mail;
using LanvaNo.Converters.Card;
using LanvaNo.Controls.Vessel;
using LanvaNo.Interfaces;
using LanvaNo.Windows.Helpers;
using LanvaNo.Types.Contacts;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.DragAndDrop;
using Jaldevo.Types;
using JaldevoApp.Fluent.Core.Controls.CountryCode;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanvaNo.Types.Card;

namespace LanvaNo.Windows
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        private async void EmailSynchronization()
        {
            // A null server list becomes false through the null-coalescing operator, so syncing
            // stops both when the list is null and when no server is valid.
            if ((viewModel.Account.MailServers?.Any(i => i.IsValid) ?? false) == false)
                return;

            await EmailTools.AddMails(viewModel,
                viewModel.Loader.Get(MailCard.MailAccount),
                viewModel.MessageConnection,
                OptionPage.Inbox
                );
        }

        private async Task InitializeAsync()
        {
            await CheckConnectionAsync();
        }

        private async Task RefreshAsync()
        {
            // If the updater reports no connection, a resource message is shown and the window's
            // own check is skipped.
            if (await updater.CheckConnectionAsync() == false)
            {
                ShowMessage(StringResourceLoader.GetString(24982));
                return;
            }

            if (await CheckConnectionAsync())
            {
                // The window is redrawn only when the login dialog returns false.
                if (ShowLoginDialog() == false)
                    RefreshWindow();
            }
        }

        private void ApplyUpdaterSettings()
        {
            updater.SetOptions(true, true);
        }

        private void ShowVesselManager()
        {
            // The control gets its view model from this window and its clients from the mail
            // control, and only then is placed in the tab.
            var vessel = new VesselControl();
            vessel.vm = VesselVMConverter.ToVessel(this);
            vessel.Clients = ExternClient.ToClient(mailControl);
            TiVesselManager.Content = vessel;
        }
    }
}
