// Stand-in for the game's server (PCubed), written for this project's client
// (src/MelriLor/PCubed). Users: create, login, upgrade, attach, alias and friends (UserService).
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCubedServer
{
    sealed class Auth
    {
        public string Type, Id, Token;
    }

    sealed class UserRec
    {
        public long Id;
        public string Alias = "", Name = "";
        public List<Auth> Auths = new List<Auth>();   // first entry is the primary sign-in
        public bool IsAnonymous => Auths[0].Type == "guid";
        public string PublicState;
        public string StateVersion;                     // private user state, null until first written
        public Dictionary<string, object> StateData;
        public long StateRevision;
        public string CognitoIdentity;
        public Dictionary<string, Dictionary<string, object>> Devices = new Dictionary<string, Dictionary<string, object>>();
        public HashSet<int> ReadAppMessages = new HashSet<int>();
    }

    sealed class FacebookAccount
    {
        public string Token, Id, Name;
        public HashSet<string> Friends = new HashSet<string>();
    }

    public sealed partial class Server
    {
        readonly Dictionary<long, UserRec> m_users = new Dictionary<long, UserRec>();
        readonly Dictionary<string, FacebookAccount> m_facebook = new Dictionary<string, FacebookAccount>(); // by token
        long m_nextUserId = 100001;

        void RegisterUsers()
        {
            Route("/user/login/create", false, Create);
            Route("/user/login/login", false, Login);
            Route("/user/login/upgrade", true, c => AddAuth(c, upgrade: true));
            Route("/user/login/attach", true, c => AddAuth(c, upgrade: false));
            Route("/user/login/friendslist", true, c => Obj("friends", Friends(c.User).Select(f => UserTree(f, false)).ToList<object>()));
            Route("/user/alias", true, c =>
            {
                // The server may change the alias it stores; the client keeps the one answered.
                string alias = new string(Str(c.Args, "alias").Where(ch => !char.IsControl(ch)).ToArray()).Trim();
                if (alias.Length > 24) alias = alias.Substring(0, 24).TrimEnd();
                if (alias.Length == 0) throw new Fail(Fail.InvalidRequest, "alias is empty");
                c.User.Alias = alias;
                return Obj("alias", alias);
            });
        }

        internal static Dictionary<string, object> UserTree(UserRec u, bool withTokens) => Obj(
            "id", u.Id, "alias", u.Alias, "name", u.Name,
            "auth", u.Auths.Select(a => (object)Obj("type", a.Type, "id", a.Id, "token", withTokens ? a.Token : "")).ToList());

        /// <summary>Checks a sign-in token and gives the auth id it stands for.</summary>
        string AuthId(string type, string token, out FacebookAccount fb)
        {
            fb = null;
            if (string.IsNullOrEmpty(token)) throw new Fail(Fail.InvalidRequest, "missing argument 'token'");
            switch (type)
            {
                case "guid": return token;
                case "facebook":
                    if (!m_facebook.TryGetValue(token, out fb)) throw new Fail(Fail.InvalidFacebookToken, "facebook token not accepted");
                    return fb.Id;
                case "google": throw new Fail(Fail.InvalidGoogleToken, "google token not accepted");
                default: throw new Fail(Fail.InvalidToken, "unsupported sign-in type '" + type + "'");
            }
        }

        UserRec Owner(string type, string authId) =>
            m_users.Values.FirstOrDefault(u => u.Auths.Any(a => a.Type == type && a.Id == authId));

        Dictionary<string, object> Create(Call c)
        {
            var login = Dict(c.Args, "login");
            string type = Str(login, "type");
            var u = new UserRec { Id = m_nextUserId++ };
            if (type == "guid")
            {
                string guid = Guid.NewGuid().ToString();
                u.Auths.Add(new Auth { Type = "guid", Id = guid, Token = guid });
                u.Alias = "Player" + u.Id;
            }
            else
            {
                string token = Str(login, "token");
                string id = AuthId(type, token, out FacebookAccount fb);
                if (Owner(type, id) != null) throw new Fail(Fail.InvalidToken, type + " account already belongs to a user");
                u.Auths.Add(new Auth { Type = type, Id = id, Token = token });
                u.Name = u.Alias = fb?.Name ?? ("Player" + u.Id);
            }
            m_users[u.Id] = u;
            return Obj("user", UserTree(u, true));
        }

        Dictionary<string, object> Login(Call c)
        {
            var login = Dict(c.Args, "login");
            string type = Str(login, "type"), token = Str(login, "token");
            string id = AuthId(type, token, out _);
            UserRec u = Owner(type, id);
            if (u == null) throw new Fail(Fail.UserNotFound, "no user signs in with this " + type);
            u.Auths.First(a => a.Type == type && a.Id == id).Token = token;
            return LoginTree(u, NewSession(u));
        }

        static Dictionary<string, object> LoginTree(UserRec u, string sid) => Obj("login", Obj("user", UserTree(u, true), "session_id", sid));

        /// <summary>upgrade: an anonymous user takes the new sign-in as primary; attach: it is added after the others, answered under "bind".</summary>
        Dictionary<string, object> AddAuth(Call c, bool upgrade)
        {
            var login = Dict(c.Args, "login");
            string type = Str(login, "type"), token = Str(login, "token");
            if (type == "guid") throw new Fail(Fail.InvalidRequest, "a guid sign-in cannot be added");
            string id = AuthId(type, token, out FacebookAccount fb);
            UserRec u = c.User, owner = Owner(type, id);
            if (owner != null && owner != u) throw new Fail(Fail.InvalidToken, type + " account already belongs to another user");
            if (upgrade && !u.IsAnonymous) throw new Fail(Fail.InvalidRequest, "only an anonymous user can be upgraded");
            Auth existing = u.Auths.FirstOrDefault(a => a.Type == type);
            if (existing != null && existing.Id != id) throw new Fail(Fail.InvalidRequest, "user already has another " + type + " account");
            if (existing != null) existing.Token = token;
            else if (upgrade) u.Auths.Insert(0, new Auth { Type = type, Id = id, Token = token });
            else u.Auths.Add(new Auth { Type = type, Id = id, Token = token });
            if (fb != null && u.Name == "") u.Name = fb.Name;
            return upgrade ? LoginTree(u, c.SessionId) : Obj("bind", LoginTree(u, c.SessionId)["login"]);
        }

        /// <summary>Friends are the users signed in with a facebook account that is a friend of one of the user's.</summary>
        internal List<UserRec> Friends(UserRec u)
        {
            var mine = new HashSet<string>(u.Auths.Where(a => a.Type == "facebook").Select(a => a.Id));
            var theirs = new HashSet<string>(m_facebook.Values.Where(f => mine.Contains(f.Id)).SelectMany(f => f.Friends)
                .Concat(m_facebook.Values.Where(f => f.Friends.Overlaps(mine)).Select(f => f.Id)));
            theirs.ExceptWith(mine);
            return m_users.Values.Where(o => o != u && o.Auths.Any(a => a.Type == "facebook" && theirs.Contains(a.Id))).ToList();
        }
    }
}
