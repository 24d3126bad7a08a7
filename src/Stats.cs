using BinaryCoder;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Core
{
    /// <summary>
    /// Process-wide singleton that loads and saves progress: upgrades, scores and found treasure.
    /// </summary>
    internal class Stats
    {
        private static Stats instance;
        private readonly string filePath;
        private readonly LevelOverview levelOverview;
        private readonly UpgradeOverview upgradeOverview;
        private Action<string> log;
        private Store store;
        private List<Score> scores;
        private static readonly object saveLock = new object();

        private Stats(string filePath, Action<string> logger = null)
        {
            levelOverview = LevelOverview.GetInstance();
            upgradeOverview = UpgradeOverview.GetInstance();
            store = Store.GetInstance();
            scores = new List<Score>();
            this.filePath = filePath;
        }

        public void RegisterLogger(Action<string> logger)
        {
            log = logger;
        }

        private void Log(object message)
        {
            log(message.ToString());
        }

        /// <summary>
        /// The path is used only on the first call. Later calls return the existing instance
        /// whatever path is passed.
        /// </summary>
        public static Stats GetInstance(string filePath)
        {
            return instance ?? (instance = new Stats(filePath));
        }

        /// <summary>
        /// Returns null until the overload that takes a path has been called.
        /// </summary>
        public static Stats GetInstance()
        {
            return instance;
        }

        public void LoadAllData()
        {
            if (File.Exists(filePath))
            {
                string data = LoadEncodedData();
                string[] arr = data.Split('\n');

                // The version line is the first non-empty line starting with 'v'. A ',' is read as
                // '.', so "v0,2" parses as 0.2.
                string firstLine = arr.Where(s => !string.IsNullOrEmpty(s)).FirstOrDefault(s => s[0] == 'v');

                double version = -1;

                if (!string.IsNullOrEmpty(firstLine))
                {
                    version = double.Parse(firstLine.Remove(0, 1).Replace(',', '.'),
                        CultureInfo.InvariantCulture);
                }
                else

                {
                    // Fallback for a version line written without the 'v' prefix. TryParse uses
                    // the current culture, and the next line parses again with the invariant
                    // culture, a ',' read as '.' as above.
                    string ls = arr.FirstOrDefault(s => double.TryParse(s, out version));
                    if (!string.IsNullOrEmpty(ls))
                        version = double.Parse(ls.Replace(',', '.'), CultureInfo.InvariantCulture);

                    if (string.IsNullOrEmpty(ls))
                    {
                        Log("savegame version could not be found. creating new savegame");
                        SaveAllData();
                        version = Game.Version;
                    }
                }

                // Only version 0.2 lines are read. The 'c' store line is never loaded, because
                // store coins are rebuilt below from the levels and upgrades.
                if (version == 0.1)
                {
                }
                else if (version == 0.2)
                {
                    foreach (string s in arr.Where(s => !string.IsNullOrEmpty(s)))
                    {
                        char c = s[0];
                        string d = s.Remove(0, 1);

                        if (c == 'u')
                            LoadUpgrade(d);
                        else if (c == 's')
                            LoadScore(d);
                        else if (c == 't')
                            LoadTreasure(d);
                    }
                }

                // Must run after all 's' lines are read, so that only one score per level remains.
                CleanupScores();

                CalculateCoinsForStore();
            }
            else
            {
                Log("could not find stats file. creating initial savefile");
                SaveAllData();
            }
        }

        private string LoadEncodedData()
        {
            object[] o = BinaryFileHandle.LoadFromBinary(filePath);
            BitArray ba = (BitArray) o[0];
            Node root = (Node) o[1];

            var tree = new Tree {Root = root};
            string code = tree.Decode(ba);

            return code;
        }

        /// <summary>
        /// The result is not kept here. Loading updates the state held by upgradeOverview.
        /// </summary>
        private void LoadUpgrade(string data)
        {
            IUpgrade upgrade = upgradeOverview.LoadUpgradeFromString(data);
        }

        private void LoadScore(string data)
        {
            var score = new Score(data);
            scores.Add(score);
        }

        /// <summary>
        /// The format is "levelId;id:id:...;chest", and the coin list may be empty.
        /// </summary>
        private void LoadTreasure(string data)
        {
            string[] arr = data.Split(';');

            int levelId = int.Parse(arr[0]);

            var foundCoinIds = new List<int>();

            if (!string.IsNullOrEmpty(arr[1]))
                foundCoinIds = arr[1].Split(':').Select(int.Parse).ToList();

            bool foundChest = int.Parse(arr[2]) == 1;

            levelOverview.LoadTreasureProgressForLevel(levelId, foundCoinIds, foundChest);
        }

        /// <summary>
        /// Coins = collected coins across all levels minus the cost of each unlocked upgrade. With
        /// 10 coins and an upgrade costing 3, the store holds 7.
        /// </summary>
        private void CalculateCoinsForStore()
        {
            foreach (Level level in levelOverview.GetAllLevels())
            {
                store.AddCoins(level.GetCollectedCoins().Count());
            }

            foreach (IUpgrade upgrade in upgradeOverview.GetUnlockedUpgrades())
            {
                store.AddCoins(-upgrade.Cost);
            }
        }

        private void CleanupScores()
        {
            // duplicate scores for one level possible
            // so if this is the case, delete the earlier ones with lower scores

            var levels = new List<int>(scores.Select(s => s.LevelId).Distinct());

            foreach (int levelId in levels)
            {
                // at least 2 scores
                if (
                    scores.Count(s => s.LevelId == levelId)
                    > 1)
                {
                    var currentLevelScores = new List<Score>(scores.Where(s => s.LevelId == levelId));
                    Score score = currentLevelScores.FirstOrDefault(s => s.TotalScore
                                                                          ==
                                                                          currentLevelScores.Max(
                                                                              s2 => s2.TotalScore)
                        ); // this is the score with the highest total
                    scores.RemoveAll(s => s.LevelId == levelId); // remove all scores correlated to level
                    scores.Add(score); // add only the highest score of this level
                }
            }
        }

        /// <summary>
        /// Saving runs on a new thread each call; a save waits for the one before it, so two never
        /// write the same file at once.
        /// </summary>
        public void SaveAllData()
        {
            /* the file is saved as text internally, one entry per line:

            v{version}
            c{coins in store}
            u{data} - lines starting with u are unlocked upgrades
            s{data;with;";"-seperated;values} - lines starting with s are scores for completed levels
            t{data} - treasure found data like foundchest and coins for a level (levelid included)

            the text is then encoded with a tree and saved as binary
            */

            var thread = new ThreadStart(() => { lock (saveLock) SaveAllDataThread(); });
            var saveThread = new Thread(thread);
            saveThread.Start();
        }

        private void SaveAllDataThread()
        {
            Log("saving stats to file");

            string data = string.Format("v{0}\nc{1}\n", Game.Version, store.GetCoins());

            IEnumerable<IUpgrade> upgrades = upgradeOverview.GetUnlockedUpgrades();
            if (upgrades.Any())
            {
                foreach (IUpgrade upgrade in upgrades)
                {
                    data += string.Format("u{0}\n", upgrade.GetDataAsString());
                }
            }

            Log(scores.Count + " scores found. " + scores.Count(s => s.Failed) + " failed");

            if (scores.Any())
            {
                foreach (Score score in scores)
                {
                    score.RegisterLogger(Log);
                    data += string.Format("s{0}\n", score.GetDataAsString());
                }
            }
            foreach (Level level in levelOverview.GetAllLevels())
            {
                data += string.Format("t{0}\n", level.GetTreasureDataAsString());
            }

            SaveEncodedData(data);
        }

        private void SaveEncodedData(string data)
        {
            // create encoded tree
            var tree = new Tree();
            // The tree is built from this same text, so every character in it can be encoded.
            tree.CreateTree(data, false);

            BitArray encrypted = tree.Encode(data);

            Log("saving binary at " + filePath);
            BinaryFileHandle.SaveAsBinary(encrypted, tree.Root, filePath);
        }

        /// <summary>
        /// Only a non-failed score that is the first for its level or beats its best replaces that
        /// level's entries and credits its coins. Sorting, saving and unlocking the next level
        /// happen either way. The list changes under the save lock, so no save reads it meanwhile.
        /// </summary>
        public void AddScore(Score score)
        {
            Log("adding score for level " + score.LevelId + ". total scores: " + scores.Count);

            if (!score.Failed)
                // check if current score is the first finished score or the score with the highest total value
                if (scores.All(s => s.LevelId != score.LevelId)
                    ||
                    (score.TotalScore >
                     scores.Where(s => s.LevelId == score.LevelId).Max(s2 => s2.TotalScore))
                    )
                {
                    lock (saveLock)
                    {
                        scores.RemoveAll(s => s.LevelId == score.LevelId); // remove scores that belong to the level

                        scores.Add(score); // add score
                    }

                    Level level = levelOverview.GetLevel(score.LevelId);
                    // update store
                    store.AddCoins(score.FoundCoinIds.Count); // get the number of found coins and add to store
                    foreach (int coinId in score.FoundCoinIds)
                        level.FoundCoin(coinId);
                    if (score.FoundChest)
                        level.FlagChestAsFound();
                }

            // Sorted ascending by total within each level.
            scores = scores.OrderBy(s => s.LevelId).ThenBy(s => s.TotalScore).ToList();

            SaveAllData();

            // unlocks the next level in the level overview
            levelOverview.UnlockLevel(score.LevelId + 1);
        }

        /// <summary>
        /// Returns -1 when there are no scores or only failed ones. The early return also covers an
        /// empty list, because All is true for an empty sequence.
        /// </summary>
        public int GetHighestCompletedLevel()
        {
            // only failed attempts in save games
            if (scores.All(s => s.Failed))
                return -1;

            // default level is -1
            return scores.Count > 0
                       ? scores.Where(s => !s.Failed).Max(s => s.LevelId)
                       : -1;
            // game not played before, so player starts at level 0, resulting in highest played level to be set to -1
        }

        /// <summary>
        /// Lazily evaluated, so it reflects later changes to the list.
        /// </summary>
        public IEnumerable<Score> GetScoresForLevel(int id)
        {
            return scores.Where(s => s.LevelId == id);
        }

        public IEnumerable<Score> GetScores()
        {
            return scores;
        }
    }
}
