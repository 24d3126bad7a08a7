/*
 * Holds one shared list of Level records, filled by parsing semicolon-separated lines from a file
 * or a string, and can append generated levels with a fresh id and seed. LoadData appends to the
 * current list, while LoadDataFromString replaces it first. Lookups by id return the first match,
 * and unlock and treasure-progress calls are forwarded to the matching Level. Logging is optional:
 * without a registered logger, messages are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Core
{
    class LevelOverview
    {
        static LevelOverview instance;

        List<Level> levels;
        Action<string> log;

        /// <summary>
        /// Private, so GetInstance is the only way to obtain an instance; it creates one on first
        /// use.
        /// </summary>
        LevelOverview()
        {
            levels = new List<Level>();
        }

        void Log(object message)
        {
            if (log != null)
            {
                if (message == null)
                    log("message is null");
                else
                    log(message.ToString());
            }
        }

        public void RegisterLogger(Action<string> logger)
        {
            this.log = logger;
        }

        public static LevelOverview GetInstance()
        {
            return instance ?? (instance = new LevelOverview());
        }

        public Level GetLevel(int id)
        {
            return levels.FirstOrDefault(l => l.Id == id);
        }

        public IEnumerable<Level> GetAllLevels()
        {
            return levels;
        }

        /// <summary>
        /// FileMode.Open throws if the file is missing. Levels are appended, and AddLevel checks
        /// for nothing, so loading twice duplicates ids.
        /// </summary>
        public void LoadData(string path)
        {
            Log("loading levelOverview from file");
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    AddLevelFromString(line);
                }
            }
        }

        /// <summary>
        /// Expected format:
        /// id;seed;type;unlocked;sizeX;sizeY;startX;startY;finishX;finishY;chestX;chestY;coins.
        /// Coins are written as x:y pairs joined by '-', for example "1:2-3:4". A short or
        /// non-numeric line throws. A coin's Id is its position in that list. An optional field
        /// after the coins holds the passages the editor opened, x:y:directions joined by '-'.
        /// An empty coin field is a level without coins.
        /// </summary>
        private void AddLevelFromString(string line)
        {
            // Skipping blank lines lets a trailing newline in LoadDataFromString's input pass
            // without a parse error.
            if (string.IsNullOrEmpty(line)) 
                return;
            var strs = line.Split(';');
            var index = 0;
            var level = new Level
            {
                Id = int.Parse(strs[index++]),
                Seed = int.Parse(strs[index++]),
                Type = (MazeType)int.Parse(strs[index++])
            };
            // Only the exact text "1" unlocks the level. Any other value leaves it in its default
            // state.
            if (strs[index++] == "1")
                level.Unlock();

            int x, y;
            x = int.Parse(strs[index++]);
            y = int.Parse(strs[index++]);
            level.Size = new Vector2(x, y);

            x = int.Parse(strs[index++]);
            y = int.Parse(strs[index++]);
            level.LocationStart = new Vector2(x, y);

            x = int.Parse(strs[index++]);
            y = int.Parse(strs[index++]);
            level.LocationFinish = new Vector2(x, y);

            x = int.Parse(strs[index++]);
            y = int.Parse(strs[index++]);
            level.LocationChest = new Vector2(x, y);

            // The coin field must be present even when it is empty. For example,
            // "0;42;1;1;10;10;0;0;9;9;5;5;1:2-3:4" has 13 fields, with the coins at index 12.
            var coinStrs = strs[index].Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries);
            for (var id = 0; id < coinStrs.Length; id++)
            {
                var parts = coinStrs[id].Split(':');
                x = int.Parse(parts[0]);
                y = int.Parse(parts[1]);
                level.Coins.Add(new Coin
                {
                    Id = id,
                    Location = new Vector2(x, y)
                });
            }
            // ++index moves past the coins. In the 13-field example, 13 > 13 is false, so no
            // passages are read.
            if (strs.Length > ++index)
                foreach (var passage in strs[index].Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = passage.Split(':');
                    level.Passages.Add(new Vector2(int.Parse(parts[0]), int.Parse(parts[1])), (Direction)int.Parse(parts[2]));
                }
            AddLevel(level);
        }

        public void LoadDataFromString(string data)
        {
            Log("loading levelOverview data from string");
            levels = new List<Level>();
            foreach(var line in data.Split(new[]{'\n'}))
                AddLevelFromString(line);
        }

        /// <summary>
        /// An unknown level id is ignored.
        /// </summary>
        public void LoadTreasureProgressForLevel(int levelId, List<int> collectedCoinIds, bool foundChest)
        {
            var level = levels.FirstOrDefault(l => l.Id == levelId);
            if (level != null)
                level.LoadTreasureProgress(collectedCoinIds, foundChest);
        }

        public void AddLevel(Level level)
        {
            levels.Add(level);
        }

        /// <summary>
        /// A nonzero seed returns any existing level with that seed, whatever its type. Otherwise a
        /// new 10x10 level is added under the smallest unused id; for example, ids 0, 1 and 3 give
        /// 2. A seed of 0 picks a random seed unused by other levels, and a type of -1 picks 0, 1
        /// or 2.
        /// </summary>
        public Level GenerateLevel(int seed = 0, int type = -1)
        {
            if (seed != 0)
            {
                var level = levels.FirstOrDefault(l => l.Seed == seed);
                if (level != null)
                    return level;
            }            
            
            var next = new Level();
            var id = 0;
            while (levels.Any(l => l.Id == id))
                id++;

            next.Id = id;
            next.Size = new Vector2(10, 10);

            var random = new Random();
            if (seed == 0)
            {
                seed = random.Next(int.MaxValue);
                while (levels.Any(l => l.Seed == seed))
                    seed = random.Next(int.MaxValue);
            }

            if (type == -1)
                type = random.Next(3);
            next.Seed = seed;
            next.Type = (MazeType) type;
            levels.Add(next);
            return next;
        }

        public void UnlockLevel(int id)
        {
            var level = levels.FirstOrDefault(l => l.Id == id);
            if (level != null)
                level.Unlock();
        }

        /// <summary>
        /// Unlocks every level whose id is at or below highestId.
        /// </summary>
        public void UnlockLevels(int highestId)
        {
            foreach (var level in levels.Where(l => l.Id <= highestId))
            {
                level.Unlock();
            }
        }
    }
}
