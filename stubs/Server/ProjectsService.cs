// Stand-in for the back-end server's project services: a project's comments, its sharing with
// other users (invited, accepted, refused, let go, left) and what the users did with its mails.
// A project is known to the server from its owner's first request about it; the owner's copy
// (name and mails) is kept while it is shared, with the content of each mail as the owner's
// client sends it, so that the users it is shared with see it and read its mails.
// Everything is kept in memory.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace LanvaNo.StubServer
{
    public sealed partial class StubServer
    {
        private sealed class SharedProject
        {
            public string Owner;
            public bool Shared;
            /// <summary>The owner took the project over from its first owner.</summary>
            public bool Transferred;
            /// <summary>The active user whom the owner offered the project to, till he accepts or refuses.</summary>
            public string OwnerOffer;
            public string ShareUrl;
            public JObject Project;
            /// <summary>Per mail of the project (its ProjectMessageId), the whole mail (MIME, base64) as the owner's client sent it.</summary>
            public readonly Dictionary<string, string> Mails = new Dictionary<string, string>();
            public readonly Dictionary<string, (string State, bool Message)> Members = new Dictionary<string, (string, bool)>();
            public long LastCommentId;
            public readonly SortedDictionary<long, JObject> Comments = new SortedDictionary<long, JObject>();
            public readonly List<JObject> Activities = new List<JObject>();
            /// <summary>Per comment, the users who read it and those who confirmed its alarm.</summary>
            public readonly Dictionary<long, HashSet<string>> ReadBy = new Dictionary<long, HashSet<string>>();
            public readonly Dictionary<long, HashSet<string>> ConfirmedBy = new Dictionary<long, HashSet<string>>();
        }

        private readonly ConcurrentDictionary<string, SharedProject> projects = new ConcurrentDictionary<string, SharedProject>();

        partial void ServeProjects(HttpListenerContext context, string route, JObject body, ref bool handled)
        {
            if (!route.StartsWith("POST /api/projects/"))
                return;
            handled = true;
            var user = SessionUser(context);
            if (user == null)
            {
                Reply(context, 401, new { error = "Sign in first." });
                return;
            }
            var action = route.Substring("POST /api/projects/".Length);

            if (action == "shared")
            {
                // The shared projects that the user is invited to or takes part in,
                // with whether their owner offers him the project,
                var offered = projects.Values.Where(p => p.Shared && p.Members.TryGetValue(user, out var m) && (m.State == "Wait" || m.State == "Active"))
                    .Select(p => new { project = p.Project, ownerId = p.Owner, state = p.Members[user].State, ownerOffer = p.OwnerOffer == user }).ToList();
                // And those handed over to him, which he keeps as his own.
                offered.AddRange(projects.Values.Where(p => p.Shared && p.Transferred && p.Owner == user)
                    .Select(p => new { project = p.Project, ownerId = p.Owner, state = "Owner", ownerOffer = false }));
                Reply(context, 200, offered);
                return;
            }

            var id = (string)body?["projectId"];
            if (string.IsNullOrEmpty(id))
            {
                Reply(context, 400, new { error = "No project." });
                return;
            }
            var project = projects.GetOrAdd(id, _ => new SharedProject { Owner = user });
            lock (project)
            {
                var isOwner = project.Owner == user;
                var isMember = project.Shared && project.Members.TryGetValue(user, out var me) && me.State == "Active";
                if (!isOwner && !(project.Shared && project.Members.ContainsKey(user)))
                {
                    Reply(context, 403, new { error = "The project is not shared with you." });
                    return;
                }
                if (!isOwner && !isMember && action != "accept" && action != "reject")
                {
                    Reply(context, 403, new { error = "Accept the project first." });
                    return;
                }
                switch (action)
                {
                    case "share":
                    case "stop":
                    case "link":
                    case "invite":
                    case "unshare":
                    case "owner":
                    case "mails/upload":
                        if (!isOwner)
                        {
                            Reply(context, 403, new { error = "Only the project's owner can do that." });
                            return;
                        }
                        ServeShareByOwner(context, action, project, body);
                        return;
                    case "accept":
                    case "reject":
                        // Only the user it is offered to (invited, not yet answered) accepts or refuses it.
                        if (isOwner || project.Members[user].State != "Wait")
                        {
                            Reply(context, 403, new { error = "The project is not offered to you." });
                            return;
                        }
                        project.Members[user] = (action == "accept" ? "Active" : "Reject", false);
                        if (action == "reject")
                            break;
                        Reply(context, 200, new { project = project.Project, ownerId = project.Owner });
                        return;
                    case "owner/accept":
                    case "owner/reject":
                        if (project.OwnerOffer != user)
                        {
                            Reply(context, 400, new { error = "The project was not offered to you." });
                            return;
                        }
                        project.OwnerOffer = null;
                        if (action == "owner/reject")
                            break;
                        // The heir owns the project; its first owner stays in its share.
                        project.Members.Remove(user);
                        project.Members[project.Owner] = ("Active", false);
                        project.Owner = user;
                        project.Transferred = true;
                        break;
                    case "leave":
                        if (isOwner)
                        {
                            Reply(context, 403, new { error = "The owner can't leave his project; he stops sharing it." });
                            return;
                        }
                        project.Members[user] = ("Cancel", false);
                        break;
                    case "mails":
                        Reply(context, 200, project.Mails.TryGetValue((string)body["messageId"] ?? "", out var mail) ? mail : null);
                        return;
                    case "users":
                        var users = new List<object> { new { id = project.Owner, name = project.Owner, isOwner = true, userState = "Active" } };
                        users.AddRange(project.Members.Select(m => new { id = m.Key, name = m.Key, isOwner = false, userState = m.Value.State, shareEndMessage = m.Value.Message }));
                        Reply(context, 200, users);
                        return;
                    case "comments":
                        // Each comment as the user sees it: read by him, and its alarm (for its writer, as he set it;
                        // for the others, while still theirs to confirm).
                        Reply(context, 200, project.Comments.Values.Select(c =>
                        {
                            var seen = (JObject)c.DeepClone();
                            var id = (long)c["ID"];
                            var mine = (string)c["WriterId"] == user;
                            seen["IsRead"] = mine || project.ReadBy.TryGetValue(id, out var readers) && readers.Contains(user);
                            seen["UseAlarm"] = (bool?)c["UseAlarm"] == true && (mine || !(project.ConfirmedBy.TryGetValue(id, out var confirmed) && confirmed.Contains(user)));
                            return seen;
                        }));
                        return;
                    case "comments/read":
                    case "comments/confirm":
                        var marks = action == "comments/read" ? project.ReadBy : project.ConfirmedBy;
                        var marked = (long)body["id"];
                        if (!marks.TryGetValue(marked, out var markers))
                            marks[marked] = markers = new HashSet<string>();
                        markers.Add(user);
                        break;
                    case "comments/save":
                        var comment = (JObject)body["comment"];
                        var commentId = (long?)comment["ID"] ?? 0;
                        if (commentId == 0)
                        {
                            commentId = ++project.LastCommentId;
                            comment["ID"] = commentId;
                            comment["WriterId"] = user;
                            comment["WriterName"] = user;
                            comment["WriteDate"] = DateTime.Now;
                        }
                        else if (!project.Comments.TryGetValue(commentId, out var old) || (string)old["WriterId"] != user)
                        {
                            Reply(context, 403, new { error = "Only its writer can change a comment." });
                            return;
                        }
                        else
                        {
                            comment["WriterId"] = old["WriterId"];
                            comment["WriterName"] = old["WriterName"];
                            comment["WriteDate"] = old["WriteDate"];
                        }
                        project.Comments[commentId] = comment;
                        Reply(context, 200, comment);
                        return;
                    case "comments/delete":
                        var deleted = (long)body["id"];
                        if (project.Comments.TryGetValue(deleted, out var gone) && (string)gone["WriterId"] != user)
                        {
                            Reply(context, 403, new { error = "Only its writer can delete a comment." });
                            return;
                        }
                        project.Comments.Remove(deleted);
                        break;
                    case "activity":
                        project.Activities.Add(new JObject { ["messageId"] = body["messageId"], ["UserId"] = user, ["Action"] = body["action"], ["Date"] = DateTime.Now });
                        break;
                    case "activities":
                        Reply(context, 200, project.Activities.Where(a => (string)a["messageId"] == (string)body["messageId"]));
                        return;
                    default:
                        Reply(context, 404, new { error = "Unknown request: " + route });
                        return;
                }
                Reply(context, 200, new { });
            }
        }

        private void ServeShareByOwner(HttpListenerContext context, string action, SharedProject project, JObject body)
        {
            switch (action)
            {
                case "share":
                    // Starts the share, or brings the shared copy up to date; answers the mails whose content it lacks.
                    project.Project = (JObject)body["project"];
                    project.ShareUrl ??= prefix + "projects/" + Guid.NewGuid().ToString("N");
                    project.Shared = true;
                    var missing = (project.Project["Mails"] ?? new JArray()).Select(m => (string)m["ProjectMessageId"]).Where(id => !project.Mails.ContainsKey(id));
                    Reply(context, 200, new { shareUrl = project.ShareUrl, missing });
                    return;
                case "mails/upload":
                    project.Mails[(string)body["messageId"]] = (string)body["content"];
                    break;
                case "link":
                    project.ShareUrl = prefix + "projects/" + Guid.NewGuid().ToString("N");
                    break;
                case "stop":
                    project.Shared = false;
                    project.ShareUrl = null;
                    project.Members.Clear();
                    break;
                case "invite":
                    foreach (var invited in body["users"].Values<string>().Where(u => u != project.Owner))
                        project.Members[invited] = ("Wait", false);
                    break;
                case "owner":
                    // The owner offers the project to an active user of its share list, who accepts or refuses it.
                    var heir = (string)body["user"];
                    if (!project.Members.TryGetValue(heir, out var heirState) || heirState.State != "Active")
                    {
                        Reply(context, 400, new { error = "Only an active user of the share can own the project." });
                        return;
                    }
                    project.OwnerOffer = heir;
                    break;
                case "unshare":
                    foreach (var released in body["users"].Values<string>().Where(project.Members.ContainsKey))
                        project.Members[released] = ("Cancel", (bool?)body["message"] == true);
                    break;
            }
            Reply(context, 200, new { shareUrl = project.ShareUrl });
        }
    }
}
