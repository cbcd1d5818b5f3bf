/*
 * Checks the rules the jobs rest on against one game, shared by every test in the class through
 * IClassFixture. Since the shared game keeps whatever a test leaves behind, each test first sets
 * the static Game1 values it depends on, such as the multiplier, the entity lists or deltaT. Every
 * body runs inside driver.Do or WaitUntil, on the game's thread between frames. Entities built for
 * the CheckClick tests are never added to Game1.entities, so they leave the shared world
 * untouched.
 */
using System;
using System.Linq;
using Xunit;

namespace StopTheCycle.Tests
{
    /// <summary>The rules that the jobs rest on, checked on one game.</summary>
    public class RuleTests : IClassFixture<GameDriver>
    {
        private readonly GameDriver driver;

        public RuleTests(GameDriver driver)
        {
            this.driver = driver;
        }

        // A tree (36 x 96) at rotation 0 stands on the planet's top, x 622-658, y 488-584; rotation r turns it by
        // r / 2 radians about the planet's centre (640, 2020).
        [Theory]
        [InlineData(0.5f, 1008, 582, true)]
        [InlineData(0f, 659, 540, false)]
        [InlineData(0f, 640, 486, false)]
        [InlineData(0f, 640, 586, false)]
        public void CheckClickHitsTheObjectAlongItsLength(float rotation, int x, int y, bool hit)
        {
            driver.Do(() =>
            {
                // For 0.5 the turn is 0.25 rad: (1008, 582) lies about 1484 from the centre,
                // between the tree's 1436 and 1532, at about 0.25 rad from upright, so it hits;
                // the misses lie one pixel right of x 658 and two above 488 or below 584.
                Entity tree = new Entity(Entity.Type.Tree) { rotation = rotation, offset = 0, isFadingin = false };
                Assert.Equal(hit, tree.CheckClick(x, y));
                // A hit kills the object at once, so isAlive is the opposite of the result.
                Assert.Equal(!hit, tree.isAlive);
            });
        }

        [Fact]
        public void CheckClickMissesObjectsDeadOrFadingIn()
        {
            driver.Do(() =>
            {
                Entity dead = new Entity(Entity.Type.Tree) { rotation = 0, offset = 0, isFadingin = false, isAlive = false };
                // A new entity starts fading in; only with isFadingin set to false, as above, is
                // it clickable.
                Entity fadingIn = new Entity(Entity.Type.Tree) { rotation = 0, offset = 0 };
                Assert.False(dead.CheckClick(640, 540));
                Assert.False(fadingIn.CheckClick(640, 540));
                // The missed click leaves the fading object alive.
                Assert.True(fadingIn.isAlive);
            });
        }

        // Spawns per frame: deltaT * multiplier / average spawn time, the whole part surely, the rest by chance.
        [Theory]
        [InlineData(Entity.Type.Grass, 1f / 60, 40f, 13, 14)]
        [InlineData(Entity.Type.Skyscraper, 0.5f, 2f, 1, 1)]
        [InlineData(Entity.Type.Shrub, 1f / 60, 0f, 0, 0)]
        public void DoSpawningForTypeSpawnsByTheMultiplier(Entity.Type type, float deltaT, float multiplier, int least, int most)
        {
            driver.Do(() =>
            {
                // The lists are emptied so the count is only what this call spawned.
                Game1.entities.ForEach(list => list.Clear());
                Game1.deltaT = deltaT;
                Game1.currentTimeMultiplier = multiplier;
                // Grass at 1/60 s and 40 gives 13 whole spawns plus perhaps one by chance;
                // Skyscraper at 0.5 s and 2 gives exactly one; a multiplier of 0 gives none and
                // false.
                bool spawned = Entity.DoSpawningForType(type);
                // Set back to 0 at once so later frames of the shared game add nothing.
                Game1.currentTimeMultiplier = 0;
                int count = Game1.entities[(int)type].Count;
                Assert.InRange(count, least, most);
                Assert.Equal(count > 0, spawned);
            });
        }

        [Theory]
        [InlineData(Game1.State.Nothing, 45f, 50f)]
        [InlineData(Game1.State.GrassGrowing, 15f, 20f)]
        [InlineData(Game1.State.Huts, 5f, 10f)]
        [InlineData(Game1.State.Nukes, 0f, 0f)]
        public void EnterStateSetsTheTimeTheStageNeeds(Game1.State state, float least, float most)
        {
            driver.Do(() =>
            {
                Game1.currentTimeMultiplier = 0;
                Game1.entities.ForEach(list => list.Clear());
                // Set to 3 first so the test can see EnterState reset it to 0.
                Game1.timeThisState = 3;
                driver.Game.EnterState(state);
                Assert.Equal(state, Game1.currentState);
                Assert.Equal(0f, Game1.timeThisState);
                Assert.InRange(Game1.neededTimeThisState, least, most);
                // Only entering Nukes places a nuke, and exactly one.
                Assert.Equal(state == Game1.State.Nukes ? 1 : 0, Game1.entities[(int)Entity.Type.Nuke].Count);
            });
        }

        [Fact]
        public void MultiplierStaysWithinItsBoundsAndZeroStopsTime()
        {
            driver.Do(() =>
            {
                // The wait below for the next stage shows time running at 40 before the wheel is
                // used.
                driver.Game.EnterState(Game1.State.TallGrassGrowing);
                Game1.currentTimeMultiplier = 40;
            });
            driver.WaitUntil(() => Game1.currentState == Game1.State.TreesGrowing, 60);
            // Two notches up at 40 leave it at 40, the upper bound.
            driver.Scroll(2);
            Assert.Equal(40f, driver.Do(() => Game1.currentTimeMultiplier));

            // 45 notches down would reach -5 unbounded; the multiplier stops at 0.
            driver.Scroll(-45);
            // The world is summed up as its state, its time in that state and the living counts of
            // the first six types.
            Func<string> world = () => Game1.currentState + " " + Game1.timeThisState + " "
                + string.Join(",", Enum.GetValues<Entity.Type>().Take(6).Select(t => driver.Game.getLivingEntityCount(t)));
            string before = driver.Do(() => { Assert.Equal(0f, Game1.currentTimeMultiplier); return world(); });
            // Each Do runs on a later Update, so 30 equal readings mean 30 frames passed with
            // nothing changed.
            for (int i = 0; i < 30; i++)
            {
                Assert.Equal(before, driver.Do(world));
            }
        }
    }
}
