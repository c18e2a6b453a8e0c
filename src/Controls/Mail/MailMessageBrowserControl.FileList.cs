/*
 * Builds the API response for a refresh of the message list. GetFileList first waits for the
 * refresh's own message task, then for the tasks of the shared latest-message view model, and
 * turns the messages into response objects along with the latest message number. After each wait
 * it asks MailMessageRefreshDataFunc.IsNewestRefreshData about the refresh, and when that returns
 * false it answers with an OK result whose payload is null instead of building a table. Every path
 * that completes returns ApiResult.OK, so a caller tells an abandoned refresh from a real one by
 * the null payload.
 */
using DevExpress.Office.History;
using DevExpress.Xpo;
using ExCSS;
using Ical.Net.DataTypes;
using Microsoft.Identity.Client;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Jaldevo.App;
using Jaldevo.App.DataModel.Project;
using Jaldevo.App.GenericUIElement;
using Jaldevo.App.Web.Environment;
using Jaldevo.Core;
using Jaldevo.Extensions;
using LanvaNo.Controls.Enums;
using LanvaNo.Controls.UIElement;
using LanvaNo.Controls.UIElement.Dialog;
using LanvaNo.UIElement.Components.Autocomplete;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using LanvaNo.ViewModel.MailMessageBrowserForwardingRule;
using LanvaNo.ViewModel.MailMessageBrowserSignature;
using LanvaNo.ViewModel.Project;
using LanvaNo.Windows;
using LanvaNo.Windows.Mail;
using Jaldevo.Net.ExchangeWebService;
using Jaldevo.Net.Mail;
using LanvaNo.DataAccess;
using Jaldevo.Net.Util;
using Jaldevo.Server.IntegratedAuthentication;
using Jaldevo.Server.MailService.Controllers;
using Jaldevo.Server.MailService.Proxies;
using Jaldevo.Types.DataModel;
using Jaldevo.Types.Foundation;
using System;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Diagram;
using DevExpress.Xpf.Office.Services.History;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraScheduler.Outlook.Native;
using DevExpress.Xpf.Editors;
using Jaldevo.App.Mvvm;
using Jaldevo.App.Mvvm.MessageModule;
using Jaldevo.App.UIElement.Dialog;
using Jaldevo.App.Web;
using System.Net.Http;
using LanvaNo.Controls.Mail.Contact;
using LanvaNo.Controls.Mail.ForwardingRule;
using Jaldevo.Net.Security;
using DevExpress.Xpf.Core.FilteringUI;
using Jaldevo.App.Windows;
using LanvaNo.ViewModel.Document;
using LanvaNo.Windows.Project.ProjectFolder;
using System.Windows.Controls;
using LanvaNo.Types.MessageBaseVM;
using DevExpress.XtraRichEdit.Model;
using LanvaNo.Controls.UIElement.ContextMenu;
using LanvaNo.Windows.MessageBox;
using LanvaNo.Controls.UIElement.MessageBox;
using LanvaNo.ViewModel.Mail.MailForwardLog;
using LanvaNo.ViewModel.MailMessageBrowserForwardingRule.RuleUseLocation;
using LanvaNo.Controls.Mail.Contact.ProjectContact;
using LanvaNo.ViewModel.Contact.ProjectContact;
using LanvaNo.Controls.UIElement.Component;
using Jaldevo.Net;
using Newtonsoft.Json;
using DevExpress.Xpf.Grid;
using Jaldevo.App.Security;
using Jaldevo.App.Security.DataModel;
using LanvaNo.Controls.Mail;
using LanvaNo.ViewModel.User;
using LanvaNo.Controls.Project;
using LanvaNo.ViewModel.Mail.Enums;
using LanvaNo.Converter;
using LanvaNo.Controls.UIElement.Report;
using MailMessage = Jaldevo.Net.Mail.MailMessage;
using LanvaNo.Models.Mail.MailBody;
using LanvaNo.Controls.Mail.EmailListVersionControl;
using LanvaNo.Controls.UIElement.Tabs;
using LanvaNo.Aggregator.MailMessageBrowserTags;
using LanvaNo.ViewModel.MailMessageBrowserTags;
using LanvaNo.Models.Mail.MailBody.DocumentDownload;
using LanvaNo.Controls.Mail.MailAutoFile;
using LanvaNo.UIElement.Components.Project;
using LanvaNo.ViewModel.MailMessageBrowserTags.TagUseLocation;
using LanvaNo.Controls.UIElement.Components;
using System.Windows.Controls.Primitives;
using LanvaNo.DataModel.Mail;
using LanvaNo.Windows.Mail.Contact;
using LanvaNo.Windows.Generic;
using DevExpress.Pdf;
using Jaldevo.Net.InternetMessageFormat;
using LanvaNo.Controls.UIElement.Tab;
using LanvaNo.ViewModel.Project.ProjectFile;
using LanvaNo.ViewModel.Mail.InComingEmailManage;
using DevExpress.Xpf.Grid.TreeList;
using LanvaNo.Controls.Mail.InComingEmailManage;
using LanvaNo.ViewModel.Mail.BccEmailAccountManage;
using Jaldevo.App.Web.ItemSchedule;
using LanvaNo.DataAccess.Mail;
using LanvaNo.Logic.Mail.ExchangeActiveSyncService;
using LanvaNo.Logic.Mail.PersonalEmail.PersonalMailService;
using DevExpress.Pdf.Native;
using JaldevoApp.Web;
using DevExpress.Xpf.Editors.Popups;
using LanvaNo.Models.Mail.MailBody.Calendar;
using Jaldevo.Server.Mail.Util.MailBuilder;
using LanvaNo.React.Services.Api;
using LanvaNo.DataModel.Mail.Contact.MailContact;
using LanvaNo.Types.Mail;
using Jaldevo.Net.RazorTemplate.Service;
using JaldevoSeal;
using LanvaNo.Controls.Mail.UIElement.UIComponent;
using LanvaNo.ViewModel.Mail.UIComponent;
using LanvaNo.Controls.Mail.Helper;
using LanvaNo.Controls.Mail.Project;
using LanvaNo.Logic.RequestHelper;
using DevExpress.Xpf.Core.Native;
using LanvaNo.Windows.Project;
using LanvaNo.ViewModel.Project.NetworkFolder;
using Jaldevo.App.Security.Network;
using Jaldevo.Environment.Server;
using Jaldevo.Environment;
using LanvaNo.Controls.Project.ProjectLeftTreeMenu;
using LanvaNo.ViewModel.Common;
using Jaldevo.Net.ExchangeWebService.Server;
using LanvaNo.ViewModel.Mail.BatchProgress;
using LanvaNo.DataModel.Mail.MailBackup;
using MessageModel.DataModel.Mail.MailBackup;
using LanvaNo.DataModel.Project;
using Ical.Net.Extensions;
using System.Web.UI.WebControls;
using DevExpress.Utils.Frames;
using JaldevoSeal.Core;
using System.Net.Http.Headers;
using System.Windows.Controls.Ribbon;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Controls.Ribbon.Primitives;
using LanvaNo.Windows.Mail.BatchProgress;
using MessageViewModel.Mail;
using Jaldevo.Net.Web;
using LanvaNo.Controls.Mail.MailBrowserTabsOverView;
using MessageViewModel.Mail.MailBrowsersTabsOverView;
using MessageModel.DataModel.Enums.Mail.MailBrowsersTabsOverView;
using Jaldevo.Foundation.Managed.MessageResource;
using static LanvaNo.Mvvm.MessageBrowserWindowManager;
using Jaldevo.Net.Meeting;
using LanvaNo.Logic;
using RazorEngine.Compilation.ImpromptuInterface;
using LanvaNo.Utilities.VCalendar;
using Jaldevo.App.Mvvm.MessageModule.Common;
using Jaldevo.Net.ExchangeWebService.Decoder;
using DevExpress.Xpf.LayoutControl;
using MessageViewModel.Mail.MailBrowsersMeetingTabsOverView.ContextMenu;
using LanvaNo.Controls.Mail.DataGridControl.DataGridContents;
using LanvaNo.Controls.Mail.DataGridControl;
using LanvaNo.ViewModel.Mail.DataGridControl.Column;
using LanvaNo.ViewModel.ChangeLogs;
using MessageCore.ChangeLog;
using JaldevoCore.ChangeLog;
using LanvaNo.Constant.ProgressControl.ProgressSteps;
using LanvaNo.ViewModel.ProgressControl;
using JaldevoCore;
using MessageModel.DataModel.Mail.MailBackup.Enums;
using MessageViewModel.Document.DocumentDropBox.Batch;
using LanvaNo.ViewModel.MailMessageBrowserForwardingRule.ScheduleSendingRecordForwarding;
using MessageModel.DataModel.MessageModule.Common;
using JaldevoApp;
using MessageViewModel.Contact.PrivateContact;
using MessageModel.DataModel.Mail.Contact;
using LanvaNo.Controls.Mail.MailBodyMode;
using LanvaNo.ViewModel.MailMessageBrowserTemplate;
using Jaldevo.App.Security.Component;
using MessageCore.ProgressBar;
using MessageModel.DataModel.ChangeLogs;
using Newtonsoft.Json.Linq;
using DevExpress.Data.Utils;
using Microsoft.Azure.Amqp.Framing;
using MessageModel.DataModel.Project;
using MessageModel.DataModel.Kakao;
using LanvaNo.Common.MessageBaseModel;
using MessageCore.Logger;
using Ical.Net;
using Ical.Net.CalendarComponents;

