/*
 * Registers an account through MailVM and creates a new folder holding two messages. It then runs
 * the account's delete task with one subject filter. The test checks that the task ends with
 * Success and that only the message not matching the filter remains. The filter text is lower case
 * while the matching subject is not, so the subject match is expected to ignore case.
 */
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel.BackgroundTask;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The mail tab's background delete (BackgroundTaskMinimizedControl.RunDeleteMail's task), against Dovecot on this machine.</summary>
    public class MailControlTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MailControlTests(MailServersFixture servers)
        {
            this.servers = servers;
            servers.NewProfile();
        }

        [Fact]
        public async Task DeleteTaskDeletesOnlyTheMessagesMeetingTheFilters()
        {
            var account = new MailAccount();
            servers.FillIn(account);
            var accountVM = await new MailVM().AddAccountAndApplyMmaAsync(account);
            // A unique folder name keeps other tests' messages out of the result.
            var folder = await accountVM.CreateFolderAsync("D" + Guid.NewGuid().ToString("N"));
            foreach (var subject in new[] { "Position list", "Fixture" })
            {
                var message = new MimeMessage { Subject = subject, Body = new TextPart("plain") { Text = "Open 20 Dec" } };
                message.From.Add(MailboxAddress.Parse("owner@ship.test"));
                message.To.Add(MailboxAddress.Parse(MailServersFixture.User));
                await MailService.Instance.AppendAsync(account, folder.FullName, message);
            }

            // A bare MailFolder carrying only FullName is enough to point the task at the folder.
            var task = accountVM.GetDeleteTaskVM(new MailFolder { FullName = folder.FullName },
                new List<MailFilter> { new MailFilter { FilterType = MailFilterType.Subject, Text = "position" } });
            // The task is awaited directly, so the status and folder contents are checked after it
            // has fully finished.
            await task.RunAsync();

            Assert.Equal(BackgroundTaskStatus.Success, task.Status);
            Assert.Equal(new[] { "Fixture" }, (await folder.GetMessagesAsync()).Select(m => m.Subject));
        }
    }
}
