// Connects a cloud calendar account (Google, Outlook, iCloud) as a schedule group. The providers'
// sign-in and calendar services can't be reached from here, so this part is a plain stand-in (see
// README.md): an Outlook or iCloud account is registered as a group under its address without
// contacting the provider, and Google's sign-in, which needs the provider's page, is cancelled.
using LanvaNo.Types.Schedule;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Schedule
{
    public class ScheduleGroupRegisterVM : ViewModelBase
    {
        private ScheduleGroupType type;
        private string email;

        /// <summary>Takes the account to connect; an address (and for iCloud an app password) is required.</summary>
        public Task TreyNewLoginHostAccount(ScheduleGroupType type, string email, string password, CancellationToken cancellationToken = default)
        {
            if (type == ScheduleGroupType.Gmail)
                throw new OperationCanceledException("Google sign-in is not available here.");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                throw new ArgumentException("Enter the account's mail address.");
            if (type == ScheduleGroupType.ICloud && string.IsNullOrEmpty(password))
                throw new ArgumentException("Enter the account's app password.");
            this.type = type;
            this.email = email.Trim();
            return Task.CompletedTask;
        }

        /// <summary>Adds the account's group; false when none was taken or it is connected already.</summary>
        public Task<bool> NewLoginHostAccountSave()
        {
            var manager = VMLocator.ScheduleManager;
            if (email == null || manager.LoadTreeObjects().Any(t => t.Item1.Type == type && t.Item1.CloudEmail == email))
                return Task.FromResult(false);
            manager.AddCloudGroup(type, email);
            return Task.FromResult(true);
        }
    }
}