#pragma warning disable CS4014

namespace LanvaNo.Controls.Mail
{
    public partial class MailMessageBrowserControl : MailBrowserMeetingCommon
    {
        /// <summary>
        /// The response data comes only from the tuple produced by refreshData.getMessageTask. The
        /// view model's tasks only decide when the method continues; their results are never read.
        /// Nothing here catches exceptions, so a fault in any awaited task leaves this method as an
        /// exception.
        /// </summary>
        public async Task<ApiResult> GetFileList(RefreshData refreshData)
        {
            // Starts as null, but every branch below assigns it, so a completed call never returns
            // a null ApiResult.
            ApiResult apiResult = null;

            // Deconstructing the tuple takes the message list and the latest number from the same
            // task, so the response always pairs them consistently. This await also means the
            // staleness check below runs only after the messages have arrived.
            var (messages, latestMessageNo) = await refreshData.getMessageTask;

            // When IsNewestRefreshData returns false, the fetched messages are dropped without
            // being converted. Checking at this point also skips looking up the public view model
            // for a refresh that will be discarded anyway.
            if (!MailMessageRefreshDataFunc.IsNewestRefreshData(refreshData))
            {
                // A stale refresh still reports success, with a null payload, rather than an
                // error.
                apiResult = ApiResult.OK(null);
            }
            else
            {
                // The view model is looked up by the window parameter carried in refreshData, so
                // it belongs to the same browser window as this refresh.
                var latestMessageVM = AppFunc.PublicFunc.GetPublicLatestMessageVM(refreshData.MailMessageBrowserWindowParam);
                // refreshData.getMessageTask has already finished by this line, so this wait in
                // effect waits only for the view model's message task.
                await Task.WhenAll(refreshData.getMessageTask, latestMessageVM.getMessageTask);
                // Adds getLatestMessageNo to the set. Awaiting tasks that have already finished
                // returns at once, so after this line the view model's message task and its latest
                // number have both completed. Neither result is read here.
                await Task.WhenAll(refreshData.getMessageTask, latestMessageVM.getMessageTask, latestMessageVM.getLatestMessageNo);

                // The check is repeated because the awaits above yield control, and another
                // refresh may start in that time. For example, a refresh started while this one
                // waited on the view model makes this branch return the null payload.
                if (!MailMessageRefreshDataFunc.IsNewestRefreshData(refreshData))
                {
                    apiResult = ApiResult.OK(null);
                }
                else
                {
                    // This table is built only for a refresh that passed both checks.
                    MessageContextResponseObj dataTable = new MessageContextResponseObj();

                    dataTable.status = MessageContextResponseStatus.OK;
                    // Each message is converted through ConvertMessageToMessageResponseObj, and
                    // the order of messages is kept. An empty message list produces an empty list,
                    // not null.
                    dataTable.contextMenuRecordTags = messages.Select(x => ConvertMessageToMessageResponseObj(x)).ToList();
                    // The number comes from refreshData's own tuple, not from the view model's
                    // getLatestMessageNo task.
                    dataTable.latestMessageNo = latestMessageNo;
                    apiResult = ApiResult.OK(dataTable);
                }
            }

            return apiResult;
        }
    }
}
