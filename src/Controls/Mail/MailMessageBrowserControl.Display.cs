/*
 * Shows mail messages in an embedded browser page and keeps that page in step with the view models
 * behind it. The public entry points (both Refresh overloads, Print, ShowLogoPage and
 * ShowErrorPage) first clear the held state, which disposes any previous RefreshData. They then
 * store the new state and send one generic script request to the page. While a RefreshData is
 * current, its change events are turned into targeted update requests for flags, memo, sender and
 * card items. Navigation outside the internal page URLs, and every new-window request, is
 * cancelled and opened in the external browser.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Jaldevo.App.Controls;
using LanvaNo.Types.Card;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Circulation;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Business.Mail;

#endregion

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl : BrowserControlBase
    {
        public event EventHandler PopupMenuCloseRequested;

        public event EventHandler PrintDialogClosed;

        public event EventHandler<MessageBaseVM> DropdownMenuRequested;

        public event EventHandler<MessageBaseVM> MoveToRelatedThreadRequested;

        /// <summary>
        /// Rebuilt on every read, so the resource-type parameter reflects the current user's
        /// license at that moment.
        /// </summary>
        protected override string PageKey => this.BuildPageUrl();

        public double ZoomFactor => this.EmbeddedBrowserControl.ZoomFactor;

        /// <summary>
        /// Subscriptions are forwarded straight to the embedded browser's event, so handlers are
        /// attached there rather than stored on this control.
        /// </summary>
        public event EventHandler ZoomFactorChanged
        {
            add
            {
                this.EmbeddedBrowserControl.ZoomFactorChanged += value;
            }
            remove
            {
                this.EmbeddedBrowserControl.ZoomFactorChanged -= value;
            }
        }

        private string BuildPageUrl()
        {
            // Points at MessageDocument.html under BrowserRootPath with the query parameters
            // below, then resolves the result within the "Mail" area.
            string pageUrl = BrowserUrl.Build(AppEnvironment.Current, "MessageDocument.html", this.BrowserRootPath, this.GetUrlParams());

            return BrowserUrl.Resolve("Mail", pageUrl);
        }

        private Dictionary<string, string> GetUrlParams()
        {
            var result = new Dictionary<string, string>();

            // The parameter map holds a single entry: the high-res or low-res resource type,
            // chosen by the license flag.
            string resType = CurrentUser.Instance.LicenseInfo.IsHighResType ? ControlResources.MessageBrowserControl_Htmltype_HighRes
                : ControlResources.MessageBrowserControl_Htmltype_LowRes;

            result.Add(ControlResources.MailMessageBrowserControl_ResType, resType);

            return result;
        }

        public void SetZoomFactor(double factor)
        {
            this.EmbeddedBrowserControl.SetZoomFactor(factor);
        }

        public void OpenDevToolsWindow()
        {
            this.EmbeddedBrowserControl.OpenDevToolsWindow();
        }

        public void Refresh(MessageBaseVM messageVM, bool enableThreadView, RefreshDataMenuMode menuMode)
        {
            // Builds the data and hands it to the private Refresh, which replaces whatever data
            // was current.
            var data = GetRefreshData(messageVM, enableThreadView, menuMode);
            this.Refresh(data);
        }

        /// <summary>
        /// Shows the member's mails (those sent to him and his replies), read again each time he is
        /// picked; a member with no messages shows the logo page instead of an empty document.
        /// </summary>
        public async Task Refresh(CirculationMemberVM memberVM)
        {
            memberVM.MessageList.Clear();
            await memberVM.FetchRows(1800);
            // The check runs only after the awaited fetch has completed, so it sees the freshly
            // read rows.
            if (GetMessageBaseVMs(memberVM).Any())
            {
                var data = GetRefreshData(memberVM);
                this.Refresh(data);
            }
            else
            {
                this.ShowLogoPage();
            }
        }

        public void Print(MessageBaseVM messageVM)
        {
            var data = GetRefreshData(messageVM, true, RefreshDataMenuMode.MessageDetail);
            // Print mode is set before the data is stored, so the page reload already sees it;
            // thread view is on and the menu mode is MessageDetail.
            data.IsPrintMode = true;

            this.Refresh(data);
        }

        private void Refresh(RefreshData data)
        {
            // The old data is disposed before the new one is stored and subscribed, so at most one
            // RefreshData is current and forwarding events.
            this.ClearState();

            this.currentData = data;

            // Handlers are attached before ClearContent is sent, so changes raised while the page
            // reloads are still forwarded.
            data.MessagePropertyChanged += this.Data_MessagePropertyChanged;
            data.ThreadMessageCollectionChanged += this.Data_ThreadMessageCollectionChanged;
            data.MessageCardItemChanged += this.Data_MessageCardItemChanged;

            this.ExecuteGenericScript(BrowserControlRequests.ClearContent);
        }

        public void ShowLogoPage()
        {
            this.ClearState();

            this.ExecuteGenericScript(BrowserControlRequests.ShowLogo);
        }

        public void ShowErrorPage(string message, Action reloadAction)
        {
            this.ClearState();

            // Set after ClearState, because ClearState nulls these fields.
            this.errorMessage = message;
            this.reloadFromError = reloadAction;
            this.ExecuteGenericScript(BrowserControlRequests.ShowError);
        }

        private void ClearState()
        {
            // currentData is null when nothing is shown, including after the logo or error page.
            if (this.currentData != null)
            {
                this.currentData.Dispose();
            }

            this.currentData = null;
            this.errorMessage = null;
            this.reloadFromError = null;
        }

        public void RefreshBody(MessageBaseVM messageVM)
        {
            // After the logo or error page there is no message document to update, so the call
            // does nothing.
            if (this.currentData is null) { return; }

            var html = UpdateBodyContent(this.currentData, messageVM);

            this.ExecuteGenericScript(BrowserControlRequests.ReloadBodyContent, ConvertToResponseObj(this, messageVM, html));
        }

        public void CloseImageDialog()
        {
            this.ExecuteGenericScript(BrowserControlRequests.CloseImageDialog);
        }

        protected override void InitializeBrowser()
        {
            base.InitializeBrowser();

            // The saved right-panel zoom option is converted to a document zoom factor before it
            // is applied.
            this.EmbeddedBrowserControl.SetZoomFactor(ConvertToDocumentZoomFactor(LayoutOptions.Current.MailRightPanelZoom));
            this.EmbeddedBrowserControl.NewWindowRequested += this.BrowserControl_NewWindowRequested;
            this.EmbeddedBrowserControl.NavigationStarting += this.BrowserControl_NavigationStarting;
        }

        protected override void ConfigureBrowserEvents()
        {
            base.ConfigureBrowserEvents();

            // Detaches the handlers that InitializeBrowser attached and then drops the held data
            // and error state.
            this.EmbeddedBrowserControl.NewWindowRequested -= this.BrowserControl_NewWindowRequested;
            this.EmbeddedBrowserControl.NavigationStarting -= this.BrowserControl_NavigationStarting;

            this.ClearState();
        }

        private void BrowserControl_NavigationStarting(object sender, NavigationStartingEventArgs e)
        {
            // Internal URLs load in place; any other navigation is cancelled and shown in the
            // external browser instead.
            if (BrowserUrl.IsInternal(e.Uri)) { return; }

            e.Cancel = true;
            ExternalBrowser.Open(BrowserUrl.ToUri(e.Uri));
        }

        private void BrowserControl_NewWindowRequested(object sender, NewWindowRequestedEventArgs e)
        {
            // Unlike navigation, every new-window request is cancelled, internal or not.
            e.Cancel = true;

            ExternalBrowser.Open(BrowserUrl.ToUri(e.Uri));
        }

        private void Data_MessagePropertyChanged(MessageBaseVM messageVM, PropertyChangedEventArgs e)
        {
            // Only three kinds of change reach the page: any name in flagProperties sends one flag
            // update, Alarm sends the memo text, and From sends the sender detail. All other
            // property changes are ignored.
            if (flagProperties.Contains(e.PropertyName))
            {
                this.ExecuteGenericScript(BrowserControlRequests.UpdateMessageFlag, ConvertToMessageFlagResponseObj(this, messageVM));
            }
            else if (e.PropertyName == nameof(MessageBaseVM.Alarm))
            {
                var popupReq = new MessageMemoResponseObj();
                // The memo request pairs the message's id object with the alarm text built from
                // the view model.
                popupReq.Id = ConvertToResponseObj(this, messageVM);
                popupReq.Memo = ConvertToMessageAlarmText(messageVM);

                this.ExecuteGenericScript(BrowserControlRequests.UpdateMemo, popupReq);
            }
            else if (e.PropertyName == nameof(MailMessageVM.From))
            {
                var updateReq = new MessageFromUpdateResponseObj();
                updateReq.Id = ConvertToResponseObj(this, messageVM);
                updateReq.FromDetail = ConvertToMessageMailFrom(this, messageVM);

                this.ExecuteGenericScript(BrowserControlRequests.UpdateMessageFrom, updateReq);
            }
        }

        private void Data_MessageCardItemChanged(MessageBaseVM messageVM, NotifyCollectionChangedEventArgs e)
        {
            // Only Move, Add and Remove are forwarded; Replace and Reset match no case and send
            // nothing.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    {
                        var updateReq = new MessageCardItemsUpdateResponseObj();
                        updateReq.Id = ConvertToResponseObj(this, messageVM);
                        updateReq.Action = nameof(NotifyCollectionChangedAction.Move);
                        // A move sends the new index and the moved items, but not the old index.
                        updateReq.Index = e.NewStartingIndex;
                        updateReq.Items = e.NewItems
                           .OfType<ICardItem>().Select(x => this.Convert(x)).ToList();

                        this.ExecuteGenericScript(BrowserControlRequests.UpdateMessageCardItems, updateReq);
                        break;
                    }
                case NotifyCollectionChangedAction.Add:
                    {
                        var updateReq = new MessageCardItemsUpdateResponseObj();
                        updateReq.Id = ConvertToResponseObj(this, messageVM);
                        updateReq.Action = nameof(NotifyCollectionChangedAction.Add);
                        // For an add, NewStartingIndex tells the page where to insert the
                        // converted items; items that are not ICardItem are dropped by OfType.
                        updateReq.Index = e.NewStartingIndex;
                        updateReq.Items = e.NewItems
                            .OfType<ICardItem>().Select(x => this.Convert(x)).ToList();

                        this.ExecuteGenericScript(BrowserControlRequests.UpdateMessageCardItems, updateReq);
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        var updateReq = new MessageCardItemsUpdateResponseObj();
                        updateReq.Id = ConvertToResponseObj(this, messageVM);
                        updateReq.Action = nameof(NotifyCollectionChangedAction.Remove);
                        // A remove sends only a position and a count, with no items. For example,
                        // removing 2 items starting at index 3 sends Index 3 and Count 2.
                        updateReq.Index = e.OldStartingIndex;
                        updateReq.Count = e.OldItems.Count;

                        this.ExecuteGenericScript(BrowserControlRequests.UpdateMessageCardItems, updateReq);
                        break;
                    }
            }
        }
    }
}
