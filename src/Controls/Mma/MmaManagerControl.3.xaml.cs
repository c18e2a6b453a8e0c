using DevExpress.Utils;
using DevExpress.Xpf.Grid;
using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using Microsoft.Web.WebView2.Core;
using Jaldevo.App.Web;
using Jaldevo.Location;
using LanvaNo;
using LanvaNo.Android;
using LanvaNo.Controls;
using LanvaNo.Controls.Mma;
using LanvaNo.Data.Mad;
using LanvaNo.Types;
using LanvaNo.Types.Area;
using LanvaNo.Types.AreaManager;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Mr;
using LanvaNo.Types.Card.Os;
using LanvaNo.Types.Card.T4;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Va;
using LanvaNo.Types.File;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Mma;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Card.Mr;
using LanvaNo.ViewModel.Card.Va;
using LanvaNo.ViewModel.Contact;
using LanvaNo.ViewModel.File;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.Mma;
using LanvaNo.ViewModel.Message;
using LanvaNo.ViewModel.Vessel;
using LanvaNo.Web;
using LanvaNo.Web.Apps;
using LanvaNo.Web.Apps.Mma;
using LanvaNo.Web.Apps.User;
using LanvaNo.Web.Message;
using LanvaNo.Windows;
using LanvaNo.Windows.Mma;
using LanvaNo.Windows.Mma.FullMap;
using Jaldevo.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static LanvaNo.ViewModel.Mma.MmaManagerVM;

namespace LanvaNo.Controls.Mma
{
    public class MmaManagerControl : BrowserControlBase, IMessageHost
    {
        private async Task AnalyzeMailAccountsAsync()
        {
            try // 분석 할 계정이 없을 때 예외처리
            {
                // Passing true starts the analysis. If no mailbox qualifies, the call throws
                // NoAnalyzableAccountsException instead of returning, and the catch below handles
                // that.
                await Api.MmaCardAnalyze(true);
            }
            catch (MmaVM.NoAnalyzableAccountsException)
            {
                // No account qualifies, so the account options open on the Mma page. This gives
                // the user a place to set up a mailbox for analysis instead of seeing a failure.
                await OpenAccountOptionsAsync();
            }
        }

        private void ShowManagerWindow()
        {
            // The window is centred on the window that hosts this control. If the control is not
            // in a window yet, GetWindow returns null.
            MmaManagerWindow.ShowWindow(new ShowOption(Window.GetWindow(this), WindowStartupLocation.CenterOwner), null);
        }

        private async Task OpenAccountOptionsAsync()
        {
            // Only an account with a real type that this node owns is offered. The first match in
            // MailAccounts order wins.
            var account = MainVM.Instance.Mail.MailAccounts.FirstOrDefault(a =>
                a.Account.Type != MailAccountType.None && a.Node.Status.HasFlag(NodeStatus.Owner));
            // With no owned, typed account there is nothing to configure, so the method returns
            // quietly and no options window opens.
            if (account == null)
                return;

            await MainVM.Instance.Mail.OpenAccountOptionsAsync(account, Window.GetWindow(this), OptionPage.Mma);
        }

        private class CardRequestObj
        {
            public string? CardType { get; set; }
            public int? CardId { get; set; }
        }

        /// <summary>
        /// Carries the same card type and id as CardRequestObj, plus whether a new vessel should be
        /// created.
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

        private class AisFullMapRequestObj
        {
            /// <summary>
            /// Either FilterId or Filter may arrive. Both are nullable, so each can be absent.
            /// </summary>
            public int? FilterId { get; set; }
            public MmaAisFilterObj? Filter { get; set; }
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
            /// <summary>
            /// Nullable, so a request may arrive without a duration.
            /// </summary>
            public int? Minutes { get; set; }
        }

        private class ImportMmaRequestObj
        {
            public bool MailAccount { get; set; }
            public bool CardFilter { get; set; }
            public bool AisFilter { get; set; }
            public bool UserArea { get; set; }
        }
    }
}
