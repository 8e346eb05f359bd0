/*
 * Drives a game run by the harness through text commands sent to named objects, and checks the
 * doomsday reset and the investor bonus. The first test plays three doomsdays under different
 * timed-event calendars, then restarts the harness to read back what was kept. The second checks
 * how the investor count scales a room's output. The static helpers read the harness's current
 * game and singletons on each access.
 */
using System;
using GamePlayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    public class DoomsdayTests
    {
        static ClickerGameController Game { get { return GameHarness.Game; } }
        static CurrencyGenerator Kitchen { get { return CurrencyGeneratorManager.Instance.GetGenerator(0, (int)ClickerConstants.TopicType.Kitchen); } }

        /// <summary>
        /// The chosen apocalypse is read back as the name of the sprite on the share panel's image.
        /// </summary>
        static string Apocalypse { get { return Player.Find("DoomsdayScreen/SharePanel/Apocalypse").GetComponent<Image>().sprite.name; } }

        static TimedEvent Window(int startDaysFromToday, string name)
        {
            // The start is inclusive and the end exclusive, so each window spans two days.
            // Window(-1, …) runs from yesterday until tomorrow and so holds today, while Window(3,
            // …) or Window(5, …) lies wholly in the future.
            DateTime start = DateTime.Today.AddDays(startDaysFromToday), end = start.AddDays(2);
            return new TimedEvent
            {
                startTimeInclusive = new TimedEvent.DateSpecifier { Year = start.Year, Month = start.Month, DayOfMonth = start.Day },
                endTimeExclusive = new TimedEvent.DateSpecifier { Year = end.Year, Month = end.Month, DayOfMonth = end.Day },
                doomsdaySpecifics = new TimedEvent.DoomsdaySpecifier { Name = name }
            };
        }

        [Fact]
        public void DoomsdayClaimsTheSharesResetsTheRunCountsItSavesAndShowsTheOpenWindowsApocalypse()
        {
            using (var h = new GameHarness(false))
            {
                GameHarness.Ready();
                // Only the HALLOWEEN window is open today, so the first doomsday must show it and
                // not the future CHRISTMAS one.
                TimeLockManager.Instance.events = new[] { Window(-1, "HALLOWEEN"), Window(5, "CHRISTMAS") };
                Program.Run("send Sector/Kitchen OnPurchaseButtonClicked");
                // With the kitchen bought and 2.5e6 cash added, the asserts below expect the
                // kitchen no longer purchased, cash down to 20 and 2 investors earned.
                Game.AddCash(2.5e6, true);
                Program.Run("send DoomsdayScreen CauseDoomsday");
                Assert.False(Kitchen.IsPurchased);
                Assert.Equal(20, Game.CurrentCashTotal);
                Assert.Equal(2, InvestorManager.Instance.LifeTimeInvestorsEarned);
                Assert.Equal("> DoomsdayScreen/SharePanel: active | Doomsdays: Doomsday #2 | Mutants: 2 Mutants!", Program.Show("DoomsdayScreen/SharePanel"));
                Assert.Equal("HALLOWEEN", Apocalypse);
                Program.Run("send Settings OpenPopup");
                // After this single doomsday the settings popup already reports two resets along
                // with the two investors.
                Assert.Contains("TotalInvestors: 2 | TotalResets: 2", Program.Show("Settings"));

                // Outside every window: one of the apocalypses that no window names.
                TimeLockManager.Instance.events = Array.ConvertAll(new[] { "CHRISTMAS", "HALLOWEEN", "CHINESE_NEW_YEAR", "JULY_FOURTH" }, name => Window(3, name));
                Program.Run("send DoomsdayScreen CauseDoomsday");
                Assert.Contains(Apocalypse, new[] { "nuke", "tsunami", "volcano", "meteor", "ufo", "locusts", "monkeyDoomsday", "zombies", "robots" });
                // The piggybank stays off after the second doomsday and turns on with the third.
                Assert.False(PiggybankManager.Instance.IsEnabled);
                Program.Run("send DoomsdayScreen CauseDoomsday");
                Assert.True(PiggybankManager.Instance.IsEnabled);

                // Starting the harness again and waiting for readiness reloads the game, and the
                // asserts check what was kept.
                h.Start();
                GameHarness.Ready();
                Assert.Equal(3, Game.LifeTimeResets);
                Assert.Equal(2, InvestorManager.Instance.LifeTimeInvestorsEarned);
                Assert.Equal(20, Game.CurrentCashTotal);
            }
        }

        [Fact]
        public void EachInvestorAddsTheBonusPercentToTheRoomsOutputAndTheEarnings()
        {
            using (new GameHarness(false))
            {
                GameHarness.Ready();
                Program.Run("send Sector/Kitchen OnPurchaseButtonClicked");
                // One bought kitchen with no investors earns 1 per second.
                Assert.Equal(1, Game.CashPerSecond);
                Program.Run("send InvestorManager set_LifeTimeInvestorsEarned 50");
                // With 50 investors the output doubles to 2 per second, so these 50 together add
                // 100 percent, and the room's own display shows the same rate.
                Assert.Equal(2, Game.CashPerSecond);
                Assert.Contains("Output: 2/s", Program.Show("Sector/Kitchen"));
            }
        }
    }
}
