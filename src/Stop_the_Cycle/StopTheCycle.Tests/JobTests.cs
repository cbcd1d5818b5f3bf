/*
 * Drives the game through the jobs a player sees, each test on a fresh GameDriver. Setup and
 * checks run inside driver.Do or WaitUntil, at the end of an Update on the game's thread, while
 * clicks and wheel turns go through xdotool at window coordinates. StopTime and Add work on the
 * static Game1 fields, which every game shares, so a test that places its own objects first
 * freezes time and empties the world. Each Do waits for a new Update, so every check also lets the
 * game advance at least one frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace StopTheCycle.Tests
{
    /// <summary>One test for each job in JOBS.md, each on a game of its own (job 8 needs a game pad: none here).</summary>
    public class JobTests
    {
        /// <summary>
        /// Flattens the per-type lists of Game1.entities into one sequence; like those lists, read
        /// it only inside Do or WaitUntil, on the game's thread.
        /// </summary>
        private static IEnumerable<Entity> All => Game1.entities.SelectMany(list => list);

        /// <summary>
        /// Puts the entity in the list whose index is its type's number, the same index the tests
        /// read back with Game1.entities[(int)type].
        /// </summary>
        private static Entity Add(Entity.Type type, float rotation)
        {
            Entity entity = new Entity(type) { rotation = rotation, offset = 0 };
            Game1.entities[(int)type].Add(entity);
            return entity;
        }

        /// <summary>Stops time and empties the world, so that only what the test adds is there.</summary>
        private static void StopTime()
        {
            // A multiplier of 0 stops time, so nothing spawns or advances while the test sets up;
            // clearing every list then leaves the world empty.
            Game1.currentTimeMultiplier = 0;
            Game1.entities.ForEach(list => list.Clear());
        }

        [Fact]
        public void Start()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.Do(() =>
                {
                    Assert.Equal(new Rectangle(0, 0, 1280, 720), driver.Game.Window.ClientBounds);
                    Assert.Equal(MediaState.Playing, MediaPlayer.State);
                    Assert.True(MediaPlayer.IsRepeating);
                    Assert.Equal(Game1.State.Nothing, Game1.currentState);
                    // 40 is the full speed that GameDriver's constructor sets from
                    // Game1.maxMultiplierTime.
                    Assert.Equal(40f, Game1.currentTimeMultiplier);
                });
            }
        }

        [Fact]
        public void ScrollWheelChangesTheSpeedAndStartsTheGame()
        {
            using (GameDriver driver = new GameDriver())
            {
                Assert.False(driver.Do(() => driver.Field<bool>("hasStartedGame")));
                driver.Scroll(-3);
                driver.Do(() =>
                {
                    // Three notches down take the multiplier from 40 to 37, one step per notch,
                    // and the first turn of the wheel also starts the game.
                    Assert.Equal(37f, Game1.currentTimeMultiplier);
                    Assert.True(driver.Field<bool>("hasStartedGame"));
                    Assert.InRange(driver.Field<float>("timeSinceSpeedChange"), 0f, 3f);
                });
            }
        }

        [Fact]
        public void CycleAdvancesThroughItsStagesAndFallsBack()
        {
            using (GameDriver driver = new GameDriver())
            {
                for (Game1.State state = Game1.State.GrassGrowing; state <= Game1.State.Max; state++)
                {
                    // Below Max the modulo leaves the state as it is; at Max it gives 0, so the
                    // last wait is for the cycle to come round to its first state.
                    Game1.State next = (Game1.State)((int)state % (int)Game1.State.Max);
                    driver.WaitUntil(() => Game1.currentState == next, 120);
                }

                // Each stage falls back once its own objects and those of the stage before are gone; the object
                // kept keeps the stage it falls back to from falling further.
                var fallBacks = new[]
                {
                    (Game1.State.ShrubsGrowing, Entity.Type.Grass, Game1.State.TallGrassGrowing, Entity.Type.Tree),
                    (Game1.State.TreesGrowing, Entity.Type.Shrub, Game1.State.TallGrassGrowing, Entity.Type.Hut),
                    (Game1.State.Huts, Entity.Type.Tree, Game1.State.ShrubsGrowing, Entity.Type.Grass),
                    (Game1.State.Skyscrapers, Entity.Type.Hut, Game1.State.TreesGrowing, Entity.Type.Shrub),
                };
                foreach ((Game1.State stage, Entity.Type before, Game1.State fallBack, Entity.Type kept) in fallBacks)
                {
                    driver.Do(() =>
                    {
                        StopTime();
                        driver.Game.EnterState(stage);
                        Add(before, 0);
                        Add(kept, 0);
                    });
                    // This Do runs a frame later, so the stage has had an Update with both objects
                    // present and must not have fallen back.
                    Assert.Equal(stage, driver.Do(() => Game1.currentState));
                    driver.Do(() => Game1.entities[(int)before].Clear());
                    // Read after a further Update, the first one with the earlier stage's list
                    // empty.
                    Assert.Equal(fallBack, driver.Do(() => Game1.currentState));
                }
            }
        }

        [Fact]
        public void ClickRemovesTheLargestObjectUnderThePointer()
        {
            using (GameDriver driver = new GameDriver())
            {
                Entity grass = null, tree = null;
                driver.Do(() =>
                {
                    StopTime();
                    grass = Add(Entity.Type.Grass, 0);
                    tree = Add(Entity.Type.Tree, 0);
                });
                // CheckClick ignores objects still fading in, so the clicks wait until both have
                // finished.
                driver.WaitUntil(() => !tree.isFadingin && !grass.isFadingin, 5);

                // At rotation 0 the tree spans y 488 to 584, so y 300 is above it and the click
                // must remove nothing.
                driver.Click(640, 300);
                Assert.True(driver.Do(() => tree.isAlive && grass.isAlive));

                // y 575 is inside the tree's span; the test expects only the tree, the larger
                // object there, to die and the grass to live.
                driver.Click(640, 575);
                Assert.False(driver.Do(() => tree.isAlive));
                Assert.True(driver.Do(() => grass.isAlive));
                // A killed object stays in its list for a while and is taken out later, here
                // within 5 s.
                driver.WaitUntil(() => !Game1.entities[(int)Entity.Type.Tree].Contains(tree), 5);
            }
        }

        [Fact]
        public void NukesClearTheirArcAndEndTheCycle()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.Do(() =>
                {
                    StopTime();
                    // Trees spread 0.4 apart from -1 to 1, so wherever the nuke lands some are
                    // near it and some far.
                    float[] rotations = { -1f, -0.6f, -0.2f, 0.2f, 0.6f, 1f };
                    Entity[] trees = rotations.Select(r => Add(Entity.Type.Tree, r)).ToArray();
                    driver.Game.EnterState(Game1.State.Nukes);
                    // Entering Nukes places exactly one nuke; its rotation decides which trees go.
                    float nuke = Game1.entities[(int)Entity.Type.Nuke].Single().rotation;
                    foreach (Entity tree in trees)
                    {
                        // A tree within 0.5 of the nuke must already be out of its list and a
                        // farther one still in it; a nuke at 0.05, for example, removes the trees
                        // at -0.2 and 0.2 and keeps the other four.
                        Assert.Equal(Math.Abs(tree.rotation - nuke) > 0.5f, Game1.entities[(int)Entity.Type.Tree].Contains(tree));
                    }
                    // Time restarts at full speed so the nuke can run its course and the cycle can
                    // end.
                    Game1.currentTimeMultiplier = 40;
                });
                driver.WaitUntil(() => driver.Field<float>("timeSinceNuke") == 0, 10);
                driver.WaitUntil(() => Game1.currentState == Game1.State.Nothing, 30);
                // Nukes may still be alive; every other object must be dead.
                Assert.Empty(driver.Do(() => All.Where(e => e.type != Entity.Type.Nuke && e.isAlive).ToList()));
            }
        }

        [Fact]
        public void ClickOnTheSunKillsEverything()
        {
            using (GameDriver driver = new GameDriver())
            {
                // Waits for the world to fill, past ten living objects, so the sun click has
                // something to kill.
                driver.WaitUntil(() => All.Count(e => e.isAlive) > 10, 30);
                // The click at (636, 170) hits the sun, which kills every object at once; the
                // lists then empty within 10 s.
                driver.Click(636, 170);
                Assert.DoesNotContain(true, driver.Do(() => All.Select(e => e.isAlive).ToList()));
                driver.WaitUntil(() => !All.Any(), 10);
            }
        }

        [Fact]
        public void AfterTheSunYesPlaysAgainAndNoLeaves()
        {
            using (GameDriver driver = new GameDriver())
            {
                // Ten notches down (40 to 30) start the game, so the cycle leaves Nothing.
                driver.Scroll(-10);
                driver.WaitUntil(() => Game1.currentState != Game1.State.Nothing, 30);
                driver.Click(636, 170);
                // A click on YES at (590, 430) less than 4.6 s after the sun's end is ignored, so
                // sunDestroyed stays true.
                driver.Click(590, 430);
                Assert.True(driver.Do(() => driver.Field<bool>("sunDestroyed")), "YES before 4.6 s");

                driver.WaitUntil(() => driver.Field<float>("timeSinceSunDestroyed") >= 4.6f, 30);
                // After 4.6 s the same click resets the game: the cycle back at Nothing and the
                // speed back at 40.
                driver.Click(590, 430);
                driver.Do(() =>
                {
                    Assert.False(driver.Field<bool>("sunDestroyed"));
                    Assert.Equal(Game1.State.Nothing, Game1.currentState);
                    Assert.Equal(40f, Game1.currentTimeMultiplier);
                });

                driver.Click(636, 170);
                driver.WaitUntil(() => driver.Field<float>("timeSinceSunDestroyed") >= 4.6f, 30);
                // The click at (690, 430) is NO; it ends Run without an exception, which is the
                // only way WaitForExit returns true.
                driver.Click(690, 430);
                Assert.True(driver.WaitForExit(10));
            }
        }

        [Fact]
        public void PostEffectGetsTimeAndBrightnessEachFrame()
        {
            using (GameDriver driver = new GameDriver())
            {
                // ContentManager caches assets by name, so this is the Effect the game draws with,
                // and its parameters show what the game sets on it.
                Effect post = driver.Do(() => driver.Game.Content.Load<Effect>("Post"));
                float t = driver.Do(() => post.Parameters["t"].GetValueSingle());
                // t must grow from frame to frame.
                driver.WaitUntil(() => post.Parameters["t"].GetValueSingle() > t, 5);
                Assert.Equal(1f, driver.Do(() => post.Parameters["brightness"].GetValueSingle()));

                driver.Click(636, 170);
                // After the sun's end brightness falls to 0 within 5 s.
                driver.WaitUntil(() => post.Parameters["brightness"].GetValueSingle() == 0, 5);
            }
        }
    }
}
