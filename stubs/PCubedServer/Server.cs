// Stand-in for the game's server (PCubed), written for this project's client
// (src/MelriLor/PCubed). Core: HTTP on 127.0.0.1, the request envelope, sessions, errors, JSON trees.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PCubedServer
{
    /// <summary>A failed request: answered as {"error": {"code", "message"}} with HTTP 200.</summary>
    public sealed class Fail : Exception
    {
        // The client's MelriLor.PCubed.Error values.
        public const int Unknown = 1, InvalidRequest = 3, InvalidHash = 4, InvalidSession = 5, UserNotFound = 6,
            InvalidFacebookToken = 7, InvalidGoogleToken = 8, InvalidToken = 9, NotFound = 10;
        public readonly int Code;
        public Fail(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>One request: its arguments (the "msg" object) and the session's user, if any.</summary>
    sealed class Call
    {
        public Dictionary<string, object> Args;
        public UserRec User;
        public string SessionId;
    }

    public sealed partial class Server : IDisposable
    {
        readonly object m_gate = new object();
        readonly Dictionary<string, (bool session, Func<Call, Dictionary<string, object>> run)> m_routes =
            new Dictionary<string, (bool, Func<Call, Dictionary<string, object>>)>();
        readonly Dictionary<string, long> m_sessions = new Dictionary<string, long>();
        readonly HashSet<string> m_nonces = new HashSet<string>();
        HttpListener m_listener;
        volatile bool m_down;

        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port;

        /// <param name="stateFilePath">the state file (State.cs), loaded here and written after each answered request; null: none</param>
        public Server(string seedFilePath = null, string stateFilePath = null)
        {
            RegisterUsers();
            RegisterGame();
            RegisterData();
            if (seedFilePath != null) LoadSeed(seedFilePath);
            m_statePath = stateFilePath;
            LoadState();
        }

        void Route(string path, bool needsSession, Func<Call, Dictionary<string, object>> run) => m_routes[path] = (needsSession, run);

        public void Start(int port = 0)
        {
            if (m_down && m_listener != null) { m_down = false; return; }   // back up, on the port it kept
            if (m_listener != null) throw new InvalidOperationException("already started");
            if (port == 0)
            {
                // HttpListener cannot bind port 0: let the system pick a free port first.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(Url + "/");
            m_listener.Start();
            var listener = m_listener;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); }
                    catch (Exception) { break; }
                    _ = Task.Run(() => Serve(ctx));
                }
            });
        }

        /// <summary>
        /// The server goes down: each request not yet begun is answered 503 until Start. The port stays bound, as
        /// closing the listener would answer the requests that it holds with an empty 200 OK.
        /// </summary>
        public void Stop() => m_down = true;

        public void Dispose()
        {
            var l = m_listener;
            m_listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (Exception) { }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                if (m_down) { ctx.Response.StatusCode = 503; ctx.Response.Close(); return; }
                var ms = new System.IO.MemoryStream();
                ctx.Request.InputStream.CopyTo(ms);
                string path = ctx.Request.Url.AbsolutePath;
                byte[] output;
                string type = "application/json";
                if (ctx.Request.HttpMethod == "GET" && path.StartsWith("/payload/"))
                {
                    Bundle b;
                    lock (m_gate) b = m_bundles.FirstOrDefault(x => path == "/payload/" + x.Guid + "/" + x.File);
                    if (b == null) { ctx.Response.StatusCode = 404; output = Encoding.UTF8.GetBytes("not found"); type = "text/plain"; }
                    else { output = b.Bytes; type = "application/octet-stream"; }
                }
                else
                {
                    output = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Handle(path, ms.ToArray()), s_json));
                }
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = output.Length;
                ctx.Response.OutputStream.Write(output, 0, output.Length);
                ctx.Response.Close();
            }
            catch (Exception) { try { ctx.Response.Abort(); } catch (Exception) { } }
        }

        /// <summary>Reads the envelope {"msg": {...}, "key": "...", "hash": "..."} and runs the route.</summary>
        Dictionary<string, object> Handle(string path, byte[] body)
        {
            try
            {
                if (!RawMember(body, "msg", out int start, out int end)) throw new Fail(Fail.InvalidRequest, "request has no msg");
                Dictionary<string, object> root, args;
                try
                {
                    root = Tree(body) as Dictionary<string, object>;
                    // The arguments are read from the same bytes the hash covers.
                    args = Tree(body.AsSpan(start, end - start).ToArray()) as Dictionary<string, object>;
                }
                catch (JsonException) { throw new Fail(Fail.InvalidRequest, "body is not JSON"); }
                if (args == null) throw new Fail(Fail.InvalidRequest, "msg is not an object");
                if (!(root.GetValueOrDefault("key") is string)) throw new Fail(Fail.InvalidRequest, "request has no key");
                if (root.TryGetValue("hash", out object hash))
                {
                    string want = Convert.ToHexString(SHA256.HashData(body.AsSpan(start, end - start))).ToLowerInvariant();
                    if (!(hash is string h) || h.ToLowerInvariant() != want) throw new Fail(Fail.InvalidHash, "hash does not match msg");
                }
                string nonce = Str(args, "nonce");
                Str(args, "app_version");
                lock (m_gate)
                {
                    if (!m_nonces.Add(nonce)) throw new Fail(Fail.InvalidRequest, "nonce already used");
                    if (!m_routes.TryGetValue(path, out var route)) throw new Fail(Fail.NotFound, "no such URL: " + path);
                    var call = new Call { Args = args };
                    if (args.GetValueOrDefault("session_id") is string sid && m_sessions.TryGetValue(sid, out long uid))
                    {
                        call.SessionId = sid;
                        call.User = m_users[uid];
                    }
                    if (route.session && call.User == null) throw new Fail(Fail.InvalidSession, "a valid session_id is needed");
                    var answer = route.run(call);
                    SaveState();
                    return answer;
                }
            }
            catch (Fail f) { return ErrorTree(f.Code, f.Message); }
            catch (Exception e) { return ErrorTree(Fail.Unknown, e.GetType().Name + ": " + e.Message); }
        }

        static Dictionary<string, object> ErrorTree(int code, string message) =>
            Obj("error", Obj("code", code, "message", message));

        /// <summary>Finds the raw bytes of a top-level member's value without re-serialising.</summary>
        static bool RawMember(byte[] body, string name, out int start, out int end)
        {
            start = end = 0;
            try
            {
                var r = new Utf8JsonReader(body);
                if (!r.Read() || r.TokenType != JsonTokenType.StartObject) return false;
                while (r.Read() && r.TokenType == JsonTokenType.PropertyName)
                {
                    bool hit = r.ValueTextEquals(name);
                    r.Read();
                    long s = r.TokenStartIndex;
                    r.Skip();
                    if (hit) { start = (int)s; end = (int)r.BytesConsumed; return true; }
                }
            }
            catch (JsonException) { }
            return false;
        }

        string NewSession(UserRec u)
        {
            string sid = Hex(24);
            m_sessions[sid] = u.Id;
            return sid;
        }

        // ---- JSON trees: objects are Dictionary<string,object>, arrays List<object>, numbers long or double.

        internal static object Tree(byte[] json)
        {
            using (var doc = JsonDocument.Parse(json)) return Tree(doc.RootElement);
        }

        internal static object Tree(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().Aggregate(new Dictionary<string, object>(), (d, p) => { d[p.Name] = Tree(p.Value); return d; });
                case JsonValueKind.Array: return e.EnumerateArray().Select(Tree).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        internal static string ToJson(object o) => JsonSerializer.Serialize(o, s_json);

        internal static Dictionary<string, object> Obj(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }

        static object Arg(Dictionary<string, object> d, string key, bool required)
        {
            if (d != null && d.TryGetValue(key, out object v) && v != null) return v;
            if (required) throw new Fail(Fail.InvalidRequest, "missing argument '" + key + "'");
            return null;
        }

        static T Typed<T>(Dictionary<string, object> d, string key, bool required, string what)
        {
            object v = Arg(d, key, required);
            if (v == null) return default(T);
            if (v is T t) return t;
            throw new Fail(Fail.InvalidRequest, "argument '" + key + "' must be " + what);
        }

        internal static string Str(Dictionary<string, object> d, string key, bool required = true) => Typed<string>(d, key, required, "a string");
        internal static Dictionary<string, object> Dict(Dictionary<string, object> d, string key, bool required = true) => Typed<Dictionary<string, object>>(d, key, required, "an object");
        internal static List<object> List(Dictionary<string, object> d, string key, bool required = true) => Typed<List<object>>(d, key, required, "a list");

        internal static long Long(Dictionary<string, object> d, string key, long? fallback = null)
        {
            object v = Arg(d, key, fallback == null);
            if (v == null) return fallback.Value;
            if (v is long l) return l;
            if (v is double x && x == Math.Floor(x)) return (long)x;
            throw new Fail(Fail.InvalidRequest, "argument '" + key + "' must be a whole number");
        }

        internal static bool Flag(Dictionary<string, object> d, string key) => Arg(d, key, false) is bool b && b;

        internal static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        internal static string Hex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
    }
}
