// Stand-in for the back-end server's vessel sharing: a user shares the vessels of his list for
// some days and gets a link; a user who opens the link (with his session) takes the vessels, and
// retrieves them afterwards among the vessels shared with him until the share ends or the owner
// releases him. Opened in a browser (without a session), the link is a page where the user signs
// in and then takes the vessels. The shares are kept in memory.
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
        private readonly ConcurrentDictionary<string, VesselShare> vesselShares = new ConcurrentDictionary<string, VesselShare>();

        private sealed class VesselShare
        {
            public string Owner;
            public DateTime ExpiresAt;
            public JArray Vessels;
            /// <summary>The users who took the share, each with the ids of the vessels still shared with him.</summary>
            public ConcurrentDictionary<string, HashSet<int>> Users = new ConcurrentDictionary<string, HashSet<int>>();
        }

        /// <summary>
        /// The share link's page in a browser: the user signs in as the program does, and the page
        /// opens the link again with that session, which takes the vessels for him.
        /// </summary>
        private string ShareSignInPage => "<html><body><p>Sign in to take the vessels shared with you.</p>"
            + "<form id=\"form\">ID <input id=\"userId\"> Password <input id=\"password\" type=\"password\"> <button>Sign in</button></form><p id=\"answer\"></p><script>"
            + "var form = document.getElementById('form'), answer = document.getElementById('answer'), userId = document.getElementById('userId'), password = document.getElementById('password');"
            + "form.onsubmit = async function (e) { e.preventDefault();"
            + " var signIn = await fetch('" + prefix + "api/auth/signin', { method: 'POST', body: JSON.stringify({ userId: userId.value, password: password.value }) });"
            + " var session = await signIn.json(); if (!signIn.ok) { answer.textContent = session.error; return; }"
            + " var share = await fetch(location.href, { headers: { 'X-Session-Token': session.token } }); var vessels = await share.json();"
            + " answer.textContent = share.ok ? 'Taken: ' + vessels.map(function (v) { return v.VesselName; }).join(', ') : vessels.error; };"
            + "</script></body></html>";

        partial void ServeVessels(HttpListenerContext context, string route, JObject body, ref bool handled)
        {
            if (!route.Contains(" /api/vessels/"))
                return;
            handled = true;
            var user = SessionUser(context);
            if (user == null && route.StartsWith("GET /api/vessels/share/"))
            {
                ReplyText(context, 200, "text/html", ShareSignInPage);
                return;
            }
            if (user == null)
            {
                Reply(context, 401, new { error = "Sign in first." });
                return;
            }

            if (route == "POST /api/vessels/share")
            {
                var days = (int?)body["expirationTimeInDays"] ?? 0;
                if (days < 1)
                {
                    Reply(context, 400, new { error = "A share lasts one day or more." });
                    return;
                }
                var token = Guid.NewGuid().ToString("N");
                var share = new VesselShare { Owner = user, ExpiresAt = DateTime.UtcNow.AddDays(days), Vessels = body["vessels"] as JArray ?? new JArray() };
                vesselShares[token] = share;
                Reply(context, 200, new { link = prefix + "api/vessels/share/" + token, expiresAt = share.ExpiresAt });
            }
            else if (route.StartsWith("GET /api/vessels/share/"))
            {
                if (!vesselShares.TryGetValue(route.Substring("GET /api/vessels/share/".Length), out var share) || share.ExpiresAt < DateTime.UtcNow)
                {
                    Reply(context, 404, new { error = "The share has ended." });
                    return;
                }
                if (user != share.Owner)
                    share.Users[user] = new HashSet<int>(share.Vessels.Select(v => (int)v["Id"]));
                Reply(context, 200, share.Vessels);
            }
            else if (route == "GET /api/vessels/shared")
            {
                var vessels = new JArray();
                foreach (var share in vesselShares.Values.Where(s => s.ExpiresAt >= DateTime.UtcNow))
                {
                    if (!share.Users.TryGetValue(user, out var ids))
                        continue;
                    foreach (var vessel in share.Vessels.Where(v => ids.Contains((int)v["Id"])))
                    {
                        var copy = (JObject)vessel.DeepClone();
                        copy["SharedBy"] = share.Owner;
                        vessels.Add(copy);
                    }
                }
                Reply(context, 200, vessels);
            }
            else if (route == "GET /api/vessels/sharedusers")
            {
                Reply(context, 200, vesselShares.Values.Where(s => s.Owner == user)
                    .SelectMany(s => s.Users.SelectMany(u => u.Value.Select(id => new { userId = u.Key, vesselId = id }))).Distinct().ToList());
            }
            else if (route == "POST /api/vessels/release")
            {
                var vesselId = (int?)body["vesselId"];
                var releasedUser = (string)body["userId"];
                foreach (var share in vesselShares.Values.Where(s => s.Owner == user))
                {
                    if (share.Users.TryGetValue(releasedUser ?? string.Empty, out var ids))
                        ids.RemoveWhere(id => vesselId == null || id == vesselId);
                }
                Reply(context, 200, new { });
            }
            else
            {
                Reply(context, 404, new { error = "Unknown request: " + route });
            }
        }
    }
}
