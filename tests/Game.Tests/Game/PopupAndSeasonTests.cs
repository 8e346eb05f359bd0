using System;
using System.Globalization;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;
using ID = TimedEvent.TimedEventID;

namespace Game.Tests.Game
{
    public class PopupAndSeasonTests
    {
        [Fact]
        public void PopupDialogRunsTheCallbackOnYesOnly()
        {
            using (new GameHarness(false))
            {
                Assert.Equal("> PopupDialog/Screen: inactive", Program.Show("PopupDialog/Screen"));
                var dialog = PopupDialog.Instance;
                Func<string, bool> shown = name => Player.Find("PopupDialog/Screen/" + name).activeSelf;
                int answers = 0;
                dialog.ShowYesNoDialog("title", "message", "", () => answers++, true, ClickerSound.piggyBankAddGold);
                Assert.True(shown("YesNo") && !shown("OK"));
                Assert.Equal(ClickerSound.piggyBankAddGold, dialog.yesButtonSound.sound);
                Program.Run("send PopupDialog OnClickNo");
                Assert.Equal(0, answers);
                Assert.False(dialog.IsDialogShowing());

                dialog.ShowYesNoDialog("title", "message", "", () => answers++);
                Assert.Equal(ClickerSound.selection, dialog.yesButtonSound.sound);
                Program.Run("send PopupDialog OnClickYes");
                Assert.Equal(1, answers);
                Assert.False(dialog.IsDialogShowing());

                dialog.ShowInfoDialog("title", "message", "", () => answers++, false);
                Assert.Equal("> PopupDialog/Screen: active", Program.Show("PopupDialog/Screen"));
                Assert.True(shown("OK") && !shown("YesNo") && !shown("Girl"));
                Program.Run("send PopupDialog OnClickYes");
                Program.Run("send PopupDialog OnClickYes");
                Assert.Equal(2, answers);
            }
        }

        [Fact]
        public void APopupOpenedRightAfterItsCloseStaysOpen()
        {
            using (new GameHarness(false))
            {
                // The modal dog popup's Close and, a frame later, its coroutine both close it.
                foreach (var (popup, open, close, screen) in new[] { ("Settings", "OpenPopup", "ClosePopup", "Settings"),
                    ("DogCompanionPopup", "OpenModalPopup", "Close", "DogCompanionPopup/Screen") })
                {
                    Program.Run("send " + popup + " " + open);
                    Program.Run("send " + popup + " " + close);
                    Program.Run("send " + popup + " " + open);
                    Player.RunFor(0.5f);
                    Assert.True(Player.Find(screen).activeSelf);
                    Program.Run("send " + popup + " " + close);
                    Player.RunFor(0.5f);
                    Assert.False(Player.Find(screen).activeSelf);
                }
            }
        }

        [Fact]
        public void TimeLockManagerOpensTodaysEventFromThePlayersWindows()
        {
            using (new GameHarness(false))
            {
                DateTime now = DateTime.Now, cny = NewYear(now.Year);
                Func<int, int, DateTime> day = (m, d) => new DateTime(now.Year, m, d);
                var windows = new[] { (ID.CHRISTMAS, day(12, 1), day(12, 27)), (ID.HALLOWEEN, day(10, 20), day(11, 2)),
                    (ID.CHINESE_NEW_YEAR, cny, cny.AddDays(15)), (ID.JULY_FOURTH, day(7, 1), day(7, 6)) };
                var manager = TimeLockManager.Instance;
                foreach (var (id, start, end) in windows)
                {
                    Assert.Equal(!(start <= now && now < end), manager.IsTimeLocked(id));
                }
                var open = windows.Where(w => w.Item2 <= now && now < w.Item3).Select(w => (ID?)w.Item1).FirstOrDefault();
                Assert.Equal(open, manager.GetCurrentTimedEvent()?.ID);
                Assert.Equal(open != null, manager.IsTimedEventActive());
            }
        }

        [Fact]
        public void TimedEventDateRulesAroundToday()
        {
            DateTime today = DateTime.Today, tomorrow = today.AddDays(1);
            int days = DateTime.DaysInMonth(today.Year, today.Month);

            // 0 takes the current field; the end is exclusive.
            Assert.True(Open(D(0, 0, 0), D(tomorrow)));
            Assert.False(Open(D(today), D(0, 0, 0)));
            // A negative year counts back from this one, a negative day from the month's length; -11 is January.
            Assert.True(Open(D(-1, today.Month, 1), D(tomorrow)));
            for (int back = 1; back < days; back++)
            {
                Assert.Equal(days - back <= today.Day, Open(D(0, 0, -back), D(tomorrow)));
            }
            Assert.True(Open(D(0, -11, 1), D(tomorrow)));
            // An end month before the start month is in the next year.
            Assert.True(Open(D(0, 0, 0), D(0, today.Month == 1 ? 12 : today.Month - 1, 1)));

            // Lunar: the window moves by the new year's month and day (month 1, day 1 = the new year).
            DateTime cny = NewYear(today.Year);
            Func<DateTime, DateTime> lunar = d => d.AddMonths(cny.Month - 1).AddDays(cny.Day - 1);
            DateTime last = Enumerable.Range(0, 400).Select(i => today.AddDays(-i)).First(d => lunar(d) <= today);
            Assert.True(Open(D(last), D(today.Year + 2, 1, 1), true));
            Assert.False(Open(D(last.AddDays(1)), D(today.Year + 2, 1, 1), true));
        }

        static bool Open(TimedEvent.DateSpecifier start, TimedEvent.DateSpecifier end, bool lunar = false) =>
            !new TimedEvent { startTimeInclusive = start, endTimeExclusive = end, isLunarTime = lunar }.ShouldLockEvent();

        static DateTime NewYear(int year) => new ChineseLunisolarCalendar().ToDateTime(year, 1, 1, 0, 0, 0, 0);

        static TimedEvent.DateSpecifier D(DateTime t) => D(t.Year, t.Month, t.Day);

        static TimedEvent.DateSpecifier D(int year, int month, int day) =>
            new TimedEvent.DateSpecifier { Year = year, Month = month, DayOfMonth = day };
    }
}
