using System;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;
using Cat = MissionType.MissionCategory;

namespace Game.Tests.Game
{
    public class MissionTests
    {
        static MissionManager M { get { return MissionManager.Instance; } }
        static CountMission[] Slots { get { return Enumerable.Range(0, 3).Select(i => M.GetMissionSlot(i).Mission as CountMission).ToArray(); } }
        static void Run(params string[] lines) { Array.ForEach(lines, Program.Run); }
        static void Put(params MissionType[] types) { for (int i = 0; i < types.Length; i++) M.GetMissionSlot(i).Mission = types[i]?.CanHave(); }
        static string Progress { get { return string.Join(" ", Slots.Select(m => m.GetProgress())); } }

        [Fact]
        public void TutorialMissionsCompleteSurviveARestartAndPayWhenCollectedThenSlotsWaitAnHour()
        {
            using (var h = new GameHarness(false))
            {
                Assert.True(Player.RunUntil(() => Slots.All(m => m != null), 1));
                Run("send Missions LaunchPopup");
                Assert.Equal(3, Slots.Where(m => m.Category == Cat.TUTORIAL).Select(m => m.Source).Distinct().Count());
                Assert.False(M.DoCTA);
                Assert.Contains("| Progress: 0/", Program.Show("Missions/Slot1"));
                Assert.False(Player.Find("Missions/Slot1/Active/Collect").GetComponent<DCButton>().interactable);

                // What each tutorial mission asks for: a reset, an investor, cash earned, two rooms, ten taps.
                Run("send CurrencyGeneratorManager ResetData", "send InvestorManager set_LifeTimeInvestorsEarned 1");
                GameHarness.Game.AddCash(1000, true);
                Run("send Sector/Kitchen OnPurchaseButtonClicked", "send Sector/Dorm OnPurchaseButtonClicked");
                Run(Enumerable.Repeat("send Sector/Kitchen OnPurchaseMoreButtonClicked", 10).ToArray());
                Assert.True(M.DoCTA && Slots.All(m => m.Complete));
                Assert.True(Player.Find("Missions/Slot3/Active/Collect").GetComponent<DCButton>().interactable);
                var sources = Slots.Select(m => m.Source).ToArray();
                GameHarness.Game.SaveData();

                h.Start();
                Assert.Equal(sources, Slots.Select(m => m.Source));
                Assert.True(M.DoCTA && Slots.All(m => m.Complete));
                double gold = GameHarness.Game.CurrentGoldTotal + Slots.Sum(m => m.GoldReward);
                Run("send Missions LaunchPopup", "send Missions/Slot1 CollectOnClick", "send Missions/Slot2 CollectOnClick", "send Missions/Slot3 CollectOnClick");
                Assert.True(Player.RunUntil(() => M.MissionsCompleted == 3, 2));
                Assert.Equal(gold, GameHarness.Game.CurrentGoldTotal);
                Player.RunFor(0.6f);
                Assert.Contains("Time: New mission in: 00:59:5", Program.Show("Missions/Slot3"));
                GameHarness.Game.SaveData();

                h.Start();
                Assert.Equal(3, M.MissionsCompleted);
                Assert.Equal(sources.OrderBy(s => s), M.CompletedOneTimeMissions.OrderBy(s => s));
                Assert.All(Enumerable.Range(0, 3).Select(M.GetMissionSlot), s => Assert.True(s.Mission == null && s.TimeToNext > 3500));
            }
        }

        [Fact]
        public void AfterTheTutorialsSlotsTakeOneMissionPerCategoryAndTheWaitGrowsWithMissionsCompleted()
        {
            using (new GameHarness(false))
            {
                M.CompletedOneTimeMissions.AddRange(new[] { "BunkerBuildType", "PressItAgainType", "ConquerType", "CashMoneyType", "MakeMineMutantsType" });
                Put(new MissionType[3]);
                Player.Step();
                Assert.Equal(3, Slots.Select(m => m.Category).Where(c => c != Cat.TUTORIAL).Distinct().Count());

                foreach (var (done, hours) in new[] { (10, 3), (30, 6) })
                {
                    M.MissionsCompleted = done;
                    Put(new MissionType[3]);
                    Put(new PressItType(M, Cat.RESET));
                    Run("send CurrencyGeneratorManager ResetData");
                    Slots[0].Collect();
                    Player.Step();
                    Assert.InRange(M.GetMissionSlot(0).TimeToNext, hours * 3600 - 5, hours * 3600);
                }
            }
        }

        [Fact]
        public void GameEventsCountForTheMissionsThatCountThem()
        {
            using (new GameHarness(false))
            {
                Put(new PestProblemType(M, Cat.PEST), new ClearThemOutType(M, Cat.PEST), new IncidentalType(M, Cat.TAPPING));
                Run("send Sector/Kitchen StartIncident Pests", "send Sector/Kitchen OnPurchaseMoreButtonClicked", "send Sector/Kitchen EndIncident",
                    "send Sector/Kitchen OnPurchaseMoreButtonClicked");
                Assert.Equal("1/3 1/5 1/10", Progress);

                Put(new GoldenPestType(M, Cat.PEST), new UpgradeToRarityType(M, Cat.UNLOCK), new PerkedUpType(M, Cat.UNLOCK));
                GameHarness.Game.AddCash(1e6, false);
                Run("send Sector/Kitchen OnPurchaseButtonClicked", "send Sector/Kitchen StartIncident Pests", "send Sector/Kitchen EndIncident");
                Assert.Equal("0/1 0/1 0/1", Progress);
                Run(Enumerable.Repeat("send Sector/Kitchen OnPurchaseMoreButtonClicked", 24).ToArray());
                Run("send Sector/Kitchen StartIncident Pests", "send Sector/Kitchen EndIncident", "send OddballManager AddOddball Cookie");
                Assert.True(Slots.All(m => m.Complete));
            }
        }
    }
}
