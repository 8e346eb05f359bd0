/*
 * Tests the drone that a manager sends under the sector's IVI locator to fly across the screen.
 * NextDrone speeds up game time until one drone exists. Fly then steps frames one at a time and
 * records the drone's horizontal anchor and its facing (the sign of its x scale), stopping once
 * the drone is destroyed. The tests compare these traces around taps, popup buttons, forced states
 * and a changed timer. A looping sound that is playing on the sound manager counts as the drone
 * flying.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class DroneTests
    {
        /// <summary>
        /// Every drone in the scene; the tests expect at most one.
        /// </summary>
        static IVIPresent[] Drones { get { return Object.FindObjectsOfType<IVIPresent>(); } }
        static float X(IVIPresent drone) { return ((RectTransform)drone.transform).anchorMin.x; }
        static bool Popup { get { return Player.Find("IviPopup/Screen").activeSelf; } }
        static bool Flying { get { return SoundManager.Instance.GetComponents<AudioSource>().Any(s => s.loop && s.isPlaying); } }

        // The manager sends the next drone after the table's delay; game time runs 10 times faster, in even frames.
        static IVIPresent NextDrone()
        {
            // Each frame's game time is capped at 0.01. Twice the flying speed is used only while
            // waiting for the spawn, and it is then set back to 10 so that every trace runs at the
            // same rate.
            Time.maximumDeltaTime = 0.01f;
            Time.timeScale = 20f;
            Assert.True(Player.RunUntil(() => Drones.Length == 1, 10));
            Time.timeScale = 10f;
            var drone = Drones[0];
            Assert.Same(Sector.Instance.IviLocator, drone.transform.parent);
            return drone;
        }

        // Frames while the drone is there: its anchor and facing after each.
        static List<(float x, float facing)> Fly(IVIPresent drone, int frames)
        {
            var seen = new List<(float, float)>();
            // A destroyed drone compares equal to null while the reference is still held, so the
            // loop ends early and the trace holds only the frames the drone survived.
            for (int i = 0; i < frames && drone != null; i++)
            {
                Player.Step();
                Thread.Sleep(5);
                Assert.True(Drones.Length <= 1);
                // Checked again because the step just taken may have destroyed it.
                if (drone != null)
                {
                    seen.Add((X(drone), drone.transform.localScale.x));
                }
            }
            return seen;
        }

        [Fact]
        public void DroneFliesBackAndForthBetweenTheAnchorsUntilATapFreezesItAndOpensThePopup()
        {
            using (new GameHarness(false))
            {
                var drone = NextDrone();
                Assert.True(Flying);
                // Over 600 frames the anchor must stay within -0.1 to 0.85, and each frame's
                // facing must equal the sign of that frame's move. A turn is a change of facing
                // between consecutive moves.
                var seen = Fly(drone, 600);
                var moves = seen.Zip(seen.Skip(1), (a, b) => (dx: b.x - a.x, b.facing)).ToList();
                Assert.All(seen, s => Assert.InRange(s.x, -0.1f, 0.85f));
                Assert.All(moves, m => Assert.Equal(Mathf.Sign(m.dx), m.facing));
                int turns = moves.Zip(moves.Skip(1), (a, b) => a.facing != b.facing).Count(t => t);
                // Two or more turns mean it went one way, came back, and went the first way again.
                Assert.True(turns >= 2, "turns: " + turns);

                Program.Run("send IVIPresent(Clone) OnTapPrize");
                Assert.True(Popup);
                // For twenty frames after the tap the anchor stays at the last value recorded
                // before it.
                Assert.All(Fly(drone, 20), s => Assert.Equal(seen.Last().x, s.x));
            }
        }

        [Fact]
        public void DroneLeavesWhenItsTimeIsUpIsGoneOnlyPastTheLeftEdgeAndATapWhileLeavingFreezesIt()
        {
            using (new GameHarness(false))
            {
                var drone = NextDrone();
                Fly(drone, 100);
                // Initialise keeps the drone alive for float.MaxValue: only a timer at that end makes its time up.
                typeof(FairiePresent).GetField("m_currentTimer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(drone, float.MaxValue);
                // Once the timer is forced, the anchor falls on each of five frames and the drone
                // faces left from the second frame on; the first frame is skipped because it may
                // still show the old facing.
                var leaving = Fly(drone, 5);
                Assert.All(leaving.Zip(leaving.Skip(1), (a, b) => b.x < a.x), Assert.True);
                Assert.All(leaving.Skip(1), s => Assert.Equal(-1f, s.facing));

                // A tap while leaving opens the popup and holds the anchor still for ten frames.
                drone.OnTapPrize();
                Assert.True(Popup);
                float frozen = X(drone);
                Assert.All(Fly(drone, 10), s => Assert.Equal(frozen, s.x));

                // Setting Leaving again lets it go on. It is destroyed only a frame or two after
                // passing -0.2, its last recorded anchor lies between -0.22 and -0.2, and the
                // flight sound stops with it.
                drone.SetState(IVIState.Leaving);
                var gone = Fly(drone, 2000);
                Assert.True(drone == null);
                Assert.InRange(gone.Last().x, -0.22f, -0.2f);
                Assert.InRange(gone.Count(s => s.x < -0.2f), 1, 2);
                Assert.False(Flying);

                // The manager keeps sending drones after one is gone.
                NextDrone();
            }
        }

        [Fact]
        public void WatchingTheVideoGivesTheTablesMultiplierTimesAcesPerkAndExplodesTheDroneWithTheSupercharger()
        {
            using (var h = new GameHarness(false))
            {
                // With an Armory bought and an Ace added, watching the video must set the extra
                // multiplier to 4, close the popup, explode the drone with the supercharger text
                // and remove it within a limit of 5.
                RoomTests.StartWithCash(h, 1e7);
                Program.Run("send Sector/Armory OnPurchaseButtonClicked");
                Program.Run("send OddballManager AddOddball Ace");
                var drone = NextDrone();
                Program.Run("send IVIPresent(Clone) OnTapPrize");
                Program.Run("send IviPopup OnWatchClicked");
                Assert.Equal(4, AdBoostManager.Instance.ExtraMultiplier);
                Assert.False(Popup);
                Assert.Equal("UltraMega SuperCharger!", drone.ParticlesLocator.GetComponentInChildren<UnityEngine.UI.Text>().text);
                Assert.True(Player.RunUntil(() => drone == null, 5));
            }
        }

        [Fact]
        public void CloseLetsTheDroneFlyOffWithNoPrize()
        {
            using (new GameHarness(false))
            {
                var drone = NextDrone();
                drone.OnTapPrize();
                Program.Run("send IviPopup OnCloseClicked");
                Assert.False(Popup);
                // Closing without watching lets the drone leave past -0.2 and be destroyed, and
                // the extra multiplier stays at 1.
                Assert.True(Fly(drone, 2000).Last().x < -0.2f && drone == null);
                Assert.Equal(1, AdBoostManager.Instance.ExtraMultiplier);
            }
        }

        [Fact]
        public void KillPlaysTheExplosionAndMakesTheParticlesWithTheSuperchargerTextWhenAsked()
        {
            using (new GameHarness(false))
            {
                // Both settings of ShowSuperchargerText are checked in one run, each on a freshly
                // sent drone, because the previous drone is gone by the end of its iteration.
                foreach (bool asked in new[] { false, true })
                {
                    var drone = NextDrone();
                    drone.ShowSuperchargerText = asked;
                    drone.SetState(IVIState.Kill);
                    // One step after Kill the drone plays Explode and the flight sound is off.
                    // Exactly one Text sits under its particles, and it holds the supercharger
                    // text only when asked.
                    Player.Step();
                    Assert.Equal("Explode", drone.Animation.CurrentAnimation);
                    Assert.False(Flying);
                    var particles = drone.ParticlesLocator.GetComponentsInChildren<UnityEngine.UI.Text>();
                    Assert.Equal(asked ? "UltraMega SuperCharger!" : "", Assert.Single(particles).text);

                    // Exploding, it no longer opens the popup, and it is gone once the explosion has played.
                    drone.OnTapPrize();
                    Assert.False(Popup);
                    float x = X(drone);
                    Assert.All(Fly(drone, 5), s => Assert.Equal(x, s.x));
                    Assert.True(Player.RunUntil(() => drone == null, 5));
                }
            }
        }
    }
}
