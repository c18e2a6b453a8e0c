/*
 * Gathers the small helpers that the compose window calls. Some are thin wrappers: logging goes to
 * ErrorLog.Logger, work is queued on the UI dispatcher, and the card editor opens as a dialog for
 * new or given cards. Others copy the fields of a chosen vessel into a tonnage card, one reader or
 * writer per field. Dropped file paths become attachments, and the recipient and subject limits
 * sit beside their translated messages. The task extensions add a wait with a timeout and a scope
 * that keeps the loading indicator on.
 */
using Jaldevo.App.Dialogs;
using Jaldevo.App.Windows;
using LanvaNo.Core;
using LanvaNo.Types.Card;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Types.Card.Tonnage;
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.Mail;
using LanvaNo.Windows.Card;
using LanvaNo.Windows.Vessel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LanvaNo
{
    public partial class App
    {
        /// <summary>The program's error log, as the compose window names it.</summary>
        internal static class JaldevoLogger
        {
            /// <summary>
            /// Logs with an empty message, so the entry carries only what the exception itself
            /// holds.
            /// </summary>
            public static void Error(Exception exception) => ErrorLog.Logger.Error(exception, "");
        }
    }
}

namespace LanvaNo.Windows.Mail
{
    /// <summary>Work handed to the UI thread's loop.</summary>
    internal static class AppLoop
    {
        /// <summary>
        /// BeginInvoke only queues the action and returns at once. The action runs later on the UI
        /// thread; if the caller is already on that thread, it runs only after the caller's current
        /// work returns to the loop.
        /// </summary>
        public static void Add(Action action) => Application.Current.Dispatcher.BeginInvoke(action);

        /// <summary>
        /// The func is started on the UI thread through the dispatcher, but the returned operation
        /// is dropped. The caller gets no handle for awaiting the Task that the func gives back.
        /// </summary>
        public static void InvokeAsync(Func<Task> action) => Application.Current.Dispatcher.InvokeAsync(action);
    }

    internal static class JaldevoLogger
    {
        /// <summary>
        /// The instance argument is not passed on; only the message and the exception reach the
        /// log.
        /// </summary>
        public static void Error(object instance, string message, Exception exception) => ErrorLog.Logger.Error(exception, message);
    }

    internal static class JaldevoLoggerInstance
    {
        /// <summary>
        /// Always null. It fills the instance argument of JaldevoLogger.Error, which ignores that
        /// argument anyway.
        /// </summary>
        public static object Instance => null;
    }

    internal class ApplicationLog
    {
        /// <summary>
        /// One shared instance for the whole process, created when the type is first used.
        /// </summary>
        public static ApplicationLog Current { get; } = new ApplicationLog();

        public void Error(Exception exception) => ErrorLog.Logger.Error(exception, "");
    }

    /// <summary>A short note over a window.</summary>
    internal class PopTipWin
    {
        private readonly Window owner;
        private readonly string text;

        public PopTipWin(Window owner, string text)
        {
            this.owner = owner;
            this.text = text;
        }

        /// <summary>
        /// The same as calling the constructor; nothing appears until Show is called.
        /// </summary>
        public static PopTipWin NewInstance(Window owner, string text) => new PopTipWin(owner, text);

        public void Show() => MessageDialog.Show(text, owner);
    }

    /// <summary>The card editor, opened as a dialog on a card; gives the stored card, or null.</summary>
    internal static class DrawingCardWin
    {
        public static ICardItem Draw(ICardItem cardItem, Window owner) => CardEditWindow.OpenWithItemAsDialog(cardItem, owner);
    }

    internal static class EditedCardFactory
    {
        /// <summary>
        /// Makes the same call as DrawingCardWin.Draw: the given card opens in the editor as a
        /// dialog owned by owner.
        /// </summary>
        public static ICardItem Create(ICardItem cardItem, Window owner) => CardEditWindow.OpenWithItemAsDialog(cardItem, owner);
    }

