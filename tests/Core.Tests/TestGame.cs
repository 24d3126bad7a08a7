using System;
using System.IO;
using System.Linq;
using Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>
    /// The one Game of the test process, initialized once as a front end does. Every level is the
    /// 10x8 maze of seed 42 (start 0:2, finish 9:5, chest 4:4, coins 1:1, 3:3 and 6:2), each test
    /// playing its own level id, since progress stays for the whole process. Level 19 comes as the
    /// Editor left it: start 0:1, finish 9:0, and the wall between 0:1 and 1:1 opened.
    /// </summary>
    static class TestGame
    {
        public const string Record = ";42;0;0;10;8;0;2;9;5;4;4;1:1-3:3-6:2";
        public const string UpgradeData = "f;3;0\nh;5;1\nf;3;2\nf;1000;3\nf;3;4";
        /// <summary>The shortest route of the seed-42 maze from start through the chest to the finish.</summary>
        public const string ShortestWithChest = "RDLDRDLDRRRDRRUUUULDURRDRUURURDDLDDR";
        /// <summary>A route over the coins at 1:1 and 3:3 and the chest, leaving the coin at 6:2.</summary>
        public const string TwoCoinsAndChest = "UURDULDDRDLDRDLDRRRDRRUUUULDLUDRURRDRUURURDDLDDR";
        public const string AllCoinsAndChest = "UURDULDDRDLDRDLDRRRDRRUUUULDLUDRURRDRUULRRURDDLDDR";
        public static readonly string SavePath = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid() + ".bin");
        public static readonly Game Game = Game.GetInstance();

        static TestGame()
        {
            var editor = new Editor();
            editor.LoadLevelDataFromString(string.Join("\n", Enumerable.Range(0, 20).Select(id => id + Record)));
            editor.LoadLevel(19);
            editor.SetStart(new Vector2(0, 1));
            editor.SetFinish(new Vector2(9, 0));
            editor.AddDirectionToTile(new Vector2(0, 1), Direction.Right);
            Game.RegisterLogger(message => { });
            Game.Initialize(SavePath, editor.GetLevelDataAsString(), UpgradeData);
        }

        public static void Play(int levelId, GameMode mode = GameMode.Single)
        {
            Game.SetGameMode(mode);
            Game.LoadLevel(levelId);
            Game.Start();
        }

        /// <summary>Draws a route such as "RDL" tile by tile from the last marked tile.</summary>
        public static void Draw(string route)
        {
            foreach (var step in route)
                Game.FlagNeighbour(step == 'L' ? Direction.Left : step == 'R' ? Direction.Right : step == 'U' ? Direction.Up : Direction.Down, TileFlag.Marked);
        }

        /// <summary>Earns the three coins of a level not played before.</summary>
        public static void EarnCoins(int levelId)
        {
            Play(levelId);
            Draw(AllCoinsAndChest + "R");
            Walk();
        }

        /// <summary>Walks the figure in small steps until the run ends.</summary>
        public static void Walk(double step = 0.05)
        {
            for (var i = 0; Game.Running && i < 100000; i++)
                Game.MoveToNextWaypoint(step);
        }

        public static string[] Treasures(TileType type) =>
            Game.GetTiles().Where(t => t.GetTileType() == type).Select(t => t.GetLocation().ToString()).ToArray();

        public static bool On(Vector2d location, Vector2 tile) => location.X == tile.X && location.Y == tile.Y;
    }
}
