using Jaldevo.App.Web;
using LanvaNo.Types.Card;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Card;
using LanvaNo.ViewModel.Mail;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo.Controls.Mail
{
    /// <summary>
    /// A card made from the message that the page shows: the page's card request (the card as
    /// the card page saves it) stored through the card page's handler, linked to the mail.
    /// </summary>
    internal static class MailMessageBrowserCardEngine
    {
        public static Task ShowCreateTonnageCard(MessageBaseVM messageVM, string cardArgsJson, MailMessageBrowserControl control)
            => CreateCardAsync(messageVM, cardArgsJson, CardType.Tonnage);

        public static Task ShowCreateCardCargo(MessageBaseVM messageVM, string cardArgsJson, MailMessageBrowserControl control)
            => CreateCardAsync(messageVM, cardArgsJson, CardType.Cargo);

        public static Task ShowCreateTcCard(MessageBaseVM messageVM, string cardArgsJson, MailMessageBrowserControl control)
            => CreateCardAsync(messageVM, cardArgsJson, CardType.Tc);

        /// <summary>The card stored and shown among the message's cards; a message no card can come from is refused.</summary>
        internal static async Task<ICardItem> CreateCardAsync(MessageBaseVM messageVM, string cardArgsJson, CardType cardType)
        {
            var mailInfo = messageVM.CreateCardMailInfo();
            if (mailInfo == null || !mailInfo.IsValid())
                throw new InvalidOperationException("No card can be made from this message.");
            // The message's kept cards are read before the new one is kept, which then goes in once.
            var cardItems = messageVM.CardItems;
            var handlers = new CardApiHandlers(MessagesExtension.GetService<CardPageVM>());
            var card = await handlers.CreateCard(new ApiParams(nameof(CardApiHandlers.CreateCard), JToken.Parse(string.IsNullOrEmpty(cardArgsJson) ? "{}" : cardArgsJson)), cardType, mailInfo);
            cardItems.Add(card);
            return card;
        }
    }

    /// <summary>The view's log: the program's trace.</summary>
    internal static class ExceptionUtil
    {
        public static ViewLog TryGetLogger() => ViewLog.Instance;

        internal sealed class ViewLog
        {
            public static ViewLog Instance { get; } = new ViewLog();

            public void Debug(string message) => Trace.WriteLine(message, "MailMessageBrowserControl");
        }
    }

    /// <summary>Where a request comes from: the view that shows the message.</summary>
    internal static class Visit
    {
        public static string GetId(object view) => view.GetType().Name + "#" + RuntimeHelpers.GetHashCode(view);
    }

    /// <summary>
    /// Who may open or save a message's attachments: an account's mail is the user's own; a
    /// project mail is read with the project's storage version, from the first on.
    /// </summary>
    internal static class AttachmentLogicEngine
    {
        public static bool IsAllowScanAttachment(MessageBaseVM message, int projectUseVersion, bool useLog)
            => message != null && (message is MailMessageVM || projectUseVersion > 0);

        public static bool IsAllowSaveAttachmentAs(MessageBaseVM message, int projectUseVersion, bool useLog)
            => IsAllowScanAttachment(message, projectUseVersion, useLog);
    }

    /// <summary>
    /// Safe mode: a message whose attachment the user opened is trusted, so its links open
    /// without asking again.
    /// </summary>
    internal static class MessageVMEngine
    {
        private static readonly HashSet<string> trusted = new HashSet<string>();

        public static void SetAutoSafeModeLink(string viewId, MailMessageVM message)
        {
            if (message != null)
                trusted.Add(message.GetHappenNo());
        }

        public static bool IsSafeModeLink(MessageBaseVM message) => message != null && trusted.Contains(message.GetHappenNo());
    }

    /// <summary>An attachment written to the program's temporary folder, to be opened from there.</summary>
    internal sealed class MessageAttachmentNativeEngine
    {
        public Task<(string srcFile, string fileName)> CreateTempAttachment(MailAttachment attachment)
        {
            var folder = Path.Combine(PlatformTools.GetTempDir(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var fileName = string.IsNullOrEmpty(attachment.Name) ? "attachment" : Path.GetFileName(attachment.Name);
            var path = Path.Combine(folder, fileName);
            PlatformTools.WriteFile(attachment, path);
            return Task.FromResult((path, fileName));
        }
    }

    /// <summary>Files opened with this machine's programs.</summary>
    internal static class NativeUIEngine
    {
        public static void OpenFile(string path) => PlatformTools.OpenFile(path, null);

        /// <summary>Lets the user choose the program that opens the file.</summary>
        public static void ShellExecuteAs(string path) => PlatformTools.OpenFile("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + path);
    }

    /// <summary>Saves an attachment where the user chooses.</summary>
    internal sealed class MessageAttachmentSaveAsEngine
    {
        public void RunEx(FrameworkElement owner, MailAttachment attachment)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = attachment.FileName, Title = attachment.Title, Filter = attachment.Filter };
            if (dialog.ShowDialog(Window.GetWindow(owner)) == true)
                PlatformTools.WriteFile(attachment, dialog.FileName);
        }
    }

    /// <summary>The jobs of the message's body: copy its text, open its images and links.</summary>
    internal static class MessageViewer
    {
        internal static class MailMessageEngine
        {
            public static void CopyEx(FrameworkElement owner, MailMessageVM message)
            {
                var body = message?.GetMailMessageBody();
                if (body?.Html != null)
                    Clipboard.SetText(body.IsHtml ? HtmlText(body.Html) : body.Html);
            }

            /// <summary>Images of a message in safe mode are shown once the user trusts the message.</summary>
            public static void ChangeSafeModeWithOpenEx(FrameworkElement owner, MessageBaseVM message)
            {
                if (!MessageVMEngine.IsSafeModeLink(message) && Jaldevo.Common.Windows.JaldevoBox.ShowConfirm(Window.GetWindow(owner), "Show the images of this message?"))
                    MessageVMEngine.SetAutoSafeModeLink(Visit.GetId(owner), message.MailMessageVM);
            }

            /// <summary>Opens a link of the body in this machine's browser, asking first unless the message is trusted.</summary>
            public static void OpenLinkEx(FrameworkElement owner, MessageBaseVM message, string linkUrl)
            {
                if (MessageVMEngine.IsSafeModeLink(message) || Jaldevo.Common.Windows.JaldevoBox.ShowConfirm(Window.GetWindow(owner), linkUrl))
                    ExternalBrowser.Open(new Uri(linkUrl));
            }

            private static string HtmlText(string html)
                => System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", " "));
        }
    }

    /// <summary>What the view prints: a message whose body has been read.</summary>
    internal static class MailMessageBrowserModelLogicEngine
    {
        public static bool IsPrintingTarget(MailMessageBrowserControl.RefreshData data) => data.IsPrintMode && data.messageVM?.GetSuccessMessage() != null;
    }

    /// <summary>Prints a message: its headers and text through the print dialog.</summary>
    internal static class MailMessagePrintEngine
    {
        public static void RunPrintPreview(MessageBaseVM message, bool landscape, object settings, object hwpViewer)
        {
            if (message == null) return;
            var mail = message as MailMessageVM;
            var body = message.GetMailMessageBody();
            var text = string.Join(Environment.NewLine, new[] { mail?.Subject, mail?.From, mail?.To, mail?.ReceivedDate?.ToString(), "",
                body == null ? "" : body.IsHtml ? System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(body.Html ?? "", "<[^>]+>", " ")) : body.Html });
            var dialog = new System.Windows.Controls.PrintDialog();
            if (landscape) dialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
            if (dialog.ShowDialog() != true) return;
            var document = new System.Windows.Documents.FlowDocument(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(text)))
            {
                PageWidth = dialog.PrintableAreaWidth,
                PageHeight = dialog.PrintableAreaHeight,
                ColumnWidth = dialog.PrintableAreaWidth,
            };
            dialog.PrintDocument(((System.Windows.Documents.IDocumentPaginatorSource)document).DocumentPaginator, mail?.Subject ?? "Mail");
        }
    }

    /// <summary>
    /// The record of user actions that the migration from the older program wrote; this program
    /// has no older data, so each action is only traced.
    /// </summary>
    internal static class LogMigrationEventWriteProc
    {
        public static void TryWriteEvent(object view) => Trace.WriteLine("user action", Visit.GetId(view));
    }

    /// <summary>The message page's address and the pages inside the program.</summary>
    internal static class BrowserUrl
    {
        public static string Build(AppEnvironment environment, string page, string rootPath, IDictionary<string, string> urlParams)
            => page + "?" + string.Join("&", urlParams.Append(new KeyValuePair<string, string>("env", environment.Name))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));

        public static string Resolve(string app, string pageUrl)
            => new Uri(Path.Combine(AppContext.BaseDirectory, "WebApp", app) + Path.DirectorySeparatorChar).AbsoluteUri + pageUrl;

        /// <summary>A page of the program (its WebApp folder) rather than one on the web.</summary>
        public static bool IsInternal(string uri)
            => uri != null && uri.StartsWith(new Uri(Path.Combine(AppContext.BaseDirectory, "WebApp")).AbsoluteUri, StringComparison.OrdinalIgnoreCase);

        public static Uri ToUri(string uri) => new Uri(uri);
    }

    /// <summary>Where the program runs: its name goes to the pages.</summary>
    internal sealed class AppEnvironment
    {
        public static AppEnvironment Current { get; } = new AppEnvironment();

        public string Name =>
#if DEBUG
            "debug";
#else
            "release";
#endif
    }

    /// <summary>The message page's parameter for the size of its pictures, and its two values.</summary>
    internal static class ControlResources
    {
        public const string MailMessageBrowserControl_ResType = "resType";
        public const string MessageBrowserControl_Htmltype_HighRes = "high";
        public const string MessageBrowserControl_Htmltype_LowRes = "low";
    }

    /// <summary>The requests that the view sends to its page.</summary>
    internal static class BrowserControlRequests
    {
        public const string ClearContent = "clearContent";
        public const string ShowLogo = "showLogo";
        public const string ShowError = "showError";
        public const string ReloadBodyContent = "reloadBodyContent";
        public const string CloseImageDialog = "closeImageDialog";
        public const string UpdateMessageFlag = "updateMessageFlag";
        public const string UpdateMemo = "updateMemo";
        public const string UpdateMessageFrom = "updateMessageFrom";
        public const string UpdateMessageCardItems = "updateMessageCardItems";
        public const string ReceiveData = "receiveData";
        public const string InvokeFocusHyperlink = "invokeFocusHyperlink";
    }

    /// <summary>The zoom of the mail tab's right panel, as the layout keeps it (a percentage).</summary>
    internal sealed class LayoutOptions
    {
        public static LayoutOptions Current { get; } = new LayoutOptions();

        public double MailRightPanelZoom { get; set; } = 100;
    }

    /// <summary>This machine's web browser.</summary>
    internal static class ExternalBrowser
    {
        public static void Open(Uri uri) => Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
    }

    /// <summary>The page's context: what it shows (mode), the message, or the error it shows.</summary>
    internal class MessageContextResponseObj
    {
        public string Mode { get; set; }

        public object Data { get; set; }

        public string ErrorMessage { get; set; }
    }
}