    internal static class CardItemAdder
    {
        public static void Add(MailSendVM viewModel, ICardItem cardItem) => viewModel.AddCard(cardItem);
    }

    /// <summary>A kind of card that the compose window creates in the card editor.</summary>
    internal interface ICardCreatedBySelectTypeFactory
    {
        ICardItem CreateItem(Window owner);
    }

    /// <summary>
    /// Each implementation differs only in the blank item it opens in the editor. The result is
    /// whatever the editor returns for that item.
    /// </summary>
    internal class TonnageCard : ICardCreatedBySelectTypeFactory
    {
        public ICardItem CreateItem(Window owner) => CardEditWindow.OpenWithItemAsDialog(new TonnageItem(), owner);
    }

    internal class CargoCard : ICardCreatedBySelectTypeFactory
    {
        public ICardItem CreateItem(Window owner) => CardEditWindow.OpenWithItemAsDialog(new CargoItem(), owner);
    }

    internal class TimeCharterCard : ICardCreatedBySelectTypeFactory
    {
        public ICardItem CreateItem(Window owner) => CardEditWindow.OpenWithItemAsDialog(new TcItem(), owner);
    }

    /// <summary>Files dropped on the window, as attachments.</summary>
    internal static class MailAttachmentsCreator
    {
        /// <summary>
        /// Paths that do not name an existing file, such as a dropped folder or null, are skipped.
        /// Each attachment is named by its file name alone: "C:\docs\fixture.pdf" gives Name
        /// "fixture.pdf" and keeps the full path in LocalPath. An empty input gives an empty list.
        /// </summary>
        public static List<MailAttachment> Create(IEnumerable<string> paths)
            => paths.Where(File.Exists).Select(p => new MailAttachment { Name = Path.GetFileName(p), LocalPath = p }).ToList();
    }

    /// <summary>The compose window's help.</summary>
    internal static class MailConfjaq
    {
        /// <summary>
        /// The help window is placed centred over owner, using the position of owner.
        /// </summary>
        public static void ShowPop(Window owner) => new HelpWindow(owner.ToWindowPosition(WindowStartupLocation.CenterOwner)).Show();
    }

    /// <summary>
    /// requestKind is ignored, and the task is already complete, so awaiting it never waits or
    /// throws.
    /// </summary>
    internal static class MailRequestFactory
    {
        /// <summary>Nothing is asked of the server before a draft is kept: the draft goes to the account's own Drafts folder.</summary>
        public static Task Create(int requestKind) => Task.CompletedTask;
    }

    internal static class WindowRaiser
    {
        public static void Run(Window window)
        {
            window.Show();
            // Activate comes after Show because a window that is not shown cannot be activated.
            // For a window that is already open, this brings it to the front.
            window.Activate();
        }
    }

    internal static class OrdinalStringMatcher
    {
        /// <summary>
        /// Ordinal comparison is case-sensitive and culture-independent: "Cargo" and "cargo"
        /// differ. Two nulls count as equal, while null against any string does not.
        /// </summary>
        public static bool AreEqual(string a, string b) => string.Equals(a, b, StringComparison.Ordinal);
    }

    /// <summary>A vessel chosen in the vessel list, read into a new tonnage card.</summary>
    internal static class VesselListReader
    {
        public static Jaldevo.Types.Vessel GetSelectedVessel(VesselListWindow window) => window.SelectedVessel;
    }

    internal static class TonnageCardFactory
    {
        public static TonnageItem Create() => new TonnageItem();
    }

    internal static class VesselIdReader
    {
        /// <summary>
        /// Each reader in this group returns one field of the vessel: Id, Built, Dwt or VesselName.
        /// </summary>
        public static int Read(Jaldevo.Types.Vessel vessel) => vessel.Id;
    }

    internal static class VesselNumberReader
    {
        public static int Read(Jaldevo.Types.Vessel vessel) => vessel.Built;
    }

    internal static class VesselValueReader
    {
        /// <summary>
        /// Dwt comes back as a double, while TonnageValueWriter takes an int.
        /// </summary>
        public static double Read(Jaldevo.Types.Vessel vessel) => vessel.Dwt;
    }

