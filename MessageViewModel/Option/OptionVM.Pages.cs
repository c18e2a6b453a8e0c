/*
 * Holds one property per options page. Each property is filled by its Load method and persisted by
 * the matching Save, and both go through OptionStore on a thread-pool task under a fixed key. Load
 * runs every page loader together and keeps IsBusy raised around them; each loader assigns only
 * its own property, so the order they finish in does not matter. The signature list is edited in
 * memory and written only by SaveMailSignature. The storage and calendar pages read with a
 * defaults factory, so they get filled-in values when nothing is stored.
 */
using LanvaNo.Core;
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel
{
    /// <summary>
    /// The options window's pages: each page's values are loaded from the option store, changed by
    /// the page, and saved by the window's Save; Discard loads them again.
    /// </summary>
    public partial class OptionVM
    {
        /// <summary>
        /// Internal, so other code in the assembly can use the same storage key.
        /// </summary>
        internal const string StorageOptionName = "Storage";
        private readonly MailAccountVM accountVM;
        private bool isBusy;
        private GeneralOption generalOption;
        private UIOption uiOption;
        private StorageOption storageOption;
        private NetworkOption networkOption;
        private MailComposeSettings mailComposeSettings;
        private AntiSpamOption antiSpamOption;
        private CalendarViewOption calendarViewOption;
        private CalendarSubscribeOption calendarSubscribeOption;
        private AnalysisOption analysisOption;
        private MatchingOption matchingOption;
        private ObservableCollection<Signature> signatures = new ObservableCollection<Signature>();
        private Signature selectedSignature;

        /// <summary>The options of the signed-in user; accountVM is the account the window opens on, or null.</summary>
        public OptionVM(MailVM mailVM, MailAccountVM accountVM) : this(UserProfile.Active)
        {
            // The chained constructor receives the active user profile. MailVM is set here because
            // AnalyzableAccounts reads its accounts.
            MailVM = mailVM;
            this.accountVM = accountVM;
        }

        public MailVM MailVM { get; }

        /// <summary>
        /// Reads through MailVM every time it is accessed, so it reflects the current account list.
        /// </summary>
        protected override IEnumerable<MailAccountVM> AnalyzableAccounts => MailVM.MailAccounts;

        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }

        public GeneralOption GeneralOption { get => generalOption; private set => SetProperty(ref generalOption, value); }
        public UIOption UIOption { get => uiOption; private set => SetProperty(ref uiOption, value); }
        public StorageOption StorageOption { get => storageOption; private set => SetProperty(ref storageOption, value); }
        public NetworkOption NetworkOption { get => networkOption; private set => SetProperty(ref networkOption, value); }
        public MailComposeSettings MailComposeSettings { get => mailComposeSettings; private set => SetProperty(ref mailComposeSettings, value); }
        public AntiSpamOption AntiSpamOption { get => antiSpamOption; private set => SetProperty(ref antiSpamOption, value); }
        public CalendarViewOption CalendarViewOption { get => calendarViewOption; private set => SetProperty(ref calendarViewOption, value); }
        public CalendarSubscribeOption CalendarSubscribeOption { get => calendarSubscribeOption; private set => SetProperty(ref calendarSubscribeOption, value); }
        public AnalysisOption AnalysisOption { get => analysisOption; private set => SetProperty(ref analysisOption, value); }
        public MatchingOption MatchingOption { get => matchingOption; private set => SetProperty(ref matchingOption, value); }

        public ObservableCollection<Signature> Signatures { get => signatures; private set => SetProperty(ref signatures, value); }
        public Signature SelectedSignature { get => selectedSignature; set => SetProperty(ref selectedSignature, value); }

        /// <summary>False while the user has no signature yet.</summary>
        public bool IsSignatureLoaded => Signatures.Count > 0;

        /// <summary>The compose page's default font as CSS, for the signature editors.</summary>
        public string TextFontFamily => "font-family: " + MailComposeSettings?.DefaultFontName;
        /// <summary>
        /// Gives, for example, "font-size: 10pt" for size 10. Before the compose settings load,
        /// both strings end with an empty value, such as "font-size: pt".
        /// </summary>
        public string TextFontSize => "font-size: " + MailComposeSettings?.DefaultFontSize + "pt";

        /// <summary>Loads every page.</summary>
        public async Task Load()
        {
            // IsBusy is cleared in finally, so a failing loader does not leave the window busy.
            // WhenAll waits for every loader to finish and then rethrows the first failure.
            IsBusy = true;
            try
            {
                await Task.WhenAll(LoadGeneralDisplayOption(), LoadGeneralStorageOption(), LoadGeneralNetworkOption(),
                    LoadMailAccountOption(), LoadMailComposeOption(), LoadMailSignature(), LoadMailDisplayOption(),
                    LoadMailAntiSpamOption(), LoadCalendarViewOption(), LoadCalendarSubscribeOptionAsync(),
                    LoadMmaAccountOption(), LoadMmaOperationOption(), LoadMmaMatchingOption());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The name strings are store keys, and a load and its save must use the same one, for
        /// example "General".
        /// </summary>
        public async Task LoadGeneralDisplayOption() => GeneralOption = await Read<GeneralOption>("General");
        public Task SaveGeneralDisplayOption() => Write("General", GeneralOption);

        /// <summary>
        /// DefaultStorageOption is passed as the factory for the case where nothing is stored yet.
        /// </summary>
        public async Task LoadGeneralStorageOption() => StorageOption = await Read(StorageOptionName, DefaultStorageOption);
        public Task SaveGeneralStorageOption() => Write(StorageOptionName, StorageOption);

        public async Task LoadGeneralNetworkOption() => NetworkOption = await Read<NetworkOption>("Network");
        public Task SaveGeneralNetworkOption() => Write("Network", NetworkOption);

        /// <summary>
        /// The window's Test: the account page's settings are saved, then the selected account is
        /// tried on its IMAP server by the account page's connection test; what the server answered.
        /// </summary>
        public async Task<string> TestMailSetting()
        {
            // The page is saved first, so the test uses what the page shows rather than the last
            // saved values.
            await SaveMailAccountOption();
            if (SelectedAccount == null)
                return "No mail account is selected.";
            var answer = await TestConnectionAsync(SelectedAccount, "NOOP");
            // Success is detected by the text "A2 OK" in the answer; any other answer is returned
            // as it is for display.
            return answer.Contains("A2 OK") ? Jaldevo.Globalization.LocalizationString.MsgSuccessfullyConnected : answer;
        }

        public async Task LoadMailComposeOption()
        {
            MailComposeSettings = await Read<MailComposeSettings>("MailCompose");
            // The font strings are derived from MailComposeSettings, so their change notices have
            // to be raised whenever it is replaced.
            RaisePropertyChanged(nameof(TextFontFamily));
            RaisePropertyChanged(nameof(TextFontSize));
        }

        public Task SaveMailComposeOption() => Write("MailCompose", MailComposeSettings);

        /// <summary>New mails go out from the account that the user picks, or from the default account.</summary>
        public void ClearDefaultSender() => MailComposeSettings.DefaultSenderSid = null;

        public async Task LoadMailSignature()
        {
            // A new collection replaces the old one, so unsaved edits are dropped. The first
            // signature is selected, or null when there are none.
            Signatures = new ObservableCollection<Signature>(await Read<List<Signature>>("Signatures"));
            SelectedSignature = Signatures.FirstOrDefault();
        }

        /// <summary>
        /// The collection is copied to a List, the same shape LoadMailSignature reads back.
        /// </summary>
        public Task SaveMailSignature() => Write("Signatures", Signatures.ToList());

        /// <summary>Selects the first signature when none is selected, for the editors to show.</summary>
        public void InitializeHeaderFooterOption() => SelectedSignature ??= Signatures.FirstOrDefault();

        public void AddNewSignature(string name)
        {
            // The new id is one above the largest existing id: ids 1 and 4 give 5, and the first
            // signature gets 1. Gaps left by deleted signatures are never refilled.
            var signature = new Signature { Id = Signatures.Select(s => s.Id).DefaultIfEmpty(0).Max() + 1, Name = name };
            Signatures.Add(signature);
            SelectedSignature = signature;
        }

        /// <summary>
        /// Requires a selected signature.
        /// </summary>
        public void RenameSignature(string name) => SelectedSignature.Name = name;

        public void DeleteSelectedSignature()
        {
            // The selection moves to the first remaining signature, or to null when the list is
            // now empty.
            Signatures.Remove(SelectedSignature);
            SelectedSignature = Signatures.FirstOrDefault();
        }

        public async Task LoadMailDisplayOption() => UIOption = await Read<UIOption>("MailDisplay");
        public Task SaveMailDisplayOption() => Write("MailDisplay", UIOption);

        public async Task LoadMailAntiSpamOption() => AntiSpamOption = await Read<AntiSpamOption>("AntiSpam");
        public Task SaveMailAntiSpamOption() => Write("AntiSpam", AntiSpamOption);

        public async Task LoadCalendarViewOption() => CalendarViewOption = await Read("CalendarView", DefaultCalendarViewOption);
        public Task SaveCalendarViewOption() => Write("CalendarView", CalendarViewOption);

        public async Task LoadCalendarSubscribeOptionAsync() => CalendarSubscribeOption = await Read<CalendarSubscribeOption>("CalendarSubscribe");
        public Task SaveCalendarSubscribeOption() => Write("CalendarSubscribe", CalendarSubscribeOption);

        public async Task LoadMmaAccountOption() => MmaAccountOption = await Read<MmaAccountOption>("MmaAccount");
        public Task SaveMmaAccountOption() => Write("MmaAccount", MmaAccountOption);

        /// <summary>
        /// The analysis page is stored under the "MmaOperation" key.
        /// </summary>
        public async Task LoadMmaOperationOption() => AnalysisOption = await Read<AnalysisOption>("MmaOperation");
        public Task SaveMmaOperationOption() => Write("MmaOperation", AnalysisOption);

        public async Task LoadMmaMatchingOption() => MatchingOption = await Read<MatchingOption>("MmaMatching");
        public Task SaveMmaMatchingOption() => Write("MmaMatching", MatchingOption);

        /// <summary>
        /// Runs the store on a thread-pool thread so file access does not block the caller;
        /// defaults, when given, is passed on to OptionStore.Load.
        /// </summary>
        private static Task<T> Read<T>(string name, Func<T> defaults = null) where T : new()
            => Task.Run(() => OptionStore.Load(name, defaults));

        private static Task Write<T>(string name, T option) => Task.Run(() => OptionStore.Save(name, option));

        /// <summary>The mail folder and the databases in the app's data folder.</summary>
        internal static StorageOption DefaultStorageOption()
        {
            // Every path is built from the active profile's folder, read when this method is
            // called, so a later change of profile affects later calls.
            var folder = UserProfile.Active.Folder;
            return new StorageOption
            {
                MailDirectoryPath = Path.Combine(folder, "Mail"),
                ProjectDbFilePath = Path.Combine(folder, "Project.ndb"),
                CirculationDbFilePath = Path.Combine(folder, "Circulation.ndb"),
                ContactDbFilePath = Path.Combine(folder, "AddressBook.ndb"),
                CardDbFilePath = Path.Combine(folder, "Card.ndb"),
                VesselDbFilePath = Path.Combine(folder, "Vessel.ndb"),
                MmaDbFilePath = Path.Combine(folder, "Mma.ndb"),
                ScheduleDbFilePath = Path.Combine(folder, "Schedule.ndb")
            };
        }

        /// <summary>A Monday-to-Friday week from 9:00 to 18:00 in half hours.</summary>
        internal static CalendarViewOption DefaultCalendarViewOption() => new CalendarViewOption
        {
            FirstDayOfTheWeek = DayOfWeek.Monday,
            WorkingStartTime = TimeSpan.FromHours(9),
            WorkingEndTime = TimeSpan.FromHours(18),
            TimeScale = TimeSpan.FromMinutes(30),
            ViewMode = "WorkWeek",
            DayCount = 5,
            ShowMondayInWorkWeek = true,
            ShowTuesdayInWorkWeek = true,
            ShowWednesdayInWorkWeek = true,
            ShowThursdayInWorkWeek = true,
            ShowFridayInWorkWeek = true
        };
    }

    /// <summary>The options window's "Set as default": every page goes back to its defaults.</summary>
    public static class OptionResetManager
    {
        /// <summary>
        /// Clears the whole store. Pages that are already loaded keep their in-memory values until
        /// they are loaded again.
        /// </summary>
        public static void Reset() => OptionStore.DeleteAll();
    }
}
