// Stand-in for the back-end server's contact centre: it keeps each signed-in user's address book
// (contacts and groups with their members) in memory.
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace LanvaNo.StubServer
{
    public sealed partial class StubServer
    {
        private sealed class AddressBook
        {
            public int LastId;
            public readonly SortedDictionary<int, JObject> Contacts = new SortedDictionary<int, JObject>();
            public readonly SortedDictionary<int, JObject> Groups = new SortedDictionary<int, JObject>();
        }

        private readonly ConcurrentDictionary<string, AddressBook> addressBooks = new ConcurrentDictionary<string, AddressBook>();

        partial void ServeContacts(HttpListenerContext context, string route, JObject body, ref bool handled)
        {
            if (!route.StartsWith("GET /api/contacts") && !route.StartsWith("POST /api/contacts"))
                return;
            handled = true;
            var user = SessionUser(context);
            if (user == null)
            {
                Reply(context, 401, new { error = "Sign in first." });
                return;
            }
            var book = addressBooks.GetOrAdd(user, _ => new AddressBook());
            lock (book)
            {
                switch (route)
                {
                    case "GET /api/contacts":
                        Reply(context, 200, new { contacts = book.Contacts.Values, groups = book.Groups.Values });
                        break;
                    case "POST /api/contacts/save":
                        Reply(context, 200, Save(book, book.Contacts, (JObject)body["contact"]));
                        break;
                    case "POST /api/contacts/delete":
                        foreach (var id in body["ids"].Values<int>())
                        {
                            book.Contacts.Remove(id);
                            foreach (var group in book.Groups.Values)
                                RemoveMember(group, id);
                        }
                        Reply(context, 200, new { });
                        break;
                    case "POST /api/contacts/groups/save":
                        Reply(context, 200, Save(book, book.Groups, (JObject)body["group"]));
                        break;
                    case "POST /api/contacts/groups/delete":
                        book.Groups.Remove((int)body["id"]);
                        Reply(context, 200, new { });
                        break;
                    case "POST /api/contacts/groups/members":
                        // Adds the contacts to the group; with "move" they leave every other group.
                        var ids = body["contactIds"].Values<int>().Where(book.Contacts.ContainsKey).ToList();
                        if ((bool?)body["move"] == true)
                            foreach (var other in book.Groups.Values)
                                foreach (var id in ids)
                                    RemoveMember(other, id);
                        if (!book.Groups.TryGetValue((int)body["groupId"], out var target))
                        {
                            Reply(context, 404, new { error = "The group does not exist." });
                            break;
                        }
                        var members = Members(target);
                        foreach (var id in ids.Where(id => !members.Values<int>().Contains(id)))
                            members.Add(id);
                        Reply(context, 200, target);
                        break;
                    default:
                        Reply(context, 404, new { error = "Unknown request: " + route });
                        break;
                }
            }
        }

        /// <summary>Adds an entry (id 0) under a new id, or replaces the one with its id.</summary>
        private static JObject Save(AddressBook book, SortedDictionary<int, JObject> entries, JObject entry)
        {
            var id = (int?)entry["Id"] ?? 0;
            if (id == 0)
                entry["Id"] = id = ++book.LastId;
            else if (!entries.ContainsKey(id))
                throw new KeyNotFoundException($"No entry has the id {id}.");
            if (entries == book.Groups)
                entry["ContactIds"] = entries.TryGetValue(id, out var old) ? Members(old) : new JArray();
            entries[id] = entry;
            return entry;
        }

        private static JArray Members(JObject group) => (JArray)group["ContactIds"];

        private static void RemoveMember(JObject group, int id)
        {
            foreach (var member in Members(group).Where(member => (int)member == id).ToList())
                member.Remove();
        }
    }
}
