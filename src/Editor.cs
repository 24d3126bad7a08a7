using System;
using System.Collections.Generic;

namespace Core {
    public class Editor {
        List<string> levels;
        int currentLevel;

        public Editor() {
        }

        /// <summary>
        /// Each newline-separated line is one level record, so level id N maps to line N; a
        /// trailing newline leaves an empty last entry that loads as null.
        /// </summary>
        public void LoadLevelDataFromString(string data) {
            levels = new List<string>(data.Split('\n'));
        }

        public void SetStart(Vector2 location) {
            var level = levels[currentLevel];
            levels[currentLevel] = SetLocation(level, 6, location);
        }

        public void SetFinish(Vector2 location) {
            var level = levels[currentLevel];
            levels[currentLevel] = SetLocation(level, 8, location);
        }

        /// <summary>
        /// Records the opened passage in the field after the coins, as x:y:directions entries
        /// joined by '-'; a second call for the same tile adds its bits to that entry.
        /// </summary>
        public void AddDirectionToTile(Vector2 location, Direction directions) {
            var level = levels[currentLevel];
            var fields = new List<string>(level.Split(';'));
            if (fields.Count < 14)
                fields.Add("");
            var passages = new List<string>(fields[13].Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries));
            int index = passages.FindIndex(p => p.StartsWith(location + ":"));
            if (index < 0) {
                index = passages.Count;
                passages.Add("");
            } else
                directions |= (Direction)int.Parse(passages[index].Split(':')[2]);
            passages[index] = location + ":" + (int)directions;
            fields[13] = string.Join("-", passages);
            levels[currentLevel] = string.Join(";", fields);
        }

        /// <summary>
        /// The level records joined by '\n', as Game.Initialize takes them.
        /// </summary>
        public string GetLevelDataAsString() {
            return string.Join("\n", levels);
        }

        /// <summary>
        /// Writes the location into the record's x field at index and its y field after it.
        /// </summary>
        private static string SetLocation(string level, int index, Vector2 location) {
            string[] splitted = level.Split(';');
            splitted[index] = location.X.ToString();
            splitted[index + 1] = location.Y.ToString();
            return string.Join(";", splitted);
        }

        /// <summary>
        /// Remembers the id so later edits apply to this level; an id outside the loaded lines
        /// throws.
        /// </summary>
        public ILevel LoadLevel(int id) {
            currentLevel = id;
            return GetLevelFromString(levels[id]);
        }

        /// <summary>
        /// Record layout, semicolon separated: id; seed; maze type; unlocked flag; size x; y; start
        /// x; y; finish x; y; chest x; y; coins. Any missing or non-numeric field throws.
        /// </summary>
        private Level GetLevelFromString(string data) {
            if (!string.IsNullOrEmpty(data)) {
                string[] splitted = data.Split(';');
                int index = 0;
                var level = new Level{
                    Id = int.Parse(splitted[index++]),
                    Seed = int.Parse(splitted[index++]),
                    Type = (MazeType)int.Parse(splitted[index++])
                };
                // Only the exact text "1" unlocks the level; any other value leaves it locked.
                if (splitted[index++] == "1")
                    level.Unlock();
                int x = int.Parse(splitted[index++]);
                int y = int.Parse(splitted[index++]);
                level.Size = new Vector2(x, y);
                x = int.Parse(splitted[index++]);
                y = int.Parse(splitted[index++]);
                level.LocationStart = new Vector2(x, y);
                x = int.Parse(splitted[index++]);
                y = int.Parse(splitted[index++]);
                level.LocationFinish = new Vector2(x, y);
                x = int.Parse(splitted[index++]);
                y = int.Parse(splitted[index++]);
                level.LocationChest = new Vector2(x, y);
                // The coin field is the last one read here; the passages after it are not. Example
                // "2:3-5:1" yields coin 0 at (2,3) and coin 1 at (5,1).
                string[] coinLocations = splitted[index].Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries);
                for (int id = 0; id < coinLocations.Length; id++) {
                    string location = coinLocations[id];
                    string[] xy = location.Split(':');
                    x = int.Parse(xy[0]);
                    y = int.Parse(xy[1]);
                    level.Coins.Add(new Coin{Id = id, Location = new Vector2(x, y)});
                }
                return level;
            } else
                return null;
        }
    }
}
