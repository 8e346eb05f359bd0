// Stand-in for the game's server (PCubed), written for this project's client
// (src/MelriLor/PCubed). User states, inbox, remote config, time, cloud identity, blobs, devices.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCubedServer
{
    sealed class MessageRec
    {
        public int Id, EventId;
        public string Guid = System.Guid.NewGuid().ToString();
        public long Type, Expires, To, From;   // Expires: epoch seconds, 0 never
        public Dictionary<string, object> Data;
        public Bundle Payload;
        public bool Read;
        public bool Live => Expires == 0 || Expires > Server.Now;
    }

    sealed class ResourceRec
    {
        public string Name, Version;
        public long MinAppVersion;
        public Dictionary<string, object> Values;
        public Bundle Payload;
    }

    public sealed partial class Server
    {
        readonly List<MessageRec> m_appMessages = new List<MessageRec>();
        readonly List<MessageRec> m_userMessages = new List<MessageRec>();
        readonly List<ResourceRec> m_resources = new List<ResourceRec>();
        readonly List<(int id, long owner, string type, string path)> m_blobs = new List<(int, long, string, string)>();
        int m_nextUserMessageId = 1, m_nextBlobId = 1;

        void RegisterData()
        {
            Route("/time", false, c => Obj("utc", Now));

            // Private user state: one versioned dictionary per user; a write must name the version it replaces.
            Route("/user/state/load", true, c => Obj("state", c.User.StateVersion == null ? Obj() : StateTree(c.User)));
            Route("/user/state/update", true, WriteState);
            Route("/user/state/resolve", true, WriteState);

            Route("/public/user/state/update", true, c => { c.User.PublicState = Str(c.Args, "state"); return Obj(); });
            Route("/public/user/state/get", false, c => Obj("states", List(c.Args, "users").OfType<long>().Distinct()
                .Where(id => m_users.TryGetValue(id, out UserRec u) && u.PublicState != null)
                .Select(id => (object)Obj("id", id, "state", m_users[id].PublicState)).ToList()));

            // Inbox v1.1: app and user messages apart; a message marked read is no longer listed.
            Route("/inbox/v1.1/get", true, c => Obj(
                "app", m_appMessages.Where(m => m.Live && !c.User.ReadAppMessages.Contains(m.Id)).Select(m => (object)MessageTree(m, "id", m.Id)).ToList(),
                "user", m_userMessages.Where(m => m.Live && m.To == c.User.Id && !m.Read).Select(m => (object)MessageTree(m, "id", m.Id)).ToList(),
                "alliance", new List<object>()));
            Route("/inbox/v1.1/set_read/user", true, c => { UserMessage(c).Read = true; return Obj(); });
            Route("/inbox/v1.1/set_read/alliance", true, c =>
            {
                // App messages come here too (the client sends every non-user message to this URL).
                long id = Long(c.Args, "id");
                if (!m_appMessages.Any(m => m.Id == id)) throw new Fail(Fail.NotFound, "no app or alliance message " + id);
                c.User.ReadAppMessages.Add((int)id);
                return Obj();
            });
            Route("/inbox/v1.1/send_message/user", true, c => SendMessage(c, Long(c.Args, "expiry_mins", 0) * 60));

            // Inbox v1: one list; app messages carry msg_id -id (zero or less means app-wide).
            Route("/inbox/get", true, c => Obj("messages",
                m_appMessages.Where(m => m.Live).Select(m => (object)MessageTree(m, "msg_id", -m.Id, "read", c.User.ReadAppMessages.Contains(m.Id)))
                .Concat(m_userMessages.Where(m => m.Live && m.To == c.User.Id).Select(m => (object)MessageTree(m, "msg_id", m.Id, "read", m.Read))).ToList()));
            Route("/inbox/set_message_read", true, c => { UserMessage(c).Read = true; return Obj(); });
            Route("/inbox/user_send_user_message", true, c => SendMessage(c, Long(c.Args, "expiry_days", 0) * 86400));

            Route("/app_config/get", false, AppConfig);

            Route("/aws/login", true, c =>
            {
                c.User.CognitoIdentity ??= "local-1:" + Guid.NewGuid();
                return Obj("aws_creds", Obj("IdentityId", c.User.CognitoIdentity, "Token", Hex(32)),
                           "aws_role_arn", "arn:aws:iam::000000000000:role/pcubed-standin-user");
            });
            Route("/blob/get_new", true, c =>
            {
                string type = Str(c.Args, "type"), identity = Str(c.Args, "aws_identity");
                if (identity != c.User.CognitoIdentity) throw new Fail(Fail.InvalidToken, "aws_identity is not this user's (call /aws/login)");
                int id = m_nextBlobId++;
                var blob = (id, c.User.Id, type, identity + "/" + type + "/" + id);
                m_blobs.Add(blob);
                return Obj("id", blob.Item1, "path", blob.Item4, "type", type);
            });
            Route("/blob/get", true, c =>
            {
                string type = Str(c.Args, "type", false);
                return Obj("blobs", m_blobs.Where(b => b.owner == c.User.Id && (type == null || b.type == type))
                    .Select(b => (object)Obj("id", b.id, "path", b.path, "type", b.type)).ToList());
            });
            Route("/blob/delete", true, c =>
            {
                string type = Str(c.Args, "type");
                var only = List(c.Args, "ids", false)?.OfType<long>().ToHashSet();
                var keep = List(c.Args, "excluded_ids", false)?.OfType<long>().ToHashSet() ?? new HashSet<long>();
                var gone = m_blobs.Where(b => b.owner == c.User.Id && b.type == type && (only == null || only.Contains(b.id)) && !keep.Contains(b.id)).ToList();
                m_blobs.RemoveAll(gone.Contains);
                return Obj("deleted", gone.Select(b => (object)(long)b.id).ToList());
            });

            Route("/device/set", true, c =>
            {
                string id = Str(c.Args, "device_identifier");
                Str(c.Args, "device_id_type");
                var device = c.Args.Where(kv => kv.Key != "nonce" && kv.Key != "session_id").ToDictionary(kv => kv.Key, kv => kv.Value);
                if (c.User.Devices.TryGetValue(id, out var old) && old.TryGetValue("push_token", out object token)) device["push_token"] = token;
                c.User.Devices[id] = device;
                return Obj();
            });
            Route("/device/register/apn", true, c =>
            {
                // A push token is only taken for a device registered through /device/set.
                if (!c.User.Devices.TryGetValue(Str(c.Args, "device_identifier"), out var device)) throw new Fail(Fail.NotFound, "device not registered");
                device["push_token"] = Str(c.Args, "push_token");
                device["channel"] = Str(c.Args, "channel");
                return Obj();
            });
        }

        /// <summary>Read-only, for tests: a copy of what a user's device registration holds, null when none.</summary>
        public IReadOnlyDictionary<string, object> Device(long userId, string deviceIdentifier)
        {
            lock (m_gate) return m_users.TryGetValue(userId, out UserRec u) && u.Devices.TryGetValue(deviceIdentifier, out var d) ? new Dictionary<string, object>(d) : null;
        }

        static Dictionary<string, object> StateTree(UserRec u) => Obj("version", u.StateVersion, "data", u.StateData);

        /// <summary>
        /// update and resolve: accepted when the user has no state yet or the sent version is the stored
        /// one, giving a new version; otherwise the stored copy comes back as the conflict.
        /// </summary>
        Dictionary<string, object> WriteState(Call c)
        {
            var state = Dict(c.Args, "state");
            string version = Str(state, "version");
            var data = Dict(state, "data");
            UserRec u = c.User;
            if (u.StateVersion != null && version != u.StateVersion) return Obj("conflict", StateTree(u));
            u.StateData = data;
            u.StateVersion = u.Id + "." + (++u.StateRevision);
            return Obj("state", Obj("version", u.StateVersion));
        }

        Dictionary<string, object> MessageTree(MessageRec m, params object[] extra)
        {
            var t = Obj("guid", m.Guid, "type", m.Type, "expires", m.Expires, "data", m.Data);
            if (m.EventId > 0) t["event_id"] = m.EventId;
            if (m.From != 0) t["sender_id"] = m.From;
            if (m.Payload != null) t["payload"] = m.Payload.Tree(Url);
            for (int i = 0; i < extra.Length; i += 2) t[(string)extra[i]] = extra[i + 1];
            return t;
        }

        MessageRec UserMessage(Call c)
        {
            long id = Long(c.Args, "id");
            return m_userMessages.FirstOrDefault(m => m.Id == id && m.To == c.User.Id) ?? throw new Fail(Fail.NotFound, "no user message " + id);
        }

        Dictionary<string, object> SendMessage(Call c, long lifeSeconds)
        {
            long to = Long(c.Args, "user_id");
            if (!m_users.ContainsKey(to)) throw new Fail(Fail.NotFound, "no user " + to);
            var m = new MessageRec
            {
                Id = m_nextUserMessageId++, To = to, From = c.User.Id, Type = Long(c.Args, "type"),
                Data = Dict(c.Args, "content"), Expires = lifeSeconds > 0 ? Now + lifeSeconds : 0
            };
            m_userMessages.Add(m);
            return Obj("id", m.Id, "guid", m.Guid);
        }

        /// <summary>
        /// Every resource the client's app version can have (the one with the highest min_app_version
        /// not above it, per name). The client drops resources left out of the answer, so all are sent;
        /// key_values is left out when the client already has that version, and it then keeps its values.
        /// </summary>
        Dictionary<string, object> AppConfig(Call c)
        {
            long appVersion = Long(c.Args, "app_version_num", 0);
            var known = Dict(c.Args, "resource_versions", false) ?? new Dictionary<string, object>();
            var list = m_resources.Where(r => r.MinAppVersion <= appVersion).GroupBy(r => r.Name)
                .Select(g => g.OrderByDescending(r => r.MinAppVersion).First()).Select(r =>
                {
                    var t = Obj("resource_name", r.Name, "resource_version", r.Version);
                    if (!(known.GetValueOrDefault(r.Name) is string v && v == r.Version)) t["key_values"] = r.Values;
                    if (r.Payload != null) t["payload"] = r.Payload.Tree(Url);
                    return (object)t;
                }).ToList();
            return Obj("resources", list);
        }
    }
}
