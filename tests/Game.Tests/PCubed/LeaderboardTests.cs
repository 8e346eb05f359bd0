/*
 * Checks LeaderboardService against the harness, along with the parsing in LeaderboardReadResult
 * and LeaderboardSubmitResult. Several users post scores to one board named main. The scores are
 * then read back as top scores, around the user, among friends, and by given ranks. The parsing
 * test builds results from a completed Request and a data tree, and also covers a failed request
 * and a submission without a high-score flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using Xunit;
using Type = MelriLor.PCubed.Services.LeaderboardService.ScoreRequestType;

namespace Game.Tests.PCubed
{
    public class LeaderboardTests
    {
        static Dictionary<string, object> D(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }

        [Fact]
        public void PostScoreGivesRankHighScoreFlagAndBest()
        {
            using (var h = new PCubedHarness())
            {
                var boards = h.Service<LeaderboardService>();
                Assert.Null(boards.PostScore(10, "main"));   // no user: no request
                h.LoginAnonymous();
                var s = h.Wait(boards.PostScore(100, "main")).Submissions.Single();
                Assert.Equal(("main", 1L, true, 100L), (s.Name, s.Rank, s.IsHighScore, s.HighestScore));
                // A lower score is not a high score, and HighestScore keeps the earlier 100.
                s = h.Wait(boards.PostScore(50, "main")).Submissions.Single();
                Assert.Equal((false, 100L), (s.IsHighScore, s.HighestScore));
                h.Server.Stop();
                // With the server stopped, the operation still completes, carrying Error.Unknown
                // rather than returning null.
                Assert.Equal(Error.Unknown, h.Wait(boards.PostScore(200, "main")).Error.PCubedError);
            }
        }

        [Fact]
        public void ReadsAllUserAndFriendsTopAndGivenRanks()
        {
            // Two Facebook accounts with tokens fa and fb. The first lists the second as a friend.
            string seed = "{\"facebook\":[{\"token\":\"fa\",\"id\":\"1\",\"name\":\"Ann\",\"friends\":[\"2\"]},{\"token\":\"fb\",\"id\":\"2\"}]}";
            using (var h = new PCubedHarness(seed))
            {
                var users = h.Service<UserService>();
                var boards = h.Service<LeaderboardService>();
                // Scores are posted in order: 400 and 100 by two anonymous users, then 200 by fb
                // and 300 by fa. A null token means an anonymous login, so the last login leaves
                // fa as the current user.
                foreach (var (token, score) in new[] { ((string)null, 400L), (null, 100L), ("fb", 200L), ("fa", 300L) })
                {
                    if (token == null) h.LoginAnonymous();
                    else
                    {
                        h.Wait(users.CreateAuthenticatedUser(null, "facebook", token));
                        Assert.True(h.Wait(users.Login(null, "facebook", token)).Success);
                    }
                    h.Wait(boards.PostScore(score, "main", "m" + score));
                }
                // Ann (300) is logged in, Bob (200) her friend.
                string Read(AsyncPCubedOperation<LeaderboardReadResult> op) =>
                    string.Join(",", h.Wait(op).Scores.Select(s => s.Rank + ":" + s.Score + s.ScoreMetaData));
                Assert.Equal("1:400", Read(boards.RequestLeaderboard(Type.TopScores, "main", 1, callback: null)));
                // All with a count of 1 gives the current user's own entry at rank 2, below the
                // 400.
                Assert.Equal("2:300", Read(boards.RequestLeaderboard(Type.All, "main", 1, callback: null)));
                // Only the user and friends are listed, so the anonymous scores of 400 and 100 are
                // left out while the ranks stay global.
                Assert.Equal("2:300,3:200", Read(boards.RequestLeaderboard(Type.UserAndFriends, "main", 10, callback: null)));
                // Entries come back in the order the ranks were requested, 4 then 1, with their
                // metadata attached.
                Assert.Equal("4:100m100,1:400m400", Read(boards.RequestLeaderboardRanks(new List<int> { 4, 1 }, "main", withScoreMetaData: true)));
            }
        }

        [Fact]
        public void ResultsParseGoodDataAndRejectBad()
        {
            // A request completed with Error.None, which lets the result read its data.
            var ok = new Request("");
            ok.Complete(new RequestStatus(Error.None, ""), null, false);
            var data = D("leaderboard", new List<object>
                {
                    D("user_id", 7L, "score", 90L, "alias", "Pat", "rank", 1L, "partition", 3L, "score_metadata", "sm"),
                    D("user_id", 8L, "score", 80L, "rank", 2L), "x"   // no alias; not an entry
                },
                "meta", D("reset_time", "2030-01-02T03:04:05", "reset_seconds", 0.7, "num_partition", 4L));
            var r = new LeaderboardReadResult(ok, data);
            var s = r.Scores.Single();
            // The second entry has no alias and "x" is not a dictionary, so only the first entry
            // is kept.
            Assert.Equal((7L, 90L, "Pat", 1L, (short?)3, "sm"), (s.UserID, s.Score, s.Alias, s.Rank, s.Partition, s.ScoreMetaData));
            // 0.7 s left truncates to 0: expired.
            Assert.Equal((new DateTime(2030, 1, 2, 3, 4, 5), true, (short?)4), (r.ResetTime.ToUniversalTime(), r.IsExpired, r.NumPartitions));
            // A reset_time with no time part is not parsed and leaves ResetTime at
            // DateTime.MaxValue.
            Assert.Equal(DateTime.MaxValue, new LeaderboardReadResult(ok, D("meta", D("reset_time", "2030-01-02"))).ResetTime);
            var failed = new Request("");
            failed.Complete(new RequestStatus(Error.InvalidSession, ""), null, false);
            // A failed request gives no scores, even when the data is valid.
            Assert.Empty(new LeaderboardReadResult(failed, data).Scores);

            var sub = new LeaderboardSubmitResult();
            Assert.True(sub.AddSubmission(D("name", "a", "rank", 2L, "highscore", true, "score", 5L, "partition", 1L)));
            // Without the highscore flag the submission is refused and not added.
            Assert.False(sub.AddSubmission(D("name", "a", "rank", 2L, "score", 5L)));   // no highscore flag
            var t = sub.Submissions.Single();
            Assert.Equal(("a", 2L, true, 5L, (short?)1), (t.Name, t.Rank, t.IsHighScore, t.HighestScore, t.Partition));
        }
    }
}