namespace LanvaNo.Controls.Mail
{
    /// <summary>The engines of the message page's own pages, by the kind the caller asks for.</summary>
    internal static class BlazorEngineFactory
    {
        public static T Create<T>() where T : class => new MessageBlazorEngine() as T;
    }

    internal interface IMessageBlazorEngine
    {
        ReScheduleEngine ReSchedule { get; }
    }

    internal sealed class MessageBlazorEngine : IMessageBlazorEngine
    {
        public ReScheduleEngine ReSchedule { get; } = new ReScheduleEngine();
    }

    internal enum ReScheduleType
    {
        Messenger,
    }

    /// <summary>
    /// Answering an invitation with another time: the invitation's event (from the message's
    /// calendar part) goes to the page, which asks the user for the new time.
    /// </summary>
    internal sealed class ReScheduleEngine
    {
        public Task MovePageAsync(ReScheduleType type, string viewId, MimeKit.MimeMessage message, ReScheduleMovePageReceiver receiver)
        {
            var calendarText = message?.BodyParts.OfType<MimeKit.TextPart>().FirstOrDefault(part => part.ContentType.IsMimeType("text", "calendar"))?.Text;
            if (calendarText == null)
                throw new InvalidOperationException("The message holds no invitation.");
            var invitation = Ical.Net.Calendar.Load(calendarText).Events.FirstOrDefault()
                ?? throw new InvalidOperationException("The message holds no invitation.");
            receiver.Receive(new
            {
                type = type.ToString(),
                viewId,
                summary = invitation.Summary,
                location = invitation.Location,
                start = invitation.DtStart?.Value,
                end = invitation.DtEnd?.Value,
            });
            return Task.CompletedTask;
        }
    }

