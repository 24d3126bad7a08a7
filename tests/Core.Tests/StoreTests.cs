/*
 * Buys and uses upgrades on the shared Game, first earning coins on unplayed levels. A purchase
 * must need the coins for its price. A hint must flag five route tiles Solved, and a freeze must
 * hold the figure for about five seconds. Unbought or unknown ids must do nothing, and a purchase
 * must come back from the save file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Upgrade data: hints 0, 2 and 4 for 3 coins, freeze 1 for 5, hint 3 for 1000; each test buys
    /// its own.
    /// </summary>
    public class StoreTests
    {
        static readonly Game game = TestGame.Game;

        [Fact]
        public void AnUpgradeIsBoughtOnlyWithCoinsAtItsPrice()
        {
            // Level 11 must give at least 3 coins. That covers upgrade 0 but not upgrade 3 at
            // 1000, whose purchase must leave both the coins and the upgrade list unchanged.
            TestGame.EarnCoins(11);
            var coins = game.GetCoins();
            Assert.True(coins >= 3);

            game.UnlockUpgrade(3);
            Assert.Equal(coins, game.GetCoins());
            Assert.DoesNotContain(game.GetUpgrades(), u => u.Id == 3);

            game.UnlockUpgrade(0);
            Assert.Equal(coins - 3, game.GetCoins());
            Assert.Contains(game.GetUpgrades(), u => u.Id == 0);
        }

        [Fact]
        public void ABoughtHintMarksFiveTilesOfTheRouteTowardTheFinish()
        {
            TestGame.EarnCoins(12);
            game.UnlockUpgrade(2);
            TestGame.Play(13);
            // The drawn route goes 0:2, 1:2, 1:3 and then 0:3. The hint must then flag the next
            // five tiles toward the finish as Solved, in order.
            TestGame.Draw("RDL");
            var solved = new List<string>();
            game.RegisterTileChangedCallback(tile => { if (tile.GetFlags() == TileFlag.Solved) solved.Add(tile.GetLocation().ToString()); });
            game.SelectUpgrade(2);
            game.ActivateUpgrade();

            // the shortest route goes on from 0:3 with DRDLD
            Assert.Equal(new[] { "0:4", "1:4", "1:5", "0:5", "0:6" }, solved);
        }

        [Fact]
        public void ABoughtFreezePausesTheWalkForFiveSeconds()
        {
            TestGame.EarnCoins(14);
            // Two levels give enough coins for freeze 1 at a price of 5.
            TestGame.EarnCoins(15);
            game.UnlockUpgrade(1);
            TestGame.Play(16);
            TestGame.Draw("RDLD");
            // One step starts the walk before the freeze. A step during the freeze must leave the
            // figure where it was, and a step after sleeping 5.5 s must move it.
            game.MoveToNextWaypoint(0.05);
            game.SelectUpgrade(1);
            game.ActivateUpgrade();

            var location = game.GetPlayerLocation().ToString();
            game.MoveToNextWaypoint(0.05);
            Assert.Equal(location, game.GetPlayerLocation().ToString());
            Thread.Sleep(5500);
            game.MoveToNextWaypoint(0.05);
            Assert.NotEqual(location, game.GetPlayerLocation().ToString());
        }

        [Fact]
        public void AnUnboughtUpgradeCannotBeSelected()
        {
            TestGame.Play(17);
            TestGame.Draw("RDL");
            var solved = 0;
            game.RegisterTileChangedCallback(tile => { if (tile.GetFlags() == TileFlag.Solved) solved++; });
            // Id 99 isn't in UpgradeData and id 3 costs 1000, so activating either must flag no
            // tile Solved.
            game.SelectUpgrade(99);
            game.SelectUpgrade(3);
            game.ActivateUpgrade();
            Assert.Equal(0, solved);
        }

        [Fact]
        public void ABoughtUpgradeComesBackFromTheSaveFile()
        {
            TestGame.EarnCoins(18);
            game.UnlockUpgrade(4);
            Assert.True(SaveTests.WaitForSave("u4;1"));
            // The upgrade data is reloaded before the save is read, so the Unlocked check below
            // depends on LoadSaveFile.
            UpgradeOverview.GetInstance().LoadDataFromString(TestGame.UpgradeData);
            var coins = game.GetCoins();

            SaveTests.LoadSaveFile();
            Assert.True(UpgradeOverview.GetInstance().GetUpgrade(4).Unlocked);
            var collected = game.GetAllLevels().Sum(l => game.FoundCoinsInLevel(l.GetId()));
            // The expected coins are the count before loading, plus the coins found in every
            // level, minus the cost of each upgrade that GetUpgrades returns.
            Assert.Equal(coins + collected - game.GetUpgrades().Sum(u => u.Cost), game.GetCoins());
        }
    }
}
