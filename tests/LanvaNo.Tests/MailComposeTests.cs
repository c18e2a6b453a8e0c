/*
 * Drives the compose view model end to end against the local IMAP and SMTP servers from the shared
 * fixture. Each test registers an account and fills a MailSendVM the way the send window would. It
 * then sends, saves or builds the message and reads the result back with MimeKit. Replies and
 * forwards start from messages appended straight into the inbox, which the test waits for through
 * the folder view model. Tests that change options save them to the option store before the
 * compose model is created, since the model is expected to pick them up.
 */
using LanvaNo.Types.Mail;
using LanvaNo.ViewModel;
using LanvaNo.ViewModel.Mail;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanvaNo.Tests
{
    /// <summary>
    /// Writing and sending mail through the compose view model as the send window calls it,
    /// against Dovecot and aiosmtpd on this machine.
    /// </summary>
    public class MailComposeTests : IClassFixture<MailServersFixture>
    {
        private readonly MailServersFixture servers;

        public MailComposeTests(MailServersFixture servers)
        {
            this.servers = servers;
            // xUnit makes a new instance for every test, so this runs once per test while the
            // fixture itself stays shared.
            servers.NewProfile();
        }

        /// <summary>
        /// Shorthand for the fixture's registration, used at the start of each test.
        /// </summary>
        private Task<MailAccountVM> RegisterAsync() => servers.RegisterAsync();

        private static Task<MailMessageVM> WaitForAsync(MailFolderVM folder, string subject) => MailServersFixture.WaitForAsync(folder, subject);

        /// <summary>
        /// Waits until the folder lists a message with this subject, then fetches the full MIME
        /// message by that message's Sid, so assertions see the headers and parts as stored on the
        /// server.
        /// </summary>
        private static async Task<MimeMessage> ReadAsync(MailFolderVM folder, string subject)
        {
            var message = await WaitForAsync(folder, subject);
            return await MailService.Instance.GetMessageAsync(folder.Account.MailAccount, folder.FullName, message.Sid);
        }

        [Fact]
        public async Task MailWithAnAttachmentReachesTwoRecipientsAndIsKeptInSent()
        {
            var account = await RegisterAsync();
            // A unique temp file name keeps repeated runs from sharing the attachment file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "MV Ocean Star, 52k dwt");
            var compose = new MailSendVM(new List<MailAccountVM> { account }, account);
            // The string mixes a bare address and a display-name form, separated by a semicolon;
            // the assertion below expects both in To, in that order.
            MailSendVM.AddAddresses(compose.MailTo, MailServersFixture.User + "; Owner <owner@ship.test>");
            compose.Subject = "Tonnage " + Guid.NewGuid().ToString("N");
            compose.HtmlContent = "<p>Open 20 Dec</p>";
            compose.ImportanceType = ImportanceType.High;
            compose.AddAttachments(new[] { file });
            // Sets a visible sender name and a Reply-To that differs from the account address;
            // both are checked on the received copy.
            compose.SetFromInfo(compose.Senders[0], new MailAddress { DisplayName = "Chartering", Email = MailServersFixture.User }, new MailAddress { Email = "desk@lanvano.test" });

            await compose.SendMailAsync();

            // The fixture's user is one of the recipients, so the sent mail comes back into the
            // same account's inbox.
            var received = await ReadAsync(account.GetFolder(MailFolderType.Inbox), compose.Subject);
            Assert.Equal(new[] { MailServersFixture.User, "owner@ship.test" }, received.To.Mailboxes.Select(m => m.Address));
            Assert.Contains("Open 20 Dec", received.HtmlBody);
            Assert.Equal("Chartering", received.From.Mailboxes.Single().Name);
            Assert.Equal("desk@lanvano.test", received.ReplyTo.Mailboxes.Single().Address);
            Assert.Equal(MessageImportance.High, received.Importance);
            var attachment = Assert.IsAssignableFrom<MimePart>(Assert.Single(received.Attachments));
            Assert.Equal(Path.GetFileName(file), attachment.FileName);
            // Sent must also list the message; the subject is unique per run, so no earlier copy
            // can satisfy this wait.
            await WaitForAsync(account.GetFolder(MailFolderType.Sent), compose.Subject);
        }

        [Fact]
        public async Task ReplyAllQuotesTheOriginalAndAddressesItsPeople()
        {
            var account = await RegisterAsync();
            // The original has From, To set to the account's own user, and Cc, so reply-all has
            // addresses to keep and the account's own address to drop.
            var original = new MimeMessage { Subject = "Cargo " + Guid.NewGuid().ToString("N"), Body = new TextPart("plain") { Text = "50k mt coal, Newcastle" } };
            original.From.Add(MailboxAddress.Parse("charterer@cargo.test"));
            original.To.Add(MailboxAddress.Parse(MailServersFixture.User));
            original.Cc.Add(MailboxAddress.Parse("agent@port.test"));
            await MailService.Instance.AppendAsync(account.MailAccount, account.GetFolder(MailFolderType.Inbox).FullName, original);
            var message = await WaitForAsync(account.GetFolder(MailFolderType.Inbox), original.Subject);

            var compose = new MailSendVM(new List<MailAccountVM> { account }, null);
            await compose.Reply(message, replyAll: true);

            // The expected prefix is upper-case "RE: "; the original's From goes to To, its Cc
            // stays in Cc, and the account's own address appears in neither.
            Assert.Equal("RE: " + original.Subject, compose.Subject);
            Assert.Equal(new[] { "charterer@cargo.test" }, compose.MailTo.Select(a => a.Email));
            Assert.Equal(new[] { "agent@port.test" }, compose.MailCc.Select(a => a.Email));
            // BuildMessage yields the MimeMessage without sending it, so the quoted text and
            // In-Reply-To can be checked locally.
            var reply = compose.BuildMessage();
            Assert.Contains("50k mt coal, Newcastle", reply.HtmlBody);
            Assert.Equal(original.MessageId, reply.InReplyTo);
        }

        [Fact]
        public async Task ReplyLeavesTheOriginalOutWhenTheComposeOptionSaysSo()
        {
            var account = await RegisterAsync();
            // Saved before the compose model is made, so the setting is in force when Reply runs.
            LanvaNo.Types.Option.OptionStore.Save("MailCompose", new LanvaNo.Types.Option.MailComposeSettings { DoNotIncludeOriginalMessageForReply = true });
            var original = new MimeMessage { Subject = "Fixture " + Guid.NewGuid().ToString("N"), Body = new TextPart("plain") { Text = "Subjects lifted" } };
            original.From.Add(MailboxAddress.Parse("owner@ship.test"));
            await MailService.Instance.AppendAsync(account.MailAccount, account.GetFolder(MailFolderType.Inbox).FullName, original);

            var compose = new MailSendVM(new List<MailAccountVM> { account }, account);
            await compose.Reply(await WaitForAsync(account.GetFolder(MailFolderType.Inbox), original.Subject), replyAll: false);

            Assert.Equal("owner@ship.test", Assert.Single(compose.MailTo).Email);
            // The sender is still addressed, but the original's text must be absent from the reply
            // body.
            Assert.DoesNotContain("Subjects lifted", compose.BuildMessage().HtmlBody);
        }

        [Fact]
        public async Task ForwardCarriesTheOriginalsAttachments()
        {
            var account = await RegisterAsync();
            var builder = new BodyBuilder { TextBody = "See the Q88" };
            // q88.txt becomes a real MIME attachment alongside the text body.
            builder.Attachments.Add("q88.txt", System.Text.Encoding.UTF8.GetBytes("LOA 190m"));
            var original = new MimeMessage { Subject = "Q88 " + Guid.NewGuid().ToString("N"), Body = builder.ToMessageBody() };
            original.From.Add(MailboxAddress.Parse("owner@ship.test"));
            await MailService.Instance.AppendAsync(account.MailAccount, account.GetFolder(MailFolderType.Inbox).FullName, original);
            var message = await WaitForAsync(account.GetFolder(MailFolderType.Inbox), original.Subject);

            var compose = new MailSendVM(new List<MailAccountVM> { account }, account);
            await compose.Forward(message);

            // Forward leaves the recipients empty; each carried attachment is expected as a file
            // path whose content matches the original part.
            Assert.Equal("FW: " + original.Subject, compose.Subject);
            Assert.Empty(compose.MailTo);
            Assert.Equal("LOA 190m", File.ReadAllText(Assert.Single(compose.Attachments)));
            Assert.Contains("See the Q88", compose.BodyHtml);
        }

        [Fact]
        public async Task DraftIsSavedReplacedAndReopened()
        {
            var account = await RegisterAsync();
            var compose = new MailSendVM(new List<MailAccountVM> { account }, account);
            MailSendVM.AddAddresses(compose.MailCc, "agent@port.test");
            compose.Subject = "Draft " + Guid.NewGuid().ToString("N");
            compose.HtmlContent = "<p>first</p>";
            // The first save stores HtmlContent; the second takes its body from GetHtml, which
            // stands in for the editor, and must replace the first draft, as the single-draft
            // check below shows.
            Assert.True(await compose.SaveDraftMailAsync());
            compose.GetHtml = () => Task.FromResult("<p>second, typed in the editor</p>");
            Assert.True(await compose.SaveDraftMailAsync());

            var drafts = account.GetFolder(MailFolderType.Drafts);
            // Assert.Single with a predicate fails if both saves left a draft behind.
            var draft = Assert.Single(await drafts.GetMessagesAsync(), m => m.Subject == compose.Subject);
            var reopened = new MailSendVM(new List<MailAccountVM> { account }, null);
            // The draft is reopened in a second model; IsModified being false means loading alone
            // does not count as an edit.
            await reopened.LoadDraftAsync(draft);

            Assert.Contains("second, typed in the editor", reopened.HtmlContent);
            Assert.Equal("agent@port.test", Assert.Single(reopened.MailCc).Email);
            Assert.False(reopened.IsModified);
        }

        [Fact]
        public async Task MalformedRecipientIsFlaggedAndNothingIsSent()
        {
            var account = await RegisterAsync();
            var compose = new MailSendVM(new List<MailAccountVM> { account }, account);
            // Only the second entry, which has no @, is expected in InvalidAddresses, so the valid
            // entry still parses.
            MailSendVM.AddAddresses(compose.MailTo, "owner@ship.test, broker at lanvano");
            compose.Subject = "Refused " + Guid.NewGuid().ToString("N");

            // The send throws before anything goes out, which the Sent check below confirms.
            await Assert.ThrowsAsync<InputInvalidException>(compose.SendMailAsync);

            Assert.Equal(new[] { "broker at lanvano" }, compose.InvalidAddresses);
            Assert.DoesNotContain((await account.GetFolder(MailFolderType.Sent).GetMessagesAsync()), m => m.Subject == compose.Subject);
        }

        [Fact]
        public async Task PageRequestToSendGoesOutFromTheDefaultAccount()
        {
            var account = await RegisterAsync();
            // The instance is discarded; the test only needs it constructed before the endpoint
            // runs.
            new MailVM();
            var text = "Position list " + Guid.NewGuid().ToString("N");
            // Maps each recipient address to its HTML body; the object is passed as a JSON string
            // under "messages".
            var messages = new Newtonsoft.Json.Linq.JObject { [MailServersFixture.User] = "<p>" + text + "</p>" };
            var request = new Jaldevo.App.Web.ApiParams("SendEmail", new Newtonsoft.Json.Linq.JObject { ["ApiSource"] = "Email", ["messages"] = messages.ToString() });
            var endpoint = new EmailApiEndpoint();

            Assert.True(endpoint.IsAuthorized(request));
            // Result reports success; the mail itself is then looked for in the inbox.
            Assert.True((await endpoint.Run(request)).Result);

            var inbox = account.GetFolder(MailFolderType.Inbox);
            // Polls up to 50 times at 100 ms, about five seconds, looking only at messages without
            // a subject and matching the unique text in their bodies.
            for (var i = 0; i < 50; i++)
            {
                foreach (var message in (await inbox.GetMessagesAsync()).Where(m => string.IsNullOrEmpty(m.Subject)))
                {
                    var received = await MailService.Instance.GetMessageAsync(account.MailAccount, inbox.FullName, message.Sid);
                    if (received.HtmlBody.Contains(text))
                    {
                        // Sent from the default account means the fixture's user appears as From.
                        Assert.Equal(MailServersFixture.User, received.From.Mailboxes.Single().Address);
                        return;
                    }
                }
                await Task.Delay(100);
            }
            Assert.Fail("The page's mail did not arrive.");
        }

        [Fact]
        public async Task DefaultSignatureGoesUnderTheTextAndItsFooterAtTheEnd()
        {
            // Two saved signatures: the first is expected to be chosen by default, and the second
            // adds a footer.
            LanvaNo.Types.Option.OptionStore.Save("Signatures", new List<Signature>
            {
                new Signature { Id = 1, Name = "Desk", Contents = "Chartering desk" },
                new Signature { Id = 2, Name = "Legal", Contents = "Ops", FooterContents = "Subject to contract" },
            });
            var account = await RegisterAsync();
            var compose = new MailSendVM(new List<MailAccountVM> { account }, account);
            compose.HtmlContent = "<p>Hello</p>";

            Assert.Equal("Desk", compose.Signature.Name);
            // The signature must follow the typed text.
            Assert.Matches("Hello.*Chartering desk", compose.BuildMessage().HtmlBody);
            compose.Signature = compose.Signatures[1];
            // Switching signatures replaces the signature content and puts the footer at the very
            // end, as the $ anchor shows.
            Assert.Matches("Hello.*Ops.*Subject to contract$", compose.BuildMessage().HtmlBody);
            // The editor HTML handed over already contains the signature text; only the footer is
            // expected to be appended, and only once.
            compose.TakeEditorHtml("<p>Hello</p><div>Ops</div>");
            Assert.Equal("<p>Hello</p><div>Ops</div>Subject to contract", compose.BuildMessage().HtmlBody);
            // Saved as a draft on closing, or taken again for a send tried again: the footer stays.
            compose.GetHtml = () => Task.FromResult("<p>Hello</p><div>Ops</div>");
            compose.Subject = "Footer " + Guid.NewGuid().ToString("N");
            // The draft save reads the body through GetHtml, and the stored draft must still end
            // with the footer.
            Assert.True(await compose.SaveDraftMailAsync());
            Assert.EndsWith("Subject to contract", (await ReadAsync(account.GetFolder(MailFolderType.Drafts), compose.Subject)).HtmlBody.Trim());
            // Taking the same editor HTML again must not add a second footer.
            compose.TakeEditorHtml("<p>Hello</p><div>Ops</div>");
            Assert.Equal("<p>Hello</p><div>Ops</div>Subject to contract", compose.BuildMessage().HtmlBody);
            // Clearing the signature also removes the first signature's text.
            compose.Signature = null;
            Assert.DoesNotContain("Chartering desk", compose.BuildMessage().HtmlBody);
        }
    }
}
