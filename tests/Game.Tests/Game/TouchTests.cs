/*
 * Tests the TouchableRaycaster on the game's TouchCanvas and the shaking of the camera rig. The
 * raycast tests add touchables and images under that canvas or a separate one, then compare the
 * names returned by Hits, which casts once at a screen position and keeps result order. The shake
 * tests seed Unity's random generator, set ShakeProgrammatic fields, step frames and compare the
 * rig's position and rotation with its rest pose at (0, 0, -10).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    public class TouchTests
    {
        [Fact]
        public void RaycasterReportsRegisteredTouchablesUnderThePointerFrontmostFirstOnScreenOnly()
        {
            using (new GameHarness(false))
            {
                var raycaster = Player.Find("TouchCanvas").GetComponent<TouchableRaycaster>();
                // Another canvas's touchable is its own raycaster's.
                var other = new GameObject("OtherCanvas");
                other.AddComponent<Canvas>();
                var otherArea = new GameObject("OtherArea");
                otherArea.transform.SetParent(other.transform, false);
                // This area covers the whole screen but belongs to another canvas, so this
                // raycaster must not report it.
                otherArea.AddComponent<Touchable>().rectTransform.sizeDelta = new Vector2(3000f, 3000f);
                // Near the top, only the Kitchen band is hit; near the bottom, only the Armory
                // band.
                Assert.Equal(new[] { "Kitchen" }, Hits(raycaster, 540, 1800));
                Assert.Equal(new[] { "Armory" }, Hits(raycaster, 540, 100));

                // A popup's hit area in front of every band and reaching past the screen, with a picture
                // over it that is no touchable.
                var popup = new GameObject("Popup");
                // Made a child of the raycaster's canvas after the bands, which is why it comes
                // first in the results below.
                popup.transform.SetParent(raycaster.transform, false);
                var area = popup.AddComponent<Touchable>();
                area.rectTransform.sizeDelta = new Vector2(3000f, 3000f);
                var picture = new GameObject("Picture");
                picture.transform.SetParent(popup.transform, false);
                // The Image covers the same area but is no Touchable, so it never shows up among
                // the hits.
                picture.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(3000f, 3000f);

                // Results are frontmost first, so Popup comes before Kitchen. A y of -5 lies below
                // the screen and an x of 1085 lies to its right, so both hit nothing even though
                // the popup reaches past the screen.
                Assert.Equal(new[] { "Popup", "Kitchen" }, Hits(raycaster, 540, 1800));
                Assert.Empty(Hits(raycaster, 540, -5));
                Assert.Empty(Hits(raycaster, 1085, 960));

                // A disabled Touchable is skipped; enabling it again brings it back.
                area.enabled = false;
                Assert.Equal(new[] { "Kitchen" }, Hits(raycaster, 540, 1800));
                area.enabled = true;
                Assert.Equal(new[] { "Popup", "Kitchen" }, Hits(raycaster, 540, 1800));
            }
        }

        [Fact]
        public void TouchablesOffTargetTurnedAwayOrBehindTheCameraAreSkipped()
        {
            using (new GameHarness(false))
            {
                var raycaster = Player.Find("TouchCanvas").GetComponent<TouchableRaycaster>();
                var kitchen = Player.Find("TouchCanvas/Kitchen").GetComponent<Touchable>();
                // With raycastTarget off, the touchable is not reported even though the pointer is
                // over it.
                kitchen.raycastTarget = false;
                Assert.Empty(Hits(raycaster, 540, 1800));
                kitchen.raycastTarget = true;
                // This quaternion is a half turn about y, so the touchable faces away from the
                // viewer and is skipped.
                kitchen.transform.rotation = new Quaternion(0f, 1f, 0f, 0f);
                Assert.Empty(Hits(raycaster, 540, 1800));
                kitchen.transform.rotation = Quaternion.identity;

                // Drawn by the rig's camera (at z -10) on a plane 100 in front of it: the ray starts at
                // the near plane.
                var canvas = raycaster.GetComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = Player.Find("Sector/CameraRig").GetComponent<Camera>();
                var results = new List<RaycastResult>();
                raycaster.Raycast(new PointerEventData { position = new Vector2(540f, 1800f) }, results);
                Assert.Equal("Kitchen", Assert.Single(results).gameObject.name);
                // The plane is 100 in front of the camera and distance is measured from the start
                // of the ray, so 99.7 means the ray starts 0.3 along, at the near plane.
                Assert.Equal(99.7f, results[0].distance, 3);

                Vector3 onPlane = kitchen.transform.localPosition;
                // Moving the kitchen toward the camera until it lies behind it makes the raycaster
                // skip it.
                kitchen.transform.localPosition = new Vector3(onPlane.x, onPlane.y, -200f);
                Assert.Empty(Hits(raycaster, 540, 1800));
            }
        }

        [Fact]
        public void CameraRigShakesForIntensityOverDecayFramesWithinTheFadingIntensityThenRests()
        {
            using (new GameHarness(false))
            {
                var rig = Player.Find("Sector/CameraRig").transform;
                var shake = rig.GetComponent<ShakeProgrammatic>();
                // With intensity 0.5 falling by 0.125 per frame, the loop runs four frames with
                // bounds 0.5, 0.375, 0.25 and 0.125, and the shake reaches 0 on the fifth.
                shake.ShakeIntensity = 0.5f;
                shake.ShakeDecay = 0.125f;
                Vector3 rest = rig.position;
                // A fixed seed makes the random offsets the same on every run.
                Random.InitState(7);
                shake.startshake = true;

                for (float intensity = 0.5f; intensity > 0f; intensity -= 0.125f)
                {
                    Player.Step();
                    float offset = Distance(rig.position, rest);
                    // Each frame must move the rig by at least 1e-4 and by no more than the
                    // intensity at the start of that frame.
                    Assert.InRange(offset, 1e-4f, intensity);
                    Assert.NotEqual(Quaternion.identity, rig.rotation);
                }
                // The fifth step puts the rig back exactly at rest with no rotation.
                Player.Step();
                Assert.Equal(new Vector3(0f, 0f, -10f), rig.position);
                Assert.Equal(Quaternion.identity, rig.rotation);
            }
        }

        [Fact]
        public void JustZTurnsOnlyAboutZAndWithoutRotationOnlyThePositionMoves()
        {
            using (new GameHarness(false))
            {
                var rig = Player.Find("Sector/CameraRig");
                var shake = rig.GetComponent<ShakeProgrammatic>();
                // With staticZ set before any shake, one step must leave z at the rig's -10.
                shake.staticZ = true;   // before any shake, z stays where the rig was placed
                Player.Step();
                Assert.Equal(-10f, rig.transform.position.z);
                shake.staticZ = false;
                Random.InitState(7);
                shake.justZ = true;
                // DoShake starts a shake without going through startshake.
                rig.SendMessage("DoShake");
                Player.Step();
                Quaternion turned = rig.transform.rotation;
                Assert.Equal(new Vector3(0f, 0f, -10f), rig.transform.position);
                // With justZ the rotation's x and y stay 0, so it turns only about z, and the
                // position does not move.
                Assert.Equal(new[] { 0f, 0f, 1f }, new[] { turned.x, turned.y, turned.w });
                Assert.NotEqual(0f, turned.z);

                // Waits up to 2 seconds for the first shake to end so the next one starts from
                // rest.
                Player.RunUntil(() => rig.transform.rotation.Equals(Quaternion.identity), 2);
                shake.justZ = false;
                // With useRotation off, the shake moves only the position and the rotation stays
                // identity.
                shake.useRotation = false;
                rig.SendMessage("DoShake");
                Player.Step();
                Assert.NotEqual(0f, Distance(rig.transform.position, new Vector3(0f, 0f, -10f)));
                Assert.Equal(Quaternion.identity, rig.transform.rotation);
            }
        }

        static string[] Hits(TouchableRaycaster raycaster, float x, float y)
        {
            var results = new List<RaycastResult>();
            raycaster.Raycast(new PointerEventData { position = new Vector2(x, y) }, results);
            return results.Select(r => r.gameObject.name).ToArray();
        }

        /// <summary>
        /// Euclidean distance, taken as the square root of the difference vector's dot product with
        /// itself.
        /// </summary>
        static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return System.MathF.Sqrt(Vector3.Dot(d, d));
        }
    }
}
