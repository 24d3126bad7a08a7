/*
 * Keeps one shared catalogue of upgrades. LoadDataFromString parses it from text,
 * LoadUpgradeFromString marks saved entries as unlocked, and the getters look entries up by id or
 * unlocked state. LoadDataFromString has to run first, since the list is null until then, and
 * running it again replaces the list and drops earlier unlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    internal class UpgradeOverview
    {
        private static UpgradeOverview instance;
        private List<IUpgrade> upgrades;

        private UpgradeOverview()
        {
        }

        public static UpgradeOverview GetInstance()
        {
            return instance ?? (instance = new UpgradeOverview());
        }

        private Action<string> log;

        public void RegisterLogger(Action<string> logger)
        {
            log = logger;
        }

        /// <summary>
        /// Does nothing until a logger is registered; a null message is logged as a placeholder.
        /// </summary>
        private void Log(object message)
        {
            if (log != null)
                log(message != null ? message.ToString() : "message is null");
        }

        public void LoadDataFromString(string data) {
            upgrades = new List<IUpgrade>();
            foreach (var upgrade in data.Split('\n')) {
                AddUpgradeFromString(upgrade);
            }
        }

        /// <summary>
        /// Each line reads code;price;id, so h;250;3 becomes an UpgradeFreeze with id 3 and price
        /// 250. Empty lines and unknown codes are skipped, while a known code with a missing or
        /// non-numeric field makes the indexer or int.Parse throw.
        /// </summary>
        private void AddUpgradeFromString(string upgrade) {
            if (string.IsNullOrEmpty(upgrade)) return;
            var values = upgrade.Split(';');
            var position = 0;
            IUpgrade upgradeToAdd = null;
            switch (values[position]) {
                case "f":
                    upgradeToAdd = new UpgradeHint();
                    break;
                case "h":
                    upgradeToAdd = new UpgradeFreeze();
                    break;
            }
            if (upgradeToAdd == null) return;
            position++;
            var price = int.Parse(values[position++]);
            var id = int.Parse(values[position]);
            upgradeToAdd.SetData(id, price);
            upgrades.Add(upgradeToAdd);
        }

        public IEnumerable<IUpgrade> GetUnlockedUpgrades()
        {
            // The query is deferred, so it reflects unlocks made after it is obtained.
            return upgrades.Where(u => u.Unlocked);
        }

        /// <summary>
        /// Reads a saved entry of the form id;flag, where flag 1 unlocks: 3;1 unlocks and returns
        /// upgrade 3, while 3;0 returns null without a lookup.
        /// </summary>
        public IUpgrade LoadUpgradeFromString(string filteredDetail)
        {
            var split = filteredDetail.Split(';');
            var unlocked = int.Parse(split[1]) == 1;
            if (unlocked)
            {
                var id = int.Parse(split[0]);
                // An unknown id leaves upgrade null, which is returned with nothing unlocked.
                var upgrade = upgrades.FirstOrDefault(u => u.Id == id);
                if (upgrade != null)
                    upgrade.Unlock();
                return upgrade;
            }
            return null;
        }

        /// <summary>
        /// Returns true only for an unlocked (bought) upgrade with that id; otherwise upgrade is null.
        /// </summary>
        public bool GetUnlockedUpgrade(out IUpgrade upgrade, int id)
        {
            Log(upgrades.Count);
            upgrade = upgrades.FirstOrDefault(u => u.Id == id && u.Unlocked);
            Log(upgrade);
            return upgrade != null;
        }

        public IUpgrade GetUpgrade(int id)
        {
            return upgrades.FirstOrDefault(u => u.Id == id);
        }
    }
}
