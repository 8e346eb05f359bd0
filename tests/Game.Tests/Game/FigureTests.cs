using System;
using System.Linq;
using GamePlayer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Game
{
    public class FigureTests
    {
        [Fact]
        public void PoolBuildsEachRoomiesFigureAndLendsItOnceUnlocked()
        {
            using (new GameHarness(false))
            {
                var pool = OddballPool.Instance;
                var oddballs = OddballManager.Instance.Oddballs;
                Assert.Equal(6, oddballs.Count(o => o.IsValid));
                Assert.Equal(6, pool.Container.childCount);
                foreach (var oddball in oddballs)
                {
                    int sector = oddball.Data.Environment, room = (int)oddball.Data.Room;
                    Assert.Null(pool.GetResource(sector, room));
                    Program.Run("send OddballManager AddOddball " + oddball.Data.Name);
                    var visual = pool.GetResource(sector, room);
                    Assert.Same(oddball, visual.Oddball);
                    Assert.Null(pool.GetResource(sector + 1, room));

                    var figure = visual.Object;
                    var character = oddball.Data.Resource;
                    Assert.Same(pool.Container, figure.transform.parent);
                    Assert.Equal("Idle", figure.GetComponent<Animation>().CurrentAnimation);
                    var audio = figure.GetComponent<CharacterAudio>();
                    Assert.Same(character, audio.Character);
                    Assert.True(audio.Button.activeSelf);
                    Assert.Equal(character.UIBoundingBoxSize, audio.Button.GetComponent<BoxCollider>().size);
                    Assert.Equal(Vector3.one, figure.transform.localScale);
                    AssertNodes(figure, character, pool.Container.GetSiblingIndex() * 100);

                    figure.Reparent(Player.Find("Sector/" + oddball.Data.Room + "/Locator").transform);
                    pool.ReturnResource(visual);
                    Assert.Same(pool.Container, figure.transform.parent);
                }
                pool.ReturnResource(null);
            }
        }

        [Fact]
        public void WizardBuildsOnlyWhatItIsAskedFor()
        {
            using (new GameHarness(false))
            {
                var character = ScriptableObject.CreateInstance<Character>();
                character.Definitions = new[] { new Character.Definition { Name = "Test",
                    Sprites = new[] { Resources.Load<Sprite>("Test/Body"), Resources.Load<Sprite>("Test/Hat") } } };
                character.Animation = new AnimationClip { name = "Wave", length = 1f };
                character.UIBoundingBoxCenter = new Vector3(0f, 1f, 0f);
                character.UIBoundingBoxSize = new Vector3(2f, 3f, 1f);
                character.UIScaleFactor = 2f;
                var locator = Player.Find("Sector/Gym").transform;
                Assert.True(locator.GetSiblingIndex() > 0);

                var full = new OddballRigCreationWizard().EnableAnimation().EnableAudio().EnableSpriteOffset(10).EnableUIScaling()
                    .Build(locator, character);
                Assert.Same(locator, full.transform.parent);
                Assert.Equal("Wave", full.GetComponent<Animation>().CurrentAnimation);
                var button = full.GetComponent<CharacterAudio>().Button;
                Assert.True(button.activeSelf);
                Assert.Equal(character.UIBoundingBoxCenter, button.GetComponent<BoxCollider>().center);
                Assert.Equal(character.UIBoundingBoxSize, button.GetComponent<BoxCollider>().size);
                Assert.Equal(new Vector3(2f, 2f, 2f), full.transform.localScale);
                AssertNodes(full, character, locator.GetSiblingIndex() * 10);

                var bare = new OddballRigCreationWizard().Build(locator, character);
                Assert.Null(bare.GetComponent<Animation>().CurrentAnimation);
                Assert.False(bare.GetComponent<CharacterAudio>().Button.activeSelf);
                Assert.Equal(Vector3.one, bare.transform.localScale);
                Assert.All(bare.GetComponent<CharacterBuilder>().Nodes, node => Assert.Equal(0, node.GetComponent<Canvas>().sortingOrder));
            }
        }

        [Fact]
        public void LibrariesLookDefinitionsAndSpritesUpByName()
        {
            using (new GameHarness(false))
            {
                var library = OddballManager.Instance.ResourceLibrary;
                var cookie = library.GetDefinition("Cookie");
                Assert.Equal("Cookie", cookie.Definitions[0].Name);
                Assert.Same(cookie, OddballManager.Instance.GetOddball("Cookie").Data.Resource);
                Assert.Null(library.GetDefinition("Nobody"));
                Assert.Equal("Ace", library.GetSprite("Ace").name);
                Assert.Null(library.GetSprite("Nobody"));

                var investors = UnityEngine.Object.FindObjectOfType<InvestorImageDatabase>();
                Assert.Equal(3, investors.Sprites.Count);
                Assert.Same(investors.InvestorSprites[1], investors.Sprites["Investor2"]);
            }
        }

        /// <summary>
        /// Only the nodes the character has art for are on, each with its sprite, sorted from the offset up.
        /// </summary>
        static void AssertNodes(GameObject figure, Character character, int offset)
        {
            var nodes = figure.GetComponent<CharacterBuilder>().Nodes;
            var art = character.Definitions[0].Sprites;
            for (int i = 0; i < nodes.Length; i++)
            {
                var sprite = art.FirstOrDefault(s => s.name == nodes[i].name);
                Assert.Equal(sprite != null, nodes[i].gameObject.activeSelf);
                Assert.Same(sprite, nodes[i].sprite);
                Assert.Equal(offset + i, nodes[i].GetComponent<Canvas>().sortingOrder);
            }
        }
    }
}
