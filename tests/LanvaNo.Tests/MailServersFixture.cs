using LanvaNo.Core;
using LanvaNo.Types.Mail;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LanvaNo.Tests
{
    /// <summary>
    /// Starts Dovecot (IMAP) and aiosmtpd (SMTP) on free loopback ports through the project's
    /// tools/mail-servers.sh, with one user whose INBOX receives what is sent, and stops them.
    /// </summary>
    public sealed class MailServersFixture : IDisposable
    {
        public const string User = "broker@lanvano.test";
        public const string Password = "secret";

        private static readonly string Script = Path.Combine(FindRoot(), "tools", "mail-servers.sh");

        public MailServersFixture()
        {
            var output = Run("start", User, Password);
            foreach (var line in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split('=', 2);
                if (parts[0] == "DIR") Dir = parts[1];
                if (parts[0] == "IMAP_PORT") ImapPort = int.Parse(parts[1]);
                if (parts[0] == "SMTP_PORT") SmtpPort = int.Parse(parts[1]);
            }
        }

        public string Dir { get; }
        public int ImapPort { get; }
        public int SmtpPort { get; }

        /// <summary>A fresh profile, so each test starts with an empty mail store.</summary>
        public void NewProfile()
        {
            UserProfile.Active = new UserProfile(Path.Combine(Path.GetTempPath(), "lanvano-mail-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>The folder's message of that subject, once the server has it (five seconds at most).</summary>
        public static async System.Threading.Tasks.Task<LanvaNo.ViewModel.Mail.MailMessageVM> WaitForAsync(LanvaNo.ViewModel.Mail.MailFolderVM folder, string subject)
        {
            for (var i = 0; i < 50; i++)
            {
                var found = (await folder.GetMessagesAsync()).FirstOrDefault(m => m.Subject == subject);
                if (found != null)
                    return found;
                await System.Threading.Tasks.Task.Delay(100);
            }
            throw new TimeoutException(subject);
        }

        /// <summary>The fixture's user registered as the register window's manual page does it, then added to the mail.</summary>
        public async System.Threading.Tasks.Task<LanvaNo.ViewModel.Mail.MailAccountVM> RegisterAsync()
        {
            var register = new LanvaNo.ViewModel.Mail.MailAccountRegisterVM();
            FillIn(register.MailAccount);
            await register.InitSubmitTask("");
            Xunit.Assert.True(await register.AccountRegisterSubmitManual(), register.ErrorMessage);
            return await new LanvaNo.ViewModel.Mail.MailVM().AddAccountAndApplyMmaAsync(register.MailAccount, detectProtocol: true);
        }

        /// <summary>The account of the fixture's user as the register window's manual page fills it in.</summary>
        public void FillIn(MailAccount account, string password = Password)
        {
            account.EmailAddress = User;
            account.Password = password;
            account.IncomingServer.Host = "127.0.0.1";
            account.IncomingServer.Port = ImapPort;
            account.OutgoingServer.Host = "127.0.0.1";
            account.OutgoingServer.Port = SmtpPort;
        }

        public void Dispose() => Run("stop", Dir);

        private static string Run(params string[] arguments)
        {
            var info = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Script);
            foreach (var argument in arguments)
                info.ArgumentList.Add(argument);
            using var process = Process.Start(info);
            var output = process.StandardOutput.ReadToEnd();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException("mail-servers.sh failed: " + error);
            return output;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !dir.GetFiles("LanvaNo.sln").Any())
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("LanvaNo.sln not found");
        }
    }
}
