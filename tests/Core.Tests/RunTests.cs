/*
 * Plays runs on the shared Game. A route drawn past the finish must stop the figure on it,
 * reporting each treasure once. A route that ends short kills the figure and gives no score. A
 * reset Player moves half a tile. Solve with MoveToFinish reaches the finish by way of the chest,
 * MazeSolver's chest route must equal ShortestWithChest, and Endless mode keeps its starting speed
 * across continued mazes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Core.Tests
{
    public class RunTests
    {
        /// <summary>
        /// Reading TestGame.Game runs TestGame's static constructor, so the Game is initialized
        /// with the edited levels before any test here uses it.
        /// </summary>
        static readonly Game game = TestGame.Game;

        [Fact]
        public void ARouteDrawnToTheFinishAndOutRightEndsOnTheFinishCollectingEachTreasureOnce()
        {
            TestGame.Play(3);
            var collected = new List<(Vector2, TreasureType)>();
            var turns = new List<Direction>();
            var changed = new List<(TileType, TileFlag)>();
            // The callbacks are registered after Play, so the lists record only the events caused
            // by the drawn route and the walk.
            game.RegisterCollectedTreasureCallback((location, type) => collected.Add((location, type)));
            game.RegisterChangedDirectionCallback((from, to) => turns.Add(to));
            game.RegisterTileChangedCallback(tile => changed.Add((tile.GetTileType(), tile.GetFlags())));
            // over the coin at 1:1 and the chest at 4:4
            TestGame.Draw("UURDULDDRDLDRDLDRRRDRRUUUULDURRDRUURURDDLDDR" + "R");
            // Walk steps 0.05 at a time until Running turns false. The extra R takes the route one
            // tile past 9:5, yet the asserts expect the figure to stop on the finish without
            // failing.
            TestGame.Walk();

            Assert.True(game.Finished);
            Assert.False(game.Failed);
            Assert.False(game.Running);
            Assert.True(TestGame.On(game.GetPlayerLocation(), new Vector2(9, 5)));
            Assert.Equal(TileType.Finish, game.GetPlayerTile().GetTileType());
            // Treasures must come in walking order, the coin at 1:1 before the chest at 4:4, and
            // each must be reported only once.
            Assert.Equal(new[] { "1:1 Coin", "4:4 Chest" }, collected.Select(c => c.Item1 + " " + c.Item2));
            Assert.NotEmpty(turns);
            // Stepping onto the finish must raise a tile-changed event with the finish tile
            // Marked.
            Assert.Contains((TileType.Finish, TileFlag.Marked), changed);
        }

        [Fact]
        public void AFigureReachingTheEndOfAShortRouteDies()
        {
            TestGame.Play(4);
            // The route goes 0:2, 1:2, 1:3, 0:3 and then 0:4, far from the finish at 9:5. Walking
            // off its end must fail the run with a total score of 0.
            TestGame.Draw("RDLD");
            TestGame.Walk();

            Assert.True(game.Failed);
            Assert.False(game.Running);
            Assert.Equal(0, game.GetCurrentScore().GetTotalScore());
        }

        [Fact]
        public void AResetFigureWalksANewRouteAsAFreshOneDoes()
        {
            var player = new Player { Location = new Vector2d(0, 2), MovementSpeed = 1 };
            player.Reset();
            player.InitializePath(new Vector2(0, 2));
            player.AddWaypoint(new Vector2(1, 2));
            player.SetFirstTargetLocation();

            // The expected X of 0.5 is speed 1 times step 0.5, added to X 0 of the first waypoint
            // 0:2.
            Assert.True(player.MoveTowardsNextWaypoint(0.5));
            Assert.Equal(0.5, player.Location.X);
        }

        [Fact]
        public void SolveThenMoveToFinishPlaysTheRouteToTheFinish()
        {
            TestGame.Play(5);
            game.Solve();
            // Solve marks the route and MoveToFinish walks it on a task limited to ten seconds;
            // FoundChest shows that the solved route passes 4:4.
            Assert.True(Task.Run(game.MoveToFinish).Wait(TimeSpan.FromSeconds(10)));

            Assert.True(game.Finished);
            Assert.False(game.Failed);
            Assert.True(TestGame.On(game.GetPlayerLocation(), new Vector2(9, 5)));
            Assert.True(game.GetCurrentScore().FoundChest);
        }

        [Fact]
        public void TheChestRouteRunsFromStartThroughTheChestToTheFinish()
        {
            TestGame.Play(6);
            // With true, the solver returns the chest route as locations. The loop turns each step
            // into a letter by comparing it with the previous location, starting at 0:2 and
            // checking X before Y.
            var path = new MazeSolver().Solve(game.GetTiles().Cast<Tile>(), true);

            var last = new Vector2(0, 2);
            var route = "";
            foreach (var step in path)
            {
                route += step.X < last.X ? 'L' : step.X > last.X ? 'R' : step.Y < last.Y ? 'U' : 'D';
                last = step;
            }
            Assert.Equal(TestGame.ShortestWithChest, route);
        }

        [Fact]
        public void EndlessMazesKeepTheSpeedTheRunStartedWith()
        {
            // In Endless mode, each round after the first calls ContinueLevel(10, 8) and Start for
            // a new maze. Every maze must keep the first maze's speed and end without failing on
            // its own finish.
            TestGame.Play(7, GameMode.Endless);
            var speed = game.GetPlayerMovementSpeed();
            for (var maze = 0; maze < 3; maze++)
            {
                if (maze > 0)
                {
                    game.ContinueLevel(10, 8);
                    game.Start();
                }
                Assert.Equal(speed, game.GetPlayerMovementSpeed());
                game.Solve();
                // leaving the finish Right once more marks it again
                TestGame.Draw("R");
                TestGame.Walk();
                Assert.False(game.Running);
                Assert.False(game.Failed);
                Assert.Equal(game.GetTiles().Single(t => t.GetTileType() == TileType.Finish).GetLocation(), game.GetPlayerTile().GetLocation());
            }
            // Single mode is restored because this Game is shared with every other test.
            game.SetGameMode(GameMode.Single);
        }
    }
}