    /// <summary>Takes the rescheduling page's answer back into the message page that asked.</summary>
    internal sealed class ReScheduleMovePageReceiver
    {
        private readonly MailMessageBrowserControl bridge;
        private readonly bool closeAfterReceive;

        public ReScheduleMovePageReceiver(MailMessageBrowserControl bridge, bool closeAfterReceive)
        {
            this.bridge = bridge;
            this.closeAfterReceive = closeAfterReceive;
        }

        public void Receive(object schedule) => bridge.PostReSchedule(schedule);
    }

    /// <summary>The back-end's project calls that the message view makes.</summary>
    internal static class JaldevoAppApi
    {
        /// <summary>The link of a project mail to the project's agenda, from the back-end server.</summary>
        public static Task<JObject> Agenda_Message_GetLink(string companyToken, string messageId, string projectId, string itemId)
            => WebClient.GetInstance().PostAsync<JObject>("api/projects/agenda-link", new { companyToken, messageId, projectId, itemId });
    }

    /// <summary>The signed-in user's session, as the back-end knows the user's company.</summary>
    internal static class JaldevoApp
    {
        public static string GetCurrentCompanyToken() => WebClient.GetInstance().SessionToken;
    }

    internal static class ExceptionFactory
    {
        public static Exception Create(string message) => new InvalidOperationException(message);
    }

    public partial class MailMessageBrowserControl
    {
        internal void PostReSchedule(object schedule) => ExecuteGenericScript("reSchedule", schedule);
    }
}
