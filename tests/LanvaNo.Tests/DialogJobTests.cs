/*
 * Tests two jobs behind dialogs: sending a crash report to the ServerFixture server, and saving
 * custom mail menus, where new menus are numbered and the list is kept in the active profile. The
 * constructor gives each test a new profile, so saved menus don't carry over between tests.
 */
using Jaldevo.App.Web;
using LanvaNo.Core;
using LanvaNo.Types.Option;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>The jobs behind the dialogs: the crash report and the custom mail menus.</summary>
    public class DialogJobTests : IClassFixture<ServerFixture>
    {
        public DialogJobTests(ServerFixture server)
        {
            server.NewProfile();
        }

        [Fact]
        public async Task CrashReport_IsAcceptedByTheServer()
        {
            var report = new CrashReport
            {
                CrashException = new InvalidOperationException("boom"),
                CrashReportTime = DateTime.Now,
                UserDescription = "opened a mail"
            };
            report.AddAttachment("CrashStack.txt", Encoding.UTF8.GetBytes("at Main"));

            // Completing without an exception shows the server accepted the report.
            await report.SendAsync();

            // The exception message is part of the report content.
            Assert.Contains("boom", report.GetContent());
        }

        [Fact]
        public void CustomMailMenus_AreNumberedAndSavedInTheirOrder()
        {
            var added = new CustomMailMenu { Name = "Print", ProgramPath = "print.exe", Arguments = "{0}" };
            var kept = new CustomMailMenu { Id = 5, Name = "Archive", ProgramPath = "archive.exe" };

            MailMenuCache.UpdateCustomMenu(null, new List<CustomMailMenu> { added, kept });

            // The menu without an id is numbered one above the highest existing id, 5, so it gets
            // 6.
            Assert.Equal(6, added.Id);
            var saved = MailMenuCache.DeepCloneCustomMailMenu(null);
            Assert.Equal(new[] { 6, 5 }, saved.Select(menu => menu.Id));
            // DeepCloneCustomMailMenu returns copies, not the stored objects.
            Assert.NotSame(added, saved[0]);
            // A project id without saved menus yields an empty list.
            Assert.Empty(MailMenuCache.DeepCloneCustomMailMenu(7));
            // The list is written into the active profile's folder.
            Assert.True(File.Exists(Path.Combine(UserProfile.Active.Folder, "CustomMailMenus.json")));
        }
    }
}
