/*
 * Holds the player's coin balance in one shared instance, created on the first GetInstance call.
 * AddCoins adjusts the balance by any amount. UnlockUpgrade spends Cost only when the balance
 * covers it and the upgrade is still locked, and otherwise does nothing.
 */
namespace Core
{
    internal class Store
    {
        private static Store instance;
        private readonly UpgradeOverview upgradeOverview;
        private int coins;

        private Store()
        {
            upgradeOverview = UpgradeOverview.GetInstance();
        }

        public void UnlockUpgrade(int id)
        {
            IUpgrade upgrade = upgradeOverview.GetUpgrade(id);

            if (coins >= upgrade.Cost && !upgrade.Unlocked)
            {
                coins -= upgrade.Cost;
                upgrade.Unlock();
            }
        }

        public static Store GetInstance()
        {
            return instance ?? (instance = new Store());
        }

        public int GetCoins()
        {
            return coins;
        }

        public void AddCoins(int count)
        {
            coins += count;
        }
    }
}
