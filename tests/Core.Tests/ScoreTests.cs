/*
 * Checks scores on the shared Game: which treasures a level's maze keeps after a run, and a
 * finished run's score, coins and the unlocking of the next level. It also checks Score's best and
 * adequate path flags, that a Dark run keeps no score, and that ScoreOld writes its record back
 * unchanged.
 */
using System.Linq;
using Xunit;

namespace Core.Tests
{
    public class ScoreTests
    {
        static readonly Game game = TestGame.Game;

        [Fact]
        public void ALevelsMazeHoldsItsOwnTreasuresAndLosesThoseFound()
        {
            TestGame.Play(8);
            Assert.Equal(new Vector2(10, 8).ToString(), game.GetSize().ToString());
            Assert.Equal(42, game.GetSeed());
            Assert.Equal(TileType.Start, game.GetTile(0, 2).GetTileType());
            Assert.Equal(TileType.Finish, game.GetTile(9, 5).GetTileType());
            Assert.Equal(new[] { "1:1", "3:3", "6:2" }, TestGame.Treasures(TileType.Coin));
            Assert.Equal(new[] { "4:4" }, TestGame.Treasures(TileType.Chest));

            TestGame.Draw(TestGame.TwoCoinsAndChest + "R");
            TestGame.Walk();
            // Playing level 8 again must show the maze without the coins and chest already taken,
            // leaving only the coin at 6:2.
            TestGame.Play(8);
            Assert.Equal(new[] { "6:2" }, TestGame.Treasures(TileType.Coin));
            Assert.Empty(TestGame.Treasures(TileType.Chest));
        }

        [Fact]
        public void AFinishedRunKeepsItsScoreTreasuresAndCoinsAndUnlocksTheNextLevel()
        {
            Assert.False(game.GetAllLevels().Single(l => l.GetId() == 1).Unlocked());
            // The coins are counted before the run because other tests on the shared Game may
            // already have earned some. TwoCoinsAndChest adds exactly 2, and level 1 must go from
            // locked to unlocked.
            var coins = game.GetCoins();
            TestGame.Play(0);
            TestGame.Draw(TestGame.TwoCoinsAndChest + "R");
            TestGame.Walk();

            var score = game.GetCurrentScore();
            Assert.True(score.GetTotalScore() > 0);
            Assert.True(score.FoundChest);
            Assert.Equal(2, score.FoundCoins);
            Assert.Contains(score, game.GetScores());
            Assert.Equal(coins + 2, game.GetCoins());
            Assert.Equal(2, game.FoundCoinsInLevel(0));
            Assert.True(game.FoundChestInLevel(0));
            Assert.True(game.GetAllLevels().Single(l => l.GetId() == 1).Unlocked());
        }

        [Fact]
        public void BestAndAdequatePathsAreSharesOfTheShortestRouteInTheFoundOne()
        {
            // Both scores start with 32 and 36 and find the chest at 4:4. Stopping at 36 sets
            // FoundBestPath, while stopping at 50 sets only FoundAdequatPath.
            var best = new Score(9);
            best.Start(32, 36);
            best.FoundTreasure(new Vector2(4, 4));
            best.Stop(36, false);
            Assert.True(best.FoundBestPath);

            var longer = new Score(9);
            longer.Start(32, 36);
            longer.FoundTreasure(new Vector2(4, 4));
            longer.Stop(50, false);
            Assert.True(longer.FoundAdequatPath);
            Assert.False(longer.FoundBestPath);
        }

        [Fact]
        public void ADarkRunOverACoinReachesTheFinishAndKeepsNoScore()
        {
            TestGame.Play(4);
            TestGame.Draw("RDLD" + "R");
            TestGame.Walk();
            // The score count is taken after the level-4 run, so only the Dark run on level 10 has
            // to leave it unchanged. Level 5 must still be locked afterwards.
            var scores = game.GetScores().Count();
            TestGame.Play(10, GameMode.Dark);
            TestGame.Draw(TestGame.TwoCoinsAndChest + "R");
            TestGame.Walk();
            // Single mode is restored before the asserts, so a failing assert can't leave Dark
            // mode set for other tests.
            game.SetGameMode(GameMode.Single);

            Assert.False(game.Failed);
            Assert.True(TestGame.On(game.GetPlayerLocation(), new Vector2(9, 5)));
            Assert.Null(game.GetCurrentScore());
            Assert.Equal(scores, game.GetScores().Count());
            Assert.Equal(0, game.FoundCoinsInLevel(10));
            Assert.False(game.GetAllLevels().Single(l => l.GetId() == 5).Unlocked());
        }

        [Fact]
        public void ScoreOldIsWrittenBackAsItWasRead()
        {
            // The record must read as LevelId 3 with the chest found, two coins collected and not
            // collected, be written back unchanged, and give a Total of 90.
            const string data = "3;1;0:1-1:0;2;40;36;38;1500;1";
            var score = new ScoreOld(data);
            Assert.Equal(3, score.LevelId);
            Assert.True(score.FoundChest);
            Assert.Equal(new[] { true, false }, score.GetCoins.Select(c => c.Collected));
            Assert.Equal(data, score.GetDataAsString());
            Assert.Equal(90, score.Total);
            // Replacing only the last character, 1, with 0 must drop Total to 0.
            Assert.Equal(0, new ScoreOld(data.Remove(data.Length - 1) + "0").Total);
        }
    }
}
