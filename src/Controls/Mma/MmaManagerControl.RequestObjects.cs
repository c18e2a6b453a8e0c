/*
 * Partial part of the Mma manager control with helpers to run card analysis, open the manager
 * window and open mail account options, plus private property-bag types for request parameters.
 * The analysis helper falls back to the account options helper when the view model reports no
 * analyzable accounts. The request types carry card, AIS filter, mail, text, link, pause and
 * import parameters and hold no logic.
 */
using Jaldevo.App.Controls;
using Jaldevo.App.Web;
using LanvaNo.Types;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Windows;
using LanvaNo.Windows.Mma;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mma
{
    public partial class MmaManagerControl : BrowserControlBase, IMessageHost
    {
        /// <summary>
        /// Runs card analysis through the view model, passing true, and awaits it so a failure
        /// surfaces here.
        /// </summary>
        private async Task AnalyzeMailAccountsAsync()
        {
            try // 분석 할 계정이 없을 때 예외처리
            {
                await ViewModel.MmaCardAnalyze(true);
            }
            catch (MmaManagerVM.NoAnalyzableAccountsException)
            {
                // Sends the user to the account options on the Mma page instead of letting the
                // exception escape.
                await OpenAccountOptionsAsync();
            }
        }

        /// <summary>
        /// Centers the manager window on the window that hosts this control and always reports
        /// success once the show call returns.
        /// </summary>
        private ApiResult ShowManagerWindow()
        {
            MmaManagerWindow.ShowWindow(new ShowOption(Window.GetWindow(this), WindowStartupLocation.CenterOwner), null);
            return ApiResult.Ok();
        }

        /// <summary>
        /// Uses only the first mail account from the shared mail view model; with no accounts the
        /// method returns without opening anything.
        /// </summary>
        private async Task OpenAccountOptionsAsync()
        {
            var account = MessageLauncher.ViewModelFactory.GetInstance().MailVM.MailAccounts.FirstOrDefault();
            if (account == null)
                return;

            await MessageLauncher.ViewModelFactory.GetInstance().MailVM.OpenAccountOptionsAsync(account, Window.GetWindow(this), OptionPage.Mma);
        }

        private class CardRequestObj
        {
            public string? CardType { get; set; }
            public int? CardId { get; set; }
        }

        /// <summary>
        /// Card identification inherited from CardRequestObj plus a CreateNew flag.
        /// </summary>
        private class SaveToVesselRequestObj : CardRequestObj
        {
            public bool CreateNew { get; set; }
        }

        private class CardsRequestObj
        {
            public string? CardType { get; set; }
            public List<int>? CardIds { get; set; }
        }

        /// <summary>
        /// Both filter fields may be null, while SelectedAisPeriodIndex is non-nullable and stays 0
        /// when not set.
        /// </summary>
        private class AisFullMapRequestObj
        {
            public int? FilterId { get; set; }
            public MmaAisFilterObj? Filter { get; set; }

            public int SelectedAisPeriodIndex { get; set; }
        }

        private class UnanalyzedMailsRequestObj
        {
            public string? AccountSid { get; set; }
            public List<string>? MailSids { get; set; }
        }

        private class CopyTextRequestObj
        {
            public string? Text { get; set; }
        }

        private class OpenLinkRequestObj
        {
            public string? Url { get; set; }
        }

        private class PauseAnalysisRequestObj
        {
            public int? Minutes { get; set; }
        }

        /// <summary>
        /// Each flag picks one kind of data to import from FileName.
        /// </summary>
        private class ImportMmaRequestObj
        {
            public bool MailAccount { get; set; }
            public bool CardFilter { get; set; }
            public bool AisFilter { get; set; }
            public bool UserArea { get; set; }

            public string? FileName { get; set; }
        }
    }
}
