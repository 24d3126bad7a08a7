/*
 * Checks maze generation. Each of the four MazeType values must give one start, one finish, a
 * fully connected 12x9 grid and the same layout for the same seed. A 3x3 Prim maze and a maze
 * continued from a previous one must finish within ten seconds. A Grid must keep one start, finish
 * and chest, and Game.Generate must repeat for its seed with no treasures and be walkable to the
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Core.Tests
{
    public class MazeTests
    {
        [Theory]
        [InlineData(MazeType.RecursiveBacktracker)]
        [InlineData(MazeType.Braid)]
        [InlineData(MazeType.Prim)]
        [InlineData(MazeType.HuntAndKill)]
        public void GeneratedMazeIsConnectedWithOneStartAndFinishAndRepeatsForItsSeed(MazeType type)
        {
            var maze = new MazeGenerator().GenerateGrid(new Vector2(12, 9), type, 7);
            var tiles = maze.Cast<ITile>().ToList();
            Assert.Single(tiles, t => t.GetTileType() == TileType.Start);
            Assert.Single(tiles, t => t.GetTileType() == TileType.Finish);

            var start = tiles.Single(t => t.GetTileType() == TileType.Start).GetLocation();
            // This is a breadth-first search from the start. A neighbour is queued only when the
            // current tile's directions have the bit toward it and it hasn't been reached yet, so
            // reached ends up holding every cell connected to the start.
            var reached = new HashSet<(int, int)> { (start.X, start.Y) };
            var queue = new Queue<Vector2>(new[] { start });
            while (queue.Count > 0)
            {
                var location = queue.Dequeue();
                var directions = maze[location.X, location.Y].GetDirections();
                // Each tuple pairs a direction with its step: Left is x - 1 and Up is y - 1, so
                // rows count downward.
                foreach (var (direction, x, y) in new[] { (Direction.Left, -1, 0), (Direction.Right, 1, 0), (Direction.Up, 0, -1), (Direction.Down, 0, 1) })
                    if ((directions & direction) != 0 && reached.Add((location.X + x, location.Y + y)))
                        queue.Enqueue(new Vector2(location.X + x, location.Y + y));
            }
            // 12 × 9 = 108 cells, so every cell of the grid must be reachable from the start.
            Assert.Equal(12 * 9, reached.Count);

            var again = new MazeGenerator().GenerateGrid(new Vector2(12, 9), type, 7);
            // The tiles of two mazes built with seed 7 are compared pairwise, as direction and
            // type, in the grid's enumeration order.
            Assert.Equal(tiles.Select(t => (t.GetDirections(), t.GetTileType())), again.Cast<ITile>().Select(t => (t.GetDirections(), t.GetTileType())));
        }

        [Fact]
        public void StartAndFinishAreSetOnASmallMazeAndOnAMazeContinuedFromAMiddleRow()
        {
            // The task and its ten-second wait make a generation that doesn't end fail the test
            // instead of blocking the run.
            Assert.True(Task.Run(() => new MazeGenerator().GenerateGrid(new Vector2(3, 3), MazeType.Prim, 7)).Wait(TimeSpan.FromSeconds(10)));

            var last = new MazeGenerator().GenerateGrid(new Vector2(10, 10), MazeType.Prim, 7, false);
            // Every finish is turned to floor first, so the previous maze ends up with exactly one
            // finish, the one placed at 9:5 on its right edge.
            foreach (var tile in last)
                if (tile.Type == TileType.Finish)
                    tile.Type = TileType.Floor;
            last[9, 5].Type = TileType.Finish;
            var next = Task.Run(() => new MazeGenerator().GenerateGrid(new Vector2(10, 10), MazeType.Prim, 8, last));
            Assert.True(next.Wait(TimeSpan.FromSeconds(10)));
            // The continued maze must start at 0:5, the row where the previous maze finished. It
            // must also have exactly one finish in its last column.
            Assert.Equal(TileType.Start, next.Result[0, 5].Type);
            Assert.Single(next.Result.Cast<Tile>(), t => t.Type == TileType.Finish && t.Location.X == 9);
        }

        [Fact]
        public void AGridKeepsOneOfEachObjectWhereItWasLastSetAndNoneFromAnEarlierMaze()
        {
            var grid = new Grid();
            grid.Generate(new Vector2(10, 8), MazeType.Prim, 42);
            // Each object is set twice, first on row 1 and then on row 3. Only the row-3 locations
            // may remain, so a second call must move the object, not add one.
            foreach (var y in new[] { 1, 3 })
            {
                grid.SetStart(new Vector2(0, y));
                grid.SetFinish(new Vector2(9, y));
                grid.SetChest(new Vector2(5, y));
            }
            Assert.Equal(new[] { "0:3" }, grid.GetTiles().Where(t => t.Type == TileType.Start).Select(t => t.Location.ToString()));
            Assert.Equal(new[] { "9:3" }, grid.GetTiles().Where(t => t.Type == TileType.Finish).Select(t => t.Location.ToString()));
            Assert.Equal(new[] { "5:3" }, grid.GetTiles().Where(t => t.Type == TileType.Chest).Select(t => t.Location.ToString()));

            // After regenerating with false as the fourth argument, no chest of the first maze may
            // remain.
            grid.Generate(new Vector2(10, 8), MazeType.Prim, 42, false);
            Assert.Null(grid.GetChest());
        }

        [Fact]
        public void GameGenerateGivesTheSameMazeForTheSameSeedToPlayWithoutTreasures()
        {
            // Seed 1234 is generated twice. Both mazes must be equal, GetSeed must return 1234,
            // and neither coin nor chest tiles may appear.
            var game = TestGame.Game;
            game.SetGameMode(GameMode.Single);
            game.Generate(1234, MazeType.HuntAndKill);
            var first = game.GetTiles().Select(t => (t.GetDirections(), t.GetTileType())).ToList();
            game.Generate(1234, MazeType.HuntAndKill);
            Assert.Equal(first, game.GetTiles().Select(t => (t.GetDirections(), t.GetTileType())));
            Assert.Equal(1234, game.GetSeed());
            Assert.DoesNotContain(game.GetTiles(), t => t.GetTileType() == TileType.Coin || t.GetTileType() == TileType.Chest);

            game.Start();
            game.Solve();
            // The walk runs on a task limited to ten seconds. Failed being false and the player
            // standing on the finish show that the solved route was followed to its end.
            Assert.True(Task.Run(game.MoveToFinish).Wait(TimeSpan.FromSeconds(10)));
            Assert.False(game.Failed);
            Assert.Equal(TileType.Finish, game.GetPlayerTile().GetTileType());
        }
    }
}
