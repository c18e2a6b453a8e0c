/*
 * Wraps MailKit so the view models can list, change and send an account's mail using plain strings
 * for folder names and message ids. Every public operation goes through WithImapAsync or
 * ConnectSmtpAsync. These build a client, apply the account's custom TLS versions (Secure), socket
 * security (Security) and allowed sign-in mechanisms (Restrict), sign in, run the work, then
 * disconnect and dispose. No connection is kept between calls, so no call depends on an earlier
 * one, but each one pays for a full connect and sign-in. Message ids travel as decimal strings of
 * the UID and are parsed back with uint.Parse. ExecuteImapCommand bypasses MailKit and talks to
 * the server over a raw socket.
 */
using LanvaNo.Types.Mail;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using AuthenticationException = MailKit.Security.AuthenticationException;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MailFolder = LanvaNo.Types.Mail.MailFolder;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// The mail protocols under the view models: an account's mail lives on its IMAP server and is
    /// sent through its SMTP server (MailKit). Each call opens its own signed-in connection and
    /// closes it. Messages are named by their IMAP UID (MailMessageHeader.Sid) within a folder.
    /// </summary>
    public partial class MailService
    {
        /// <summary>
        /// A shared, replaceable instance; the members shown keep no fields, so all their work is
        /// done per call.
        /// </summary>
        public static MailService Instance { get; set; } = new MailService();

        #region Connections

        /// <summary>
        /// A connected, signed-in IMAP client for the account; the caller disposes it. A refused
        /// sign-in throws MailKit's AuthenticationException with the server's message.
        /// </summary>
        public async Task<ImapClient> ConnectImapAsync(MailAccount account, CancellationToken cancellationToken = default)
        {
            var client = new ImapClient();
            try
            {
                // Secure has to run before ConnectAsync, because the TLS versions are fixed during
                // the connect handshake.
                Secure(client, account, account.IncomingServer);
                await client.ConnectAsync(account.IncomingServer.Host, account.IncomingServer.Port, Security(account, account.IncomingServer), cancellationToken);
                // Restrict edits the mechanism list the server advertised, which is known only
                // after connecting, and it must finish before AuthenticateAsync picks a mechanism
                // from that list.
                Restrict(client.AuthenticationMechanisms, account, account.IncomingServer);
                // A null password is sent as an empty string rather than passed through as null.
                await client.AuthenticateAsync(account.IncomingUserName, account.Password ?? "", cancellationToken);
                return client;
            }
            catch
            {
                // On any failure, including a cancelled token or a refused sign-in, the half-open
                // client is disposed here, because the caller never receives it. The original
                // exception is rethrown unchanged.
                client.Dispose();
                throw;
            }
        }

        /// <summary>A connected SMTP client, signed in when the server asks for it and the account does.</summary>
        public async Task<SmtpClient> ConnectSmtpAsync(MailAccount account, CancellationToken cancellationToken = default)
        {
            var client = new SmtpClient();
            try
            {
                Secure(client, account, account.OutgoingServer);
                await client.ConnectAsync(account.OutgoingServer.Host, account.OutgoingServer.Port, Security(account, account.OutgoingServer), cancellationToken);
                // Sign-in is skipped when the account turns SMTP authentication off or the
                // server's capabilities lack authentication; the client is then returned connected
                // but not signed in.
                if (account.UseSmtpAuthentication && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                {
                    Restrict(client.AuthenticationMechanisms, account, account.OutgoingServer);
                    var (userName, password) = OutgoingCredentials(account);
                    // OutgoingCredentials can still return a null password from the
                    // separate-account branch or the account's own branch, hence the empty-string
                    // fallback.
                    await client.AuthenticateAsync(userName, password ?? "", cancellationToken);
                }
                return client;
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The user name and password for the outgoing server: its separate account, else the
        /// custom option window's account (its password kept encrypted), else the account's own.
        /// </summary>
        private static (string UserName, string Password) OutgoingCredentials(MailAccount account)
        {
            var server = account.OutgoingServer;
            // The separate account wins only when its user name is filled in; a ticked option with
            // an empty name falls through to the next choice.
            if (server.UseSeparateAccount && !string.IsNullOrEmpty(server.UserName))
                return (server.UserName, server.Password);
            // The stored custom password is decrypted with BcryptHelper.PasswordEncryptionKey only
            // when one is stored, so an empty stored value gives an empty password without a
            // decrypt call.
            if (server.UseCustomAccount && !string.IsNullOrEmpty(server.CustomAccount))
                return (server.CustomAccount, string.IsNullOrEmpty(server.CustomAccountPassword) ? "" : server.CustomAccountPassword.Decrypt(BcryptHelper.PasswordEncryptionKey));
            return (account.IncomingUserName, account.Password);
        }

        /// <summary>Signs in to both servers of the account; throws what the first one that fails says.</summary>
        public async Task TestAccountAsync(MailAccount account, CancellationToken cancellationToken = default)
        {
            // IMAP is tried first and SMTP only after IMAP succeeds, so an IMAP failure keeps the
            // SMTP server from being tried at all. The using blocks dispose each client even if
            // disconnecting throws.
            using (var imap = await ConnectImapAsync(account, cancellationToken))
                await imap.DisconnectAsync(true, cancellationToken);
            using (var smtp = await ConnectSmtpAsync(account, cancellationToken))
                await smtp.DisconnectAsync(true, cancellationToken);
        }

        private static SecureSocketOptions Security(MailAccount account, MailServer server)
        {
            // Without the custom option MailKit's Auto chooses the security from the port. The
            // stored SslMode counts only when the custom option is on, and a value outside the
            // known modes also maps to Auto.
            if (!account.UseCustomOption)
                return SecureSocketOptions.Auto;
            return (MailSslMode)server.SslMode switch
            {
                MailSslMode.None => SecureSocketOptions.None,
                MailSslMode.SslOnConnect => SecureSocketOptions.SslOnConnect,
                MailSslMode.StartTls => SecureSocketOptions.StartTls,
                MailSslMode.StartTlsWhenAvailable => SecureSocketOptions.StartTlsWhenAvailable,
                _ => SecureSocketOptions.Auto,
            };
        }

        private static void Secure(IMailService client, MailAccount account, MailServer server)
        {
            var protocols = (MailSslProtocol)server.SslProtocol;
            // With no custom option, or no protocol ticked, client.SslProtocols is left as the
            // client set it.
            if (!account.UseCustomOption || protocols == MailSslProtocol.None)
                return;
            // Each ticked flag adds its version: Tls12 and Tls13 ticked gives SslProtocols.Tls12 |
            // SslProtocols.Tls13, and a set holding neither flag ends as SslProtocols.None.
            client.SslProtocols = (protocols.HasFlag(MailSslProtocol.Tls12) ? SslProtocols.Tls12 : SslProtocols.None)
                | (protocols.HasFlag(MailSslProtocol.Tls13) ? SslProtocols.Tls13 : SslProtocols.None);
        }

        private static void Restrict(HashSet<string> mechanisms, MailAccount account, MailServer server)
        {
            var methods = (MailAuthenticationMethods)server.AuthenticationMethods;
            if (!account.UseCustomOption || methods == MailAuthenticationMethods.None)
                return;
            // Maps each ticked method to its SASL name. For example, Plain and CramMd5 ticked
            // against a server offering PLAIN, LOGIN and XOAUTH2 leaves only PLAIN in the client's
            // list.
            var allowed = new List<string>();
            if (methods.HasFlag(MailAuthenticationMethods.Plain)) allowed.Add("PLAIN");
            if (methods.HasFlag(MailAuthenticationMethods.Login)) allowed.Add("LOGIN");
            if (methods.HasFlag(MailAuthenticationMethods.CramMd5)) allowed.Add("CRAM-MD5");
            // The client's own set is edited in place, so AuthenticateAsync later chooses only
            // among what remains; names are compared without regard to case.
            mechanisms.RemoveWhere(mechanism => !allowed.Contains(mechanism, StringComparer.OrdinalIgnoreCase));
            // Without one of the chosen methods the client would fall back to a plain LOGIN.
            if (mechanisms.Count == 0)
                throw new AuthenticationException("The server offers none of the chosen sign-in methods.");
        }

        private async Task<T> WithImapAsync<T>(MailAccount account, Func<ImapClient, Task<T>> work)
        {
            // This overload takes no token, so operations built on it cannot be cancelled. The
            // using declaration disposes the client even when work throws; in that case
            // DisconnectAsync is skipped and the socket is simply closed.
            using var client = await ConnectImapAsync(account);
            var result = await work(client);
            await client.DisconnectAsync(true);
            return result;
        }

        private Task WithImapAsync(MailAccount account, Func<ImapClient, Task> work)
        {
            // Adapts work that returns nothing to the generic overload by returning a placeholder
            // true, which is discarded.
            return WithImapAsync(account, async client => { await work(client); return true; });
        }

        private static async Task<IMailFolder> OpenAsync(ImapClient client, string fullName, FolderAccess access)
        {
            // Resolves the folder by full name and opens it with the access requested. The message
            // operations below need an open folder, while the folder-level operations only look
            // the folder up.
            var folder = await client.GetFolderAsync(fullName);
            await folder.OpenAsync(access);
            return folder;
        }

        /// <summary>
        /// Parses each decimal id back into a UID. The list is built eagerly, so a non-numeric or
        /// out-of-range id throws from uint.Parse before the command that uses the list is sent.
        /// </summary>
        private static IList<UniqueId> Uids(IEnumerable<string> sids) => sids.Select(sid => new UniqueId(uint.Parse(sid))).ToList();

        #endregion

        #region Folders

        /// <summary>Every folder of the account with its special use and counts, parents before children.</summary>
        public Task<List<MailFolder>> GetFoldersAsync(MailAccount account)
        {
            return WithImapAsync(account, async client =>
            {
                // Listing starts at the first personal namespace. Each level is fetched without
                // recursion, together with message and unread counts, and AddWithSubfoldersAsync
                // walks further down.
                var root = client.GetFolder(client.PersonalNamespaces[0]);
                var folders = (await root.GetSubfoldersAsync(StatusItems.Count | StatusItems.Unread, false)).ToList();
                // When INBOX is not among the folders listed under the namespace, its counts are
                // fetched with StatusAsync so it carries the same data as the others, and then it
                // is added.
                if (!folders.Any(folder => folder.FullName == client.Inbox.FullName))
                {
                    await client.Inbox.StatusAsync(StatusItems.Count | StatusItems.Unread);
                    folders.Insert(0, client.Inbox);
                }
                // The Inbox comes first, whatever order the server lists the folders in.
                folders = folders.OrderBy(folder => folder.FullName != client.Inbox.FullName).ToList();
                // OrderBy is stable and false sorts before true, so only the Inbox moves and the
                // rest keep the server's order. Each top-level folder is then followed depth-first
                // by its descendants, which puts every parent before its children.
                var result = new List<MailFolder>();
                foreach (var folder in folders)
                    await AddWithSubfoldersAsync(client, folder, result);
                return result;
            });
        }

        private static async Task AddWithSubfoldersAsync(ImapClient client, IMailFolder folder, List<MailFolder> result)
        {
            result.Add(ToMailFolder(client, folder));
            // Children are requested unless the server marked the folder HasNoChildren; without
            // that attribute an extra listing round trip is made even for a leaf folder.
            if (folder.Attributes.HasFlag(FolderAttributes.HasNoChildren))
                return;
            foreach (var child in await folder.GetSubfoldersAsync(StatusItems.Count | StatusItems.Unread, false))
                await AddWithSubfoldersAsync(client, child, result);
        }

        private static MailFolder ToMailFolder(ImapClient client, IMailFolder folder)
        {
            // The Inbox is recognised by its name and the other folders by their special-use
            // attributes. The first matching attribute in this order wins, so a folder flagged
            // both Sent and Archive counts as Sent.
            var type = folder.FullName == client.Inbox.FullName ? MailFolderType.Inbox
                : folder.Attributes.HasFlag(FolderAttributes.Sent) ? MailFolderType.Sent
                : folder.Attributes.HasFlag(FolderAttributes.Drafts) ? MailFolderType.Drafts
                : folder.Attributes.HasFlag(FolderAttributes.Trash) ? MailFolderType.Trash
                : folder.Attributes.HasFlag(FolderAttributes.Junk) ? MailFolderType.Junk
                : folder.Attributes.HasFlag(FolderAttributes.Archive) ? MailFolderType.Archive
                : MailFolderType.Normal;
            var parent = folder.ParentFolder;
            // A parent with an empty full name is the namespace root, so top-level folders get a
            // null ParentFullName. NoSelect and NonExistent folders stay in the tree but are
            // marked as unable to hold messages.
            return new MailFolder
            {
                FullName = folder.FullName,
                Name = folder.Name,
                ParentFullName = parent == null || string.IsNullOrEmpty(parent.FullName) ? null : parent.FullName,
                Type = type,
                MessageCount = folder.Count,
                UnreadCount = folder.Unread,
                ItemUsable = !folder.Attributes.HasFlag(FolderAttributes.NoSelect) && !folder.Attributes.HasFlag(FolderAttributes.NonExistent),
            };
        }

        /// <summary>Creates a folder under the given one, or at the top when parentFullName is null.</summary>
        public Task<MailFolder> CreateFolderAsync(MailAccount account, string parentFullName, string name)
        {
            return WithImapAsync(account, async client =>
            {
                // A null parent means the personal namespace root, the same root that
                // GetFoldersAsync lists from.
                var parent = parentFullName == null ? client.GetFolder(client.PersonalNamespaces[0]) : await client.GetFolderAsync(parentFullName);
                // The true argument creates the folder to hold messages, not only subfolders. It
                // is then subscribed.
                var folder = await parent.CreateAsync(name, true);
                await folder.SubscribeAsync();
                return ToMailFolder(client, folder);
            });
        }

        /// <summary>Gives the folder a new last name under the same parent.</summary>
        public Task<MailFolder> RenameFolderAsync(MailAccount account, string fullName, string newName)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await client.GetFolderAsync(fullName);
                // Passing the folder's own parent keeps it in place, so only its last name part
                // changes.
                await folder.RenameAsync(folder.ParentFolder, newName);
                return ToMailFolder(client, folder);
            });
        }

        /// <summary>Moves the folder under another one (the top when newParentFullName is null).</summary>
        public Task<MailFolder> MoveFolderAsync(MailAccount account, string fullName, string newParentFullName)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await client.GetFolderAsync(fullName);
                var parent = newParentFullName == null ? client.GetFolder(client.PersonalNamespaces[0]) : await client.GetFolderAsync(newParentFullName);
                // A move is an IMAP rename that keeps the same last name under a different parent.
                await folder.RenameAsync(parent, folder.Name);
                return ToMailFolder(client, folder);
            });
        }

        /// <summary>Deletes the folder with the folders under it (IMAP would keep a parent's name while it has children).</summary>
        public Task DeleteFolderAsync(MailAccount account, string fullName)
        {
            return WithImapAsync(account, async client => await DeleteWithSubfoldersAsync(await client.GetFolderAsync(fullName)));
        }

        private static async Task DeleteWithSubfoldersAsync(IMailFolder folder)
        {
            // Children are deleted first, depth-first, so each folder has none left by the time
            // its own delete is sent. Each folder is unsubscribed before it is deleted.
            foreach (var child in await folder.GetSubfoldersAsync(false))
                await DeleteWithSubfoldersAsync(child);
            await folder.UnsubscribeAsync();
            await folder.DeleteAsync();
        }

        /// <summary>Deletes every message of the folder.</summary>
        public Task EmptyFolderAsync(MailAccount account, string fullName)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await OpenAsync(client, fullName, FolderAccess.ReadWrite);
                // All messages get the Deleted flag in a single store and are then expunged. An
                // empty folder sends neither command. The expunge without ids also removes
                // messages that were already flagged Deleted.
                var uids = await folder.SearchAsync(SearchQuery.All);
                if (uids.Count > 0)
                {
                    await folder.AddFlagsAsync(uids, MessageFlags.Deleted, true);
                    await folder.ExpungeAsync();
                }
            });
        }

        #endregion

        #region Messages

        /// <summary>The headers and flags of the folder's messages; labels are the messages' IMAP keywords.</summary>
        public Task<List<MailMessageHeader>> GetMessagesAsync(MailAccount account, string folderFullName)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadOnly);
                // An empty folder returns at once. The fetch range 0 to -1 covers every message
                // from the first to the last.
                if (folder.Count == 0)
                    return new List<MailMessageHeader>();
                // BodyStructure is fetched so that summary.Attachments can be filled, and
                // InternalDate is fetched for ReceivedDate.
                var items = MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.Flags
                    | MessageSummaryItems.InternalDate | MessageSummaryItems.BodyStructure;
                var summaries = await folder.FetchAsync(0, -1, items);
                return summaries.Select(ToHeader).ToList();
            });
        }

        private static MailMessageHeader ToHeader(IMessageSummary summary)
        {
            // Only the first From mailbox is kept; a message without one gets a From whose name
            // and address are both null.
            var from = summary.Envelope.From.Mailboxes.FirstOrDefault();
            // Sid is the UID in decimal, the form that Uids and GetMessageAsync parse back.
            // ReceivedDate is the server's arrival time in UTC, not the message's Date header.
            // Read and Flagged fall back to false when no flags came back.
            return new MailMessageHeader
            {
                Sid = summary.UniqueId.Id.ToString(),
                Subject = summary.Envelope.Subject,
                From = new Types.Mail.MailAddress { DisplayName = from?.Name, Email = from?.Address },
                To = summary.Envelope.To.Mailboxes.Select(to => new Types.Mail.MailAddress { DisplayName = to.Name, Email = to.Address }).ToList(),
                ReceivedDate = summary.InternalDate?.UtcDateTime,
                Read = summary.Flags?.HasFlag(MessageFlags.Seen) ?? false,
                Flagged = summary.Flags?.HasFlag(MessageFlags.Flagged) ?? false,
                HasAttachments = summary.Attachments.Any(),
                AttachmentNames = summary.Attachments.Select(attachment => attachment.FileName).ToList(),
                MessageId = summary.Envelope.MessageId,
                Priority = PriorityOf(summary.Headers),
                Labels = summary.Keywords?.ToList() ?? new List<string>(),
            };
        }

        /// <summary>The whole message.</summary>
        public Task<MimeMessage> GetMessageAsync(MailAccount account, string folderFullName, string sid)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadOnly);
                // A sid that is not a decimal UID throws from uint.Parse once the folder is open,
                // before anything is fetched.
                return await folder.GetMessageAsync(new UniqueId(uint.Parse(sid)));
            });
        }

        /// <summary>Sets (add) or clears the flags and the keywords (labels) of the messages.</summary>
        public Task SetFlagsAsync(MailAccount account, string folderFullName, IEnumerable<string> sids, bool add, MessageFlags flags, IEnumerable<string> keywords = null)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadWrite);
                // Silent asks the server not to echo the resulting flags. Add adds the flags;
                // false uses Remove, which clears exactly the given flags and keywords and leaves
                // all others as they are.
                var request = new StoreFlagsRequest(add ? StoreAction.Add : StoreAction.Remove, flags) { Silent = true };
                if (keywords != null)
                    request.Keywords.UnionWith(keywords);
                await folder.StoreAsync(Uids(sids), request);
            });
        }

        public Task SetReadAsync(MailAccount account, string folderFullName, IEnumerable<string> sids, bool read)
        {
            // read doubles as the add switch: true adds the Seen flag and false removes it.
            return SetFlagsAsync(account, folderFullName, sids, read, MessageFlags.Seen);
        }

        /// <summary>Gives the messages the label (its id as an IMAP keyword) or takes it away.</summary>
        public Task SetLabelAsync(MailAccount account, string folderFullName, IEnumerable<string> sids, string labelId, bool add)
        {
            // MessageFlags.None with a single keyword changes only that keyword. For example,
            // labelId "7" with add false removes keyword 7 and leaves Seen and any other labels
            // alone.
            return SetFlagsAsync(account, folderFullName, sids, add, MessageFlags.None, new[] { labelId });
        }

        /// <summary>Marks every message of the folder read.</summary>
        public Task MarkAllAsReadAsync(MailAccount account, string folderFullName)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadWrite);
                // Only unread messages are searched and flagged, so a folder that is already fully
                // read makes no store call.
                var uids = await folder.SearchAsync(SearchQuery.NotSeen);
                if (uids.Count > 0)
                    await folder.AddFlagsAsync(uids, MessageFlags.Seen, true);
            });
        }

        /// <summary>Moves the messages; returns their ids in the destination where the server tells them.</summary>
        public Task<List<string>> MoveAsync(MailAccount account, string folderFullName, IEnumerable<string> sids, string destinationFullName)
        {
            return WithImapAsync(account, async client =>
            {
                // Read-write access is needed because a move takes the messages out of the source
                // folder.
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadWrite);
                var map = await folder.MoveToAsync(Uids(sids), await client.GetFolderAsync(destinationFullName));
                // The ids come back as decimal strings, the same form as Sid.
                return map.Destination.Select(uid => uid.Id.ToString()).ToList();
            });
        }

        public Task<List<string>> CopyAsync(MailAccount account, string folderFullName, IEnumerable<string> sids, string destinationFullName)
        {
            return WithImapAsync(account, async client =>
            {
                // Copying leaves the source unchanged, so the folder is opened read-only.
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadOnly);
                var map = await folder.CopyToAsync(Uids(sids), await client.GetFolderAsync(destinationFullName));
                return map.Destination.Select(uid => uid.Id.ToString()).ToList();
            });
        }

        /// <summary>Deletes the messages for good.</summary>
        public Task DeleteMessagesAsync(MailAccount account, string folderFullName, IEnumerable<string> sids)
        {
            return WithImapAsync(account, async client =>
            {
                var folder = await OpenAsync(client, folderFullName, FolderAccess.ReadWrite);
                var uids = Uids(sids);
                // Unlike EmptyFolderAsync, the expunge is limited to these UIDs, so other messages
                // in the folder that are already flagged Deleted remain.
                await folder.AddFlagsAsync(uids, MessageFlags.Deleted, true);
                await folder.ExpungeAsync(uids);
            });
        }

        /// <summary>Stores a message in the folder (a sent mail, a draft); returns its id where the server tells it.</summary>
        public Task<string> AppendAsync(MailAccount account, string folderFullName, MimeMessage message, bool read = true)
        {
            return WithImapAsync(account, async client =>
            {
                // Appending needs only the folder lookup, not an open folder.
                var folder = await client.GetFolderAsync(folderFullName);
                // A message marked read is stored with the Seen flag. When the server returns no
                // UID, the method returns a null id.
                var uid = await folder.AppendAsync(message, read ? MessageFlags.Seen : MessageFlags.None);
                return uid?.Id.ToString();
            });
        }

        /// <summary>Sends the message through the account's SMTP server.</summary>
        public async Task SendAsync(MailAccount account, MimeMessage message)
        {
            // Uses ConnectSmtpAsync without a token. The using declaration disposes the client
            // even if sending throws.
            using var client = await ConnectSmtpAsync(account);
            await client.SendAsync(message);
            await client.DisconnectAsync(true);
        }

        #endregion

        #region Raw command

        /// <summary>
        /// Signs in to the account's IMAP server, sends one command as typed and returns the
        /// server's reply to it, line by line (the connection test window).
        /// </summary>
        public string ExecuteImapCommand(MailAccount account, string command)
        {
            var server = account.IncomingServer;
            // Uses a plain socket rather than MailKit, so the text returned is exactly what the
            // server sent.
            using var tcp = new TcpClient(server.Host, server.Port);
            Stream stream = tcp.GetStream();
            // TLS starts on connect when the custom option selects SslOnConnect, or, without the
            // custom option, when the port is 993. Because && binds tighter than ||, the two
            // halves are separate conditions. In every other case the socket stream is used as it
            // is.
            if (account.UseCustomOption && (MailSslMode)server.SslMode == MailSslMode.SslOnConnect || !account.UseCustomOption && server.Port == 993)
            {
                var ssl = new SslStream(stream);
                // The server certificate is checked against the host name using the stream's
                // default validation.
                ssl.AuthenticateAsClient(server.Host);
                stream = ssl;
            }
            using var reader = new StreamReader(stream, Encoding.UTF8);
            using var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            // Reads and drops the server's one-line greeting, so that the first reply read belongs
            // to A1.
            reader.ReadLine();
            // Writes one tagged command and collects every line up to and including the line that
            // starts with the same tag. If the server closes the connection first, whatever was
            // read so far is returned.
            string Send(string tag, string text)
            {
                writer.WriteLine(tag + " " + text);
                var reply = new StringBuilder();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    reply.AppendLine(line);
                    if (line.StartsWith(tag + " ", StringComparison.Ordinal))
                        break;
                }
                return reply.ToString();
            }
            // The credentials go out as quoted strings. When the reply lacks "A1 OK", that reply
            // is returned and the user's command is never sent.
            var login = Send("A1", "LOGIN " + Quote(account.IncomingUserName) + " " + Quote(account.Password ?? ""));
            if (!login.Contains("A1 OK", StringComparison.OrdinalIgnoreCase))
                return login;
            var result = Send("A2", command);
            // The reply to LOGOUT is read and dropped; the result holds only the reply to the
            // user's command.
            Send("A3", "LOGOUT");
            return result;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so ab"c becomes "ab\"c" and a\b
        /// becomes "a\\b".
        /// </summary>
        private static string Quote(string text) => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        #endregion
    }
}
