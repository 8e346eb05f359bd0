// Stand-in for the game's server (PCubed), written for this project's client
// (src/MelriLor/PCubed). The seed: what only an operator puts on the server, and payload bundles.
//
// Seed file format (JSON object; every section optional; loading again adds to or replaces what is there):
// {
//   "resources": [                        remote-config resources, answered by /app_config/get
//     { "name": "GameData",              resource_name
//       "version": "3",                  resource_version (text; a number is taken as its text)
//       "min_app_version": 0,            optional: served to clients whose app_version_num is at least this;
//                                        per name the highest one that fits is served
//       "values": { "catalogue": "..." },key_values; a non-string value is sent as its JSON text
//       "payload": {                     optional downloadable bundle (PayloadDescription)
//         "version": 1,                  optional, default 1
//         "file": "bundles/x.unity3d"    a bundle file served as it is (path relative to the seed file)
//         -- or --
//         "assets": { "game_data": "{...}" }   named text assets the server zips into a bundle
//                                        (one zip entry per name; a non-string value is written as JSON)
//       } } ],
//   "events": [                           limited-time events, answered by /event/v1/...
//     { "id": 1, "type": 258,            type: 257 alliance event, 258 user event
//       "start": 1700000000, "end": 1900000000,   epoch seconds
//       "data": { ... },                 optional, default {}
//       "leaderboards": ["name"],        optional board names, default ["event_<id>"]
//       "rewards": [ { "lb_min_rank": 1, "lb_max_rank": 3,
//                      "items": [ { "type": 1, "amount": 100, "data": "" } ] } ] } ],
//   "messages": [                         app messages in every user's inbox
//     { "id": 1, "type": 1,              id optional (next free); type required
//       "expires": 0,                    epoch seconds, 0 never
//       "data": { ... }, "event_id": 1,  optional
//       "payload": { as for resources } } ],
//   "facebook": [                         facebook accounts the server accepts
//     { "token": "fb-token-1", "id": "10001", "name": "Ann",
//       "friends": ["10002"] } ]         facebook ids of friends (friendship goes both ways)
// }
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PCubedServer
{
    sealed class Bundle
    {
        public int Id, Version;
        public string Guid, Alias, File, Hash;
        public long Crc;
        public byte[] Bytes;

        public Dictionary<string, object> Tree(string baseUrl) => Server.Obj("guid", Guid, "id", Id,
            "url", baseUrl + "/payload/" + Guid + "/" + File, "hash", Hash, "alias", Alias, "crc", Crc, "version", Version);
    }

    public sealed partial class Server
    {
        readonly List<Bundle> m_bundles = new List<Bundle>();

        /// <summary>Loads a seed file (format above).</summary>
        public void LoadSeed(string path) =>
            AddSeed(File.ReadAllText(path), Path.GetDirectoryName(Path.GetFullPath(path)));

        /// <summary>Adds seed JSON (format above); payload file paths are relative to baseDirectory.</summary>
        public void AddSeed(string json, string baseDirectory = null)
        {
            var seed = Tree(Encoding.UTF8.GetBytes(json)) as Dictionary<string, object>
                       ?? throw new ArgumentException("seed is not a JSON object");
            baseDirectory ??= Directory.GetCurrentDirectory();
            try { lock (m_gate) AddSeedTree(seed, baseDirectory); }
            catch (Fail f) { throw new ArgumentException("seed: " + f.Message); }
        }

        void AddSeedTree(Dictionary<string, object> seed, string baseDirectory)
        {
            foreach (var r in Section(seed, "resources"))
            {
                var res = new ResourceRec
                {
                    Name = Str(r, "name"), Version = Convert.ToString(Arg(r, "version", true), System.Globalization.CultureInfo.InvariantCulture),
                    MinAppVersion = Long(r, "min_app_version", 0),
                    Values = (Dict(r, "values", false) ?? new Dictionary<string, object>()).ToDictionary(kv => kv.Key, kv => (object)(kv.Value as string ?? ToJson(kv.Value)))
                };
                var p = Dict(r, "payload", false);
                if (p != null) res.Payload = MakeBundle(p, res.Name, baseDirectory);
                m_resources.RemoveAll(x => x.Name == res.Name && x.MinAppVersion == res.MinAppVersion);
                m_resources.Add(res);
            }
            foreach (var e in Section(seed, "events"))
            {
                var ev = new EventRec
                {
                    Id = (int)Long(e, "id"), Type = (int)Long(e, "type"), Start = Long(e, "start"), End = Long(e, "end"),
                    Data = Dict(e, "data", false) ?? new Dictionary<string, object>(),
                    Rewards = List(e, "rewards", false) ?? new List<object>()
                };
                PutEvent(ev, (List(e, "leaderboards", false) ?? new List<object>()).OfType<string>());
            }
            foreach (var m in Section(seed, "messages"))
            {
                var msg = new MessageRec
                {
                    Id = (int)Long(m, "id", m_appMessages.Select(x => (long)x.Id).DefaultIfEmpty(0).Max() + 1),
                    Type = Long(m, "type"), Expires = Long(m, "expires", 0), EventId = (int)Long(m, "event_id", 0),
                    Data = Dict(m, "data", false) ?? new Dictionary<string, object>()
                };
                if (msg.Id <= 0) throw new ArgumentException("app message ids must be positive");
                var p = Dict(m, "payload", false);
                if (p != null) msg.Payload = MakeBundle(p, "message" + msg.Id, baseDirectory);
                m_appMessages.RemoveAll(x => x.Id == msg.Id);
                m_appMessages.Add(msg);
            }
            foreach (var f in Section(seed, "facebook"))
            {
                var fb = new FacebookAccount { Token = Str(f, "token"), Id = Str(f, "id"), Name = Str(f, "name", false) ?? "" };
                fb.Friends.UnionWith((List(f, "friends", false) ?? new List<object>()).OfType<string>());
                m_facebook[fb.Token] = fb;
            }
        }

        static IEnumerable<Dictionary<string, object>> Section(Dictionary<string, object> seed, string name) =>
            (seed.GetValueOrDefault(name) as List<object> ?? new List<object>()).Select(o =>
                o as Dictionary<string, object> ?? throw new ArgumentException("every entry of '" + name + "' must be an object"));

        Bundle MakeBundle(Dictionary<string, object> p, string alias, string baseDirectory)
        {
            byte[] bytes;
            string file = Str(p, "file", false);
            if (file != null) bytes = File.ReadAllBytes(Path.Combine(baseDirectory, file));
            else
            {
                var ms = new MemoryStream();
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (var kv in Dict(p, "assets"))
                    {
                        var entry = zip.CreateEntry(kv.Key, CompressionLevel.Optimal);
                        entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero); // same bytes, same CRC
                        using (var s = entry.Open())
                        {
                            byte[] text = Encoding.UTF8.GetBytes(kv.Value as string ?? ToJson(kv.Value));
                            s.Write(text, 0, text.Length);
                        }
                    }
                }
                bytes = ms.ToArray();
            }
            string safe = new string(alias.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' ? ch : '_').ToArray());
            var b = new Bundle
            {
                Id = m_bundles.Count + 1, Version = (int)Long(p, "version", 1), Guid = System.Guid.NewGuid().ToString("N"),
                Alias = alias, File = safe + ".unity3d", Bytes = bytes, Crc = Crc32(bytes),
                Hash = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant()
            };
            m_bundles.Add(b);
            return b;
        }

        static long Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte x in data)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
