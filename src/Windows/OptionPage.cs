using System.Windows.Forms;

namespace LanvaNo.Windows
{
    /// <summary>
    /// Values are explicit, so reordering or inserting members must not renumber them; the integers
    /// may be stored or compared.
    /// </summary>
    public enum OptionPage
    {
        GeneralDisplay = 0,
        GeneralStorage = 1,
        GeneralNetwork = 2,
        MailAccount = 3,
        MailCompose = 4,
        MailSignature = 5,
        MailDisplay = 6,
        MailAntiSpam = 7,
        CalendarView = 8,
        CalendarSubscribe = 9,
        MmaAccount = 10,
        MmaOperation = 11,
        MmaMatching = 12,

        // The names that the callers outside the window use for the page they open.
        General = GeneralDisplay,
        Inbox = MailDisplay,
        Account = MailAccount,
        Mma = MmaAccount,
        Schedule = CalendarView,
    }
}
