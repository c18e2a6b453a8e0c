/*
 * Applies mail rules in two steps: MatchAsync keeps the messages that meet every condition, then
 * ApplyAsync runs the rule's actions on them in one batch through the mail service, the projects
 * or the custom mail menus. Any exception in the batch is caught and recorded as a MailFailureRule
 * for every message, which MailFailureRuleListVM later retries through ApplyAsync again. The
 * folder's shown list is refreshed after every attempt that had messages.
 */
using LanvaNo.Types.Mail;
using LanvaNo.Types.Option;
using LanvaNo.ViewModel.Mma;
using LanvaNo.ViewModel.Project;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaNo.ViewModel.Mail
{
    /// <summary>
    /// What a mail rule does: which messages meet all its conditions, and its actions on them
    /// through the account's servers, the projects and the custom mail menus. A failed action is
    /// kept in the store's failed rules.
    /// </summary>
    public static class MailRuleEngine
    {
        /// <summary>
        /// Null text never matches; the test ignores case.
        /// </summary>
        private static bool Contains(string text, string part) => text != null && text.Contains(part, StringComparison.OrdinalIgnoreCase);

        /// <summary>The messages that meet every condition of the rule; none for a rule without conditions.</summary>
        public static async Task<List<MailMessageVM>> MatchAsync(MailAccountVM account, MailRule rule, MailFolderVM folder, IEnumerable<MailMessageVM> messages)
        {
            // Filters with empty text are dropped, so a rule whose filters are all empty matches
            // nothing.
            var filters = rule.Filters.Where(filter => !string.IsNullOrEmpty(filter.Text)).ToList();
            var result = new List<MailMessageVM>();
            if (filters.Count == 0)
                return result;
            // The body is fetched, once per message from the server, only when a Body or Exclusion
            // filter needs it.
            var needsBody = filters.Any(filter => filter.FilterType is MailFilterType.Body or MailFilterType.Exclusion);
            foreach (var message in messages)
            {
                var header = message.MailHeader;
                // A message without a text body gets null, so its Body filters fail.
                var body = needsBody ? (await MailService.Instance.GetMessageAsync(account.MailAccount, folder.FullName, header.Sid)).TextBody : null;
                if (filters.All(filter => filter.FilterType switch
                {
                    MailFilterType.From => Contains(header.From?.Email, filter.Text) || Contains(header.From?.DisplayName, filter.Text),
                    MailFilterType.To => header.To.Any(to => Contains(to.Email, filter.Text) || Contains(to.DisplayName, filter.Text)),
                    MailFilterType.Subject => Contains(header.Subject, filter.Text),
                    MailFilterType.Body => Contains(body, filter.Text),
                    MailFilterType.Exclusion => !Contains(header.Subject, filter.Text) && !Contains(body, filter.Text),
                    _ => false,
                }))
                    result.Add(message);
            }
            return result;
        }

        /// <summary>Does the rule's actions on the messages; returns how many it acted on. The list that shows the folder is read again.</summary>
        public static async Task<int> ApplyAsync(MailAccountVM account, MailRule rule, MailFolderVM folder, List<MailMessageVM> messages)
        {
            // Returns before the try, so an empty batch triggers no refresh.
            if (messages.Count == 0)
                return 0;
            // All actions address this one list of ids.
            var sids = messages.Select(message => message.Sid).ToList();
            var mail = account.MailAccount;
            try
            {
                // The message leaves the folder last: moving or deleting comes after the other actions.
                foreach (var action in rule.Actions.OrderBy(action => action.ActionType is RuleActionType.MoveMessageToFolder or RuleActionType.DeleteMessage or RuleActionType.MoveMessageToJunk))
                {
                    switch (action.ActionType)
                    {
                        case RuleActionType.MarkAsRead:
                        case RuleActionType.MarkAsUnread:
                            await MailService.Instance.SetReadAsync(mail, folder.FullName, sids, action.ActionType == RuleActionType.MarkAsRead);
                            break;
                        case RuleActionType.ApplyCategory:
                            await MailService.Instance.SetLabelAsync(mail, folder.FullName, sids, action.Value, true);
                            break;
                        case RuleActionType.CopyMessageToFolder:
                            await MailService.Instance.CopyAsync(mail, folder.FullName, sids, action.Value);
                            break;
                        case RuleActionType.MoveMessageToFolder:
                            await MailService.Instance.MoveAsync(mail, folder.FullName, sids, action.Value);
                            break;
                        case RuleActionType.DeleteMessage:
                            await MailService.Instance.DeleteMessagesAsync(mail, folder.FullName, sids);
                            break;
                        case RuleActionType.ForwardMessageToMail:
                        case RuleActionType.RedirectMessageToMail:
                            // Each message is fetched and sent on separately.
                            foreach (var sid in sids)
                                await SendOnAsync(mail, folder.FullName, sid, action);
                            break;
                        case RuleActionType.CopyMessageToProject:
                            // The project keeps a copy of each mail, with its attachments.
                            var project = ViewModelSource.GetMasterViewModel<ProjectVM>()?.ProjectItemVMs.FirstOrDefault(item => item.Item.ProjectItemId == action.Value)
                                ?? throw new InvalidOperationException("The rule's project is not among the projects.");
                            await MailMessageSaveHelper.MoveOrCopyToProject(null, project, messages, false, true);
                            break;
                        case RuleActionType.RunCustomMailMenu:
                            // Menu ids are compared as strings with the action's value.
                            var menu = MailMenuCache.DeepCloneCustomMailMenu(ProjectManager.CurrentProject).FirstOrDefault(item => item.Id.ToString() == action.Value)
                                ?? throw new InvalidOperationException("The rule's custom mail menu is not among the menus.");
                            await CustomMailMenuRunner.RunAsync(menu, messages);
                            break;
                        case RuleActionType.FlagMessage:
                            await MailService.Instance.SetFlagsAsync(mail, folder.FullName, sids, true, MailKit.MessageFlags.Flagged);
                            break;
                        case RuleActionType.MoveMessageToJunk:
                            var junk = account.GetSpamFolder() ?? throw new InvalidOperationException("The account has no Junk folder.");
                            // Messages already in the Junk folder stay where they are.
                            if (junk.FullName != folder.FullName)
                                await MailService.Instance.MoveAsync(mail, folder.FullName, sids, junk.FullName);
                            break;
                        default:
                            // An unknown action type is recorded as a failure like any other
                            // error.
                            throw new NotSupportedException(action.ActionType.ToString());
                    }
                }
                return messages.Count;
            }
            catch (Exception exception)
            {
                // Every message of the batch is recorded as failed, even when earlier actions
                // already took effect; those are not undone.
                var store = MailStore.Active;
                store.FailureRules.AddRange(sids.Select(sid => new MailFailureRule
                {
                    RuleId = rule.Id,
                    AccountSid = mail.Sid,
                    FolderFullName = folder.FullName,
                    MessageSid = sid,
                    ErrorMessage = exception.Message,
                }));
                store.Save();
                return 0;
            }
            finally
            {
                // Runs after success, failure and the early return of the count alike.
                await folder.RefreshShownListAsync();
            }
        }

        /// <summary>Forwards the message as an attachment, or redirects it as it is, to the action's address.</summary>
        private static async Task SendOnAsync(MailAccount account, string folderFullName, string sid, RuleAction action)
        {
            var original = await MailService.Instance.GetMessageAsync(account, folderFullName, sid);
            var to = MailboxAddress.Parse(action.Value);
            if (action.ActionType == RuleActionType.RedirectMessageToMail)
            {
                // A redirect sends the original message, its headers kept, with Resent-From and
                // Resent-To added.
                original.ResentFrom.Add(MailboxAddress.Parse(account.EmailAddress));
                original.ResentTo.Add(to);
                await MailService.Instance.SendAsync(account, original);
                return;
            }
            var forward = new MimeMessage();
            forward.From.Add(MailboxAddress.Parse(account.EmailAddress));
            forward.To.Add(to);
            forward.Subject = "Fw: " + original.Subject;
            // The forward holds the original's plain text followed by the whole original as an
            // attached message part.
            var body = new Multipart("mixed") { new TextPart("plain") { Text = original.TextBody ?? "" }, new MessagePart { Message = original } };
            forward.Body = body;
            await MailService.Instance.SendAsync(account, forward);
        }
    }
}
