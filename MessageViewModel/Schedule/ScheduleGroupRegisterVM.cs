// Connects a cloud calendar account (Google, Outlook, iCloud) as a schedule group. The providers'
// sign-in and calendar services can't be reached from here, so this part is a plain stand-in (see
// README.md): as the mail providers' sign-in stand-in, it refuses every account; Google's sign-in,
// which needs the provider's page, is cancelled.
using LanvaNo.Types.Schedule;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Schedule
{
    public class ScheduleGroupRegisterVM : ViewModelBase
    {
        /// <summary>Signs the account in at its provider; always refused here.</summary>
        public Task TreyNewLoginHostAccount(ScheduleGroupType type, string email, string password, CancellationToken cancellationToken = default)
        {
            if (type == ScheduleGroupType.Gmail)
                throw new OperationCanceledException("Google sign-in is not available here.");
            throw new InvalidOperationException($"The {type} sign-in service can't be reached from this machine.");
        }

        /// <summary>Adds the signed-in account's group; false, as no account signs in here.</summary>
        public Task<bool> NewLoginHostAccountSave() => Task.FromResult(false);
    }
}
