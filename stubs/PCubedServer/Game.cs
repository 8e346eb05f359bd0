// Stand-in for the game's server (PCubed), written for this project's client
// (src/MelriLor/PCubed). Leaderboards, limited-time events and rewards
// (LeaderboardService, LimitedTimeEventService, RewardService).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PCubedServer
{
    sealed class Board
    {
        public int Id;
        public string Name;
        public EventRec Event;   // set when the board belongs to an event: it resets at the event's end
        public Dictionary<long, (long score, string meta, long seq)> Best = new Dictionary<long, (long, string, long)>();
    }

    sealed class EventRec
    {
        public int Id, Type;
        public long Start, End;
        public Dictionary<string, object> Data;
        public List<Board> Boards = new List<Board>();
        public List<object> Rewards = new List<object>();
        public string Hash;

        public Dictionary<string, object> Tree(bool withHash)
        {
            var t = Server.Obj("id", Id, "data", Data, "type", Type, "start_time", Start, "end_time", End,
                "leaderboards", Boards.Select(b => (object)Server.Obj("id", b.Id, "name", b.Name)).ToList(), "rewards", Rewards);
            if (withHash) t["hash"] = Hash;
            return t;
        }
    }

    sealed class RewardRec
    {
        public string Guid;
        public long User;
        public Dictionary<string, object> Tree;
        public bool Claimed;
        public string Source;   // "event:ID:USER" for an event's ranked reward
    }

    public sealed partial class Server
    {
        readonly Dictionary<string, Board> m_boards = new Dictionary<string, Board>();
        readonly Dictionary<int, EventRec> m_events = new Dictionary<int, EventRec>();
        readonly Dictionary<string, RewardRec> m_rewards = new Dictionary<string, RewardRec>();
        long m_scoreSeq;

        void RegisterGame()
        {
            Route("/leaderboards/post", true, c =>
            {
                var subs = Many(c.Args, "leaderboards").Select(lb =>
                    (object)Submit(BoardNamed(Str(lb, "name")), c.User, Long(lb, "score"), Str(lb, "score_metadata", false))).ToList();
                return Obj("submissions", subs);
            });
            Route("/leaderboards/get", true, ReadBoard);
            Route("/event/v1/hashes/valid", true, c =>
            {
                // Ids whose cached hash differs from the event's current one (or that no longer exist).
                var changed = new List<object>();
                foreach (var kv in Dict(c.Args, "hashes"))
                {
                    if (!int.TryParse(kv.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id)) continue;
                    if (!m_events.TryGetValue(id, out EventRec e) || !(kv.Value is string h) || h != e.Hash) changed.Add((long)id);
                }
                return Obj("changed_hashes", changed);
            });
            Route("/event/v1/ids/get", true, c =>
            {
                // Asked ids that exist; with no ids, every event that has not ended yet.
                var ids = List(c.Args, "ids").Select(o => o is long l ? l : -1).ToList();
                var found = ids.Count == 0 ? m_events.Values.Where(e => e.End > Now).OrderBy(e => e.Id)
                                           : ids.Distinct().Where(i => i >= 0 && i <= int.MaxValue && m_events.ContainsKey((int)i)).Select(i => m_events[(int)i]);
                return Obj("events", found.Select(e => (object)e.Tree(true)).ToList());
            });
            Route("/event/v1/submit_score", true, c =>
            {
                EventRec e = EventArg(c);
                if (Now < e.Start || Now >= e.End) throw new Fail(Fail.InvalidRequest, "event " + e.Id + " is not running");
                long score = Long(c.Args, "score");
                string meta = Str(c.Args, "score_metadata", false);
                return Obj("submissions", e.Boards.Select(b => (object)Submit(b, c.User, score, meta)).ToList());
            });
            Route("/event/v1/get_ranked_reward", true, RankedReward);
            Route("/reward/award", true, c =>
            {
                string guid = Str(c.Args, "guid");
                if (!m_rewards.TryGetValue(guid, out RewardRec r) || r.User != c.User.Id) throw new Fail(Fail.NotFound, "no such reward for this user");
                if (r.Claimed) throw new Fail(Fail.NotFound, "reward already claimed");
                r.Claimed = true;
                return new Dictionary<string, object>(r.Tree);
            });
            Route("/reward/create", true, c =>
            {
                var spec = Dict(c.Args, "reward");
                long to = Long(spec, "user");
                if (!m_users.ContainsKey(to)) throw new Fail(Fail.NotFound, "no user " + to);
                object data = spec.GetValueOrDefault("data");
                var item = Obj("type", Long(spec, "item"), "amount", Long(spec, "amount"), "data", data == null || data is string ? data : ToJson(data));
                return Obj("guid", NewReward(to, Obj("items", new List<object> { item })).Guid);
            });
        }

        /// <summary>An argument that is one object or a list of objects.</summary>
        static IEnumerable<Dictionary<string, object>> Many(Dictionary<string, object> args, string key)
        {
            object v = Arg(args, key, true);
            if (v is Dictionary<string, object> one) return new[] { one };
            if (v is List<object> l && l.All(o => o is Dictionary<string, object>)) return l.Cast<Dictionary<string, object>>();
            throw new Fail(Fail.InvalidRequest, "argument '" + key + "' must be an object or a list of objects");
        }

        Board BoardNamed(string name)
        {
            if (!m_boards.TryGetValue(name, out Board b)) m_boards[name] = b = new Board { Id = m_boards.Count + 1, Name = name };
            return b;
        }

        static List<(long user, long score, string meta)> Ranked(Board b) =>
            b.Best.OrderByDescending(kv => kv.Value.score).ThenBy(kv => kv.Value.seq).Select(kv => (kv.Key, kv.Value.score, kv.Value.meta)).ToList();

        static long RankOf(Board b, long user) => Ranked(b).FindIndex(e => e.user == user) + 1;

        /// <summary>Keeps the user's best score; the answer tells whether this one is the new best.</summary>
        Dictionary<string, object> Submit(Board b, UserRec u, long score, string meta)
        {
            bool high = !b.Best.TryGetValue(u.Id, out var old) || score > old.score;
            if (high) b.Best[u.Id] = (score, meta, ++m_scoreSeq);
            return Obj("name", b.Name, "rank", RankOf(b, u.Id), "highscore", high, "score", b.Best[u.Id].score);
        }

        Dictionary<string, object> ReadBoard(Call c)
        {
            var q = Many(c.Args, "leaderboards").First();
            string type = Str(q, "type");
            Board b = BoardNamed(Str(q, "name"));
            var all = Ranked(b);
            var rows = all.Select((e, i) => (e.user, e.score, e.meta, rank: (long)i + 1)).ToList();
            long max = Long(q, "max_results", 0);
            int take = max > 0 ? (int)Math.Min(max, int.MaxValue) : int.MaxValue;
            switch (type)
            {
                case "all_top": rows = rows.Take(take).ToList(); break;
                case "all":
                    // A window of max_results rows around the user (the top when the user has no score).
                    int me = rows.FindIndex(r => r.user == c.User.Id);
                    int from = me < 0 || take == int.MaxValue ? 0 : Math.Max(0, Math.Min(me - take / 2, rows.Count - take));
                    rows = rows.Skip(from).Take(take).ToList();
                    break;
                case "user_and_friends":
                    var ids = new HashSet<long>(Friends(c.User).Select(f => f.Id)) { c.User.Id };
                    rows = rows.Where(r => ids.Contains(r.user)).Take(take).ToList();
                    break;
                case "ranks":
                    rows = List(q, "ranks").OfType<long>().Where(r => r >= 1 && r <= rows.Count).Distinct().Select(r => rows[(int)r - 1]).ToList();
                    break;
                default: throw new Fail(Fail.InvalidRequest, "unknown leaderboard type '" + type + "'");
            }
            bool states = Flag(q, "with_states"), metas = Flag(q, "score_metadata");
            var list = rows.Select(r =>
            {
                UserRec u = m_users[r.user];
                var t = Obj("user_id", r.user, "score", r.score, "alias", u.Alias, "rank", r.rank);
                if (states && u.PublicState != null) t["public_state"] = u.PublicState;
                if (metas && r.meta != null) t["score_metadata"] = r.meta;
                return (object)t;
            }).ToList();
            var answer = Obj("leaderboard", list);
            if (b.Event != null)
            {
                answer["meta"] = Obj("reset_time", DateTimeOffset.FromUnixTimeSeconds(b.Event.End).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                                     "reset_seconds", (double)Math.Max(0, b.Event.End - Now));
            }
            return answer;
        }

        EventRec EventArg(Call c)
        {
            long id = Long(c.Args, "event_id");
            if (id < 0 || id > int.MaxValue || !m_events.TryGetValue((int)id, out EventRec e)) throw new Fail(Fail.NotFound, "no event " + id);
            return e;
        }

        /// <summary>
        /// The user's score and rank on the event's first board and the event reward whose rank range
        /// holds that rank. The reward gets a guid to claim with /reward/award only once the event has
        /// ended; before then it is a preview of the current standing.
        /// </summary>
        Dictionary<string, object> RankedReward(Call c)
        {
            EventRec e = EventArg(c);
            Board b = e.Boards[0];
            if (!b.Best.TryGetValue(c.User.Id, out var best)) throw new Fail(Fail.NotFound, "no score for event " + e.Id);
            long rank = RankOf(b, c.User.Id);
            var reward = e.Rewards.OfType<Dictionary<string, object>>().FirstOrDefault(r =>
            {
                long lo = Long(r, "lb_min_rank", 1), hi = Long(r, "lb_max_rank", long.MaxValue);
                return Math.Min(lo, hi) <= rank && rank <= Math.Max(lo, hi);
            }) ?? Obj("items", new List<object>());
            var tree = new Dictionary<string, object>(reward);
            if (Now >= e.End)
            {
                string key = "event:" + e.Id + ":" + c.User.Id;
                RewardRec r = m_rewards.Values.FirstOrDefault(x => x.Source == key) ?? NewReward(c.User.Id, new Dictionary<string, object>(reward));
                r.Source = key;
                tree["guid"] = r.Guid;
            }
            var answer = Obj("score", best.score, "rank", rank, "reward", tree);
            if (best.meta != null) answer["meta"] = best.meta;
            return answer;
        }

        RewardRec NewReward(long user, Dictionary<string, object> tree)
        {
            var r = new RewardRec { Guid = Guid.NewGuid().ToString(), User = user, Tree = tree };
            tree["guid"] = r.Guid;
            m_rewards[r.Guid] = r;
            return r;
        }

        /// <summary>Adds or replaces an event; its hash is taken over its content.</summary>
        void PutEvent(EventRec e, IEnumerable<string> boardNames)
        {
            foreach (string n in boardNames.DefaultIfEmpty("event_" + e.Id))
            {
                Board b = BoardNamed(n);
                b.Event = e;
                e.Boards.Add(b);
            }
            e.Hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(ToJson(e.Tree(false))))).ToLowerInvariant();
            m_events[e.Id] = e;
        }
    }
}