    internal static class VesselTextReader
    {
        public static string Read(Jaldevo.Types.Vessel vessel) => vessel.VesselName;
    }

    internal static class ValueConverter
    {
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public static double ToNumber(double value) => value;
    }

    internal static class TonnageIdWriter
    {
        /// <summary>
        /// Because the parameter is an int?, a caller can clear VesselId by passing null; the same
        /// holds for Built below.
        /// </summary>
        public static void Write(TonnageItem tonnage, int? vesselId) => tonnage.VesselId = vesselId;
    }

    internal static class TonnageNumberWriter
    {
        public static void Write(TonnageItem tonnage, int? built) => tonnage.Built = built;
    }

    internal static class TonnageValueWriter
    {
        /// <summary>
        /// The parameter is an int, so a double Dwt must be converted first. An explicit (int) cast
        /// drops the fraction, turning 58000.7 into 58000.
        /// </summary>
        public static void Write(TonnageItem tonnage, int dwt) => tonnage.Dwt = dwt;
    }

    internal static class TonnageTextWriter
    {
        public static void Write(TonnageItem tonnage, string vesselName) => tonnage.VesselName = vesselName;
    }

    /// <summary>The longest recipient list and subject that a mail takes, and the messages shown past them.</summary>
    internal static class MessageMaxLength
    {
        public const int MailReceiveAddress = 4000;
        public const int MailSubject = 1000;
    }

    internal static class VvertMes
    {
        /// <summary>
        /// Each read looks the text up again by its key through Multilingual.GetMLACode; nothing is
        /// cached.
        /// </summary>
        public static string MessageMailReceiveInputOver => Multilingual.GetMLACode("MessageMailReceiveInputOver");
        public static string MessageMailCCInputOver => Multilingual.GetMLACode("MessageMailCCInputOver");
        public static string MessageMailBCCInputOver => Multilingual.GetMLACode("MessageMailBCCInputOver");
        public static string MessageMailTitleInputOver => Multilingual.GetMLACode("MessageMailTitleInputOver");
    }

    internal static class TaskTimeoutExtensions
    {
        /// <summary>Waits for the task at most the given time; past it, a TimeoutException with the message.</summary>
        public static async Task TimeoutAsync(this Task task, int milliseconds, string message)
        {
            // WhenAny completes with whichever task finishes first and never throws for either
            // one. With 5000 ms, a task that ends after 2 s passes, but one still running at 5 s
            // raises the TimeoutException. Nothing cancels the task, so it keeps running after the
            // timeout.
            if (await Task.WhenAny(task, Task.Delay(milliseconds)) != task)
                throw new TimeoutException(message);
            // Awaiting again rethrows the task's own exception or cancellation, which WhenAny
            // alone would have swallowed.
            await task;
        }

        /// <summary>
        /// Marks a task as deliberately not awaited. The body is empty, so the task runs on and any
        /// fault it ends with is not handled here.
        /// </summary>
        public static void Forget(this Task task) { }

        /// <summary>Shows the loading indicator until the scope is disposed.</summary>
        public static IDisposable CreateLoadingScope(this DevExpress.Xpf.Core.LoadingDecorator decorator)
        {
            // Meant for a using block: the indicator shows from this point until Dispose.
            decorator.IsSplashScreenShown = true;
            return new LoadingScope(decorator);
        }

        private sealed class LoadingScope : IDisposable
        {
            private readonly DevExpress.Xpf.Core.LoadingDecorator decorator;

            public LoadingScope(DevExpress.Xpf.Core.LoadingDecorator decorator) => this.decorator = decorator;

            /// <summary>
            /// Scopes are not counted: disposing any scope hides the indicator, even if another
            /// scope is still open. Disposing the same scope twice only sets the flag false again.
            /// </summary>
            public void Dispose() => decorator.IsSplashScreenShown = false;
        }
    }
}
