using System;
using Core;

namespace Example
{
    /// <summary>
    /// Plays level 0 as a front end does: the route solved, the figure walked to the finish, then
    /// the score and the progress printed. Run it twice with one save file to see the progress kept.
    /// </summary>
    static class Program
    {
        const string Levels = "0;42;0;1;10;8;0;2;9;5;4;4;1:1-3:3-6:2\n1;7;3;0;12;9;0;4;11;4;5;5;2:2-8:6";
        const string Upgrades = "f;3;0\nh;5;1";

        static void Main(string[] args)
        {
            var game = Game.GetInstance();
            game.RegisterLogger(message => { });
            game.Initialize(args.Length > 0 ? args[0] : "save.bin", Levels, Upgrades);
            foreach (var level in game.GetAllLevels())
                Console.WriteLine("level {0}: unlocked {1}, found chest {2}, found coins {3}", level.GetId(), level.Unlocked(),
                    game.FoundChestInLevel(level.GetId()), game.FoundCoinsInLevel(level.GetId()));

            game.LoadLevel(0);
            game.RegisterCollectedTreasureCallback((location, type) => Console.WriteLine("collected {0} at {1}", type, location));
            game.Start();
            game.Solve();
            game.MoveToFinish();

            var score = game.GetCurrentScore();
            Console.WriteLine("finished {0} at {1}: score {2}, chest {3}, coins {4}, best path {5}, adequate path {6}",
                game.Finished && !game.Failed, game.GetPlayerLocation(), score.GetTotalScore(), score.FoundChest, score.FoundCoins,
                score.FoundBestPath, score.FoundAdequatPath);
            Console.WriteLine("coins in store: {0}", game.GetCoins());
        }
    }
}
