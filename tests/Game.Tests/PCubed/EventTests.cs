/*
 * Checks LimitedTimeEventService. It fetches events by id through a cache checked by hash, links
 * inbox messages to events, keeps events in key-value storage across restarts, handles scores and
 * ranked rewards for an event, and purges ended events once server time is reliable. Seed builds
 * the server's event JSON. Each event has type 258, a fixed start, a name in its data, and one
 * reward of 100 for ranks 1 to 10. The last test parses a LimitedTimeEvent data tree directly and
 * checks which fields it needs.
 */
using System.Collections.Generic;
using System.Linq;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests.PCubed
{
    public class EventTests
    {
        /// <summary>
        /// Each tuple becomes one event, so (1, "A", Live) gives id 1, data.name "A" and end Live.
        /// Adding a later seed with the same id replaces that event's content, which changes its
        /// hash.
        /// </summary>
        static string Seed(params (int id, string name, long end)[] events) => "{\"events\":[" + string.Join(",", events.Select(e =>
            "{\"id\":" + e.id + ",\"type\":258,\"start\":1600000000,\"end\":" + e.end + ",\"data\":{\"name\":\"" + e.name + "\"}," +
            "\"rewards\":[{\"lb_min_rank\":1,\"lb_max_rank\":10,\"items\":[{\"type\":1,\"amount\":100}]}]}")) + "]}";

        /// <summary>
        /// Live ends long after the present. Ended is 100 seconds after the seeded start, so it is
        /// already over once server time is known.
        /// </summary>
        const long Live = 4102444800, Ended = 1600000100;

        /// <summary>
        /// Sorts by ID and joins "id:name", so the result does not depend on the service's order,
        /// and a repeated event shows twice, as in "1:A2,1:A2".
        /// </summary>
        static string Names(IEnumerable<LimitedTimeEvent> events) =>
            string.Join(",", events.OrderBy(e => e.ID).Select(e => e.ID + ":" + e.Data["name"]));

        [Fact]
        public void RefreshChecksCacheByHashRefetchesChangedAndKeepsItAcrossRestart()
        {
            using (var h = new PCubedHarness(Seed((1, "A", Live), (2, "B", Live))))
            {
                h.LoginAnonymous();
                var events = h.Service<LimitedTimeEventService>();
                // Only the requested id comes back, although two events are seeded.
                Assert.Equal("1:A", Names(h.Wait(events.RefreshEvents(new[] { 1 }))));
                // 1 cached and unchanged, 2 fetched: both in the one operation.
                var both = events.RefreshEvents(new[] { 1, 2 });
                Assert.Equal("1:A,2:B", Names(h.Wait(both)));
                // The mixed operation, part cached and part fetched, still counts as successful.
                Assert.True(both.IsSuccessful);
                // The operator changes event 1: its hash no longer matches, so it is fetched again.
                h.Server.AddSeed(Seed((1, "A2", Live)));
                Assert.Equal("1:A2,2:B", Names(h.Wait(events.RefreshEvents(new[] { 1, 2 }))));
                // Two inbox messages link to the cached event 1.
                h.Server.AddSeed("{\"messages\":[{\"id\":4,\"type\":1,\"data\":{},\"event_id\":1},{\"id\":5,\"type\":1,\"data\":{},\"event_id\":1}]}");
                // The messages must be refreshed first, because RefreshInboxEvents works from the
                // event ids they carry.
                Assert.True(h.Wait(h.Service<MessagingService>().RefreshMessages()));
                // Yields one entry for each linked message, so event 1 appears twice.
                Assert.Equal("1:A2,1:A2", Names(h.Wait(events.RefreshInboxEvents())));

                // A stored entry that does not parse is left out at the next start.
                Assert.True(KeyValueStorage.TryGetKeyValue("pcub.lte.all", out DictionaryValue stored));
                var entries = stored.ToDictionary(kv => kv.Key, kv => (string)kv.Value);
                entries["9"] = "{}";
                KeyValueStorage.SetDictionary("pcub.lte.all", entries);
                h.Restart();
                h.LoginAnonymous();
                events = h.Service<LimitedTimeEventService>();
                // CurrentEvents is rebuilt from storage at start, before any refresh, and without
                // the bad entry.
                Assert.Equal("1:A2,2:B", Names(events.CurrentEvents.Values));
                Assert.Equal("1:A2", Names(h.Wait(events.RefreshEvents(new[] { 1 }))));   // stored hash still valid
            }
        }

        [Fact]
        public void SubmitScoreAndRankedReward()
        {
            using (var h = new PCubedHarness(Seed((1, "A", Live))))
            {
                var events = h.Service<LimitedTimeEventService>();
                h.LoginAnonymous();
                var running = h.Wait(events.RefreshEvents(new[] { 1 })).Single();
                var none = h.Wait(events.GetRankedRewardData(running));   // no score yet
                // Before any score is submitted, the reward lookup completes with NotFound and no
                // reward.
                Assert.Equal((Error.NotFound, null), (none.RequestResult.PCubedError, none.Reward));

                // The event's leaderboard is named "event_" plus its id. A first score gets rank 1
                // and counts as a high score.
                var sub = h.Wait(events.SubmitScoreForEvent(running, 500, "m")).Submissions.Single();
                Assert.Equal(("event_1", 1L, true, 500L), (sub.Name, sub.Rank, sub.IsHighScore, sub.HighestScore));
                var reward = h.Wait(events.GetRankedRewardData(running));
                // Rank 1 falls within the reward's range of 1 to 10, so the seeded reward of 100
                // is returned along with the score and metadata.
                Assert.Equal((500L, 1L, "m", 100L), (reward.Score, reward.Rank, reward.ScoreMetaData, reward.Reward.Items[0].Quantity));
            }
        }

        [Fact]
        public void PurgeExpiredOnlyWithReliableServerTime()
        {
            using (var h = new PCubedHarness(Seed((1, "A", Live), (2, "B", Ended), (3, "C", Ended))))
            {
                var events = h.Service<LimitedTimeEventService>();
                h.LoginAnonymous();
                h.Wait(events.RefreshEvents(new[] { 1, 2, 3 }));
                // Without server time nothing can be judged expired, so the purge returns false
                // and all three events remain.
                Assert.False(events.PurgeAllExpiredEvents(1));   // no server time yet
                Assert.Equal(3, events.CurrentEvents.Count);

                var time = h.Service<TimeService>();
                // Synchronise works asynchronously, so the test steps the player until the time
                // becomes reliable.
                time.Synchronise();
                Assert.True(Player.RunUntil(() => time.ServerTimeReliability == TimeService.Reliability.TimeReliable, 5));
                // Ids in the set are exempt. Event 2 has ended and is removed, event 3 has ended
                // but is kept, and event 1 is still live.
                Assert.True(events.PurgeAllExpiredEvents(1, new HashSet<int> { 3 }));
                Assert.Equal(new[] { 1, 3 }, events.CurrentEvents.Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void EventParsesRequiredAndOptionalFields()
        {
            var tree = new Dictionary<string, object>
            {
                { "id", 5L }, { "hash", "h" }, { "type", 257L }, { "data", new Dictionary<string, object>() }, { "end_time", 200L },
                { "leaderboards", new List<object> { new Dictionary<string, object> { { "id", 9L }, { "name", "lb" } }, "x" } }
            };
            var e = LimitedTimeEvent.CreateFromDataTree(tree);
            // Type 257 maps to AllianceEvent. A missing start reads as 0, missing rewards give
            // null rather than an empty list, and the non-dictionary leaderboard entry "x" is
            // dropped.
            Assert.Equal((5, "h", LimitedTimeEvent.LTEType.AllianceEvent, 0L, 200L, null), (e.ID, e.Hash, e.Type, e.StartTimeRaw, e.EndTimeRaw, e.Rewards));
            Assert.Equal("lb", e.Leaderboards.Single().Name);   // the bad entry is dropped

            tree["type"] = 7L;
            // A type number with no mapping becomes Unknown instead of failing the parse.
            Assert.Equal(LimitedTimeEvent.LTEType.Unknown, LimitedTimeEvent.CreateFromDataTree(tree).Type);
            // Removing any one of these four keys makes the parse return null.
            foreach (string required in new[] { "id", "hash", "data", "type" })
            {
                var missing = new Dictionary<string, object>(tree);
                missing.Remove(required);
                Assert.Null(LimitedTimeEvent.CreateFromDataTree(missing));
            }
        }
    }
}
