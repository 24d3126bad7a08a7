/*
 * Records one attempt at a level. Start times the run and loads coin positions, FoundTreasure
 * marks the chest or a coin, and Stop fixes the time and path length and scores the run. The score
 * compares the shortest path length with the found one and gives up to two stars. GetDataAsString
 * writes the state as one ';'-separated line, and the string constructor reads it back. After
 * that, Start or LoadCoinLocations must supply coin positions before coins can be matched by
 * location.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Core
{
    public class ScoreOld
    {
        /// <summary>
        /// Must already be true before Stop, which otherwise leaves the score untouched; Stop then
        /// sets it to false when the run failed.
        /// </summary>
        public bool Completed;
        public bool FoundChest;
        public int LevelId;
        /// <summary>
        /// Indexed by position: entry x pairs with location x, and imported coins carry only Id and
        /// Collected until locations are loaded.
        /// </summary>
        private List<Coin> coins;
        private int foundPathLength;
        private Action<string> log;
        private int maxCoins;
        private int shortestPathLength;
        private int shortestPathWithChestLength;
        private int stars;
        private Stopwatch stopwatch;
        private float time;
        private int totalScore;

        public ScoreOld(int levelId)
        {
            LevelId = levelId;
        }

        public ScoreOld(string score)
        {
            ImportScoreFromString(score);
        }

        public List<Coin> GetCoins
        {
            get { return coins; }
        }

        public int Total
        {
            get
            {
                // Recomputed on each read, so later changes to Completed, FoundChest or path
                // lengths show up without another Stop.
                CalcScore();

                return totalScore;
            }
        }

        public void RegisterLogger(Action<string> logger)
        {
            log = logger;
        }

        private void Log(object message)
        {
            if (log != null)
                if (message != null)
                    log(message.ToString());
        }

        public void Start(int shortestPath, int shortestPathWithChest, List<Vector2> coinLocations)
        {
            stopwatch = new Stopwatch();
            stopwatch.Start();
            shortestPathLength = shortestPath;
            shortestPathWithChestLength = shortestPathWithChest;

            // A new list numbers coins 0, 1, 2 in location order. An existing list, such as one
            // imported from a string, keeps its ids and flags and only gains locations, so it
            // needs at least as many entries as coinLocations.
            if (coins == null)
            {
                coins = new List<Coin>();
                for (int x = 0; x < coinLocations.Count; x++)
                    coins.Add(new Coin {Id = x, Collected = false, Location = coinLocations[x]});
            }
            else
            {
                for (int x = 0; x < coinLocations.Count; x++)
                {
                    Vector2 vector = coinLocations[x];
                    coins[x].Location = vector;
                }
            }
        }

        public void Stop(int foundPath, bool failed = false)
        {
            if (Completed)
            {
                // Reads the stopwatch that Start creates, so Stop must follow Start.
                time = stopwatch.ElapsedMilliseconds;
                foundPathLength = foundPath;
                Completed = !failed;

                CalcScore();
            }
        }

        /// <summary>
        ///     Calculates the score.
        /// </summary>
        private void CalcScore()
        {
            // Ratio of shortest to found path as a percentage, e.g. 40/50*100 = 80, and the total
            // of a completed score; one not completed totals 0. A foundPathLength of zero gives
            // infinity or NaN.
            float score = ((float) shortestPathLength)/foundPathLength*100;
            // Adding 0.5 before the cast rounds positive scores to the nearest whole number: 79.6
            // gives 80 and 79.4 gives 79.
            totalScore = Completed ? (int) (score + 0.5) : 0;

            if (Completed)
            {
                stars = 0;
                if (FoundChest)
                    stars++;
                // At or below 115 percent earns a star. Stars are counted anew on every call.
                if (score <= 115)
                    stars++;
            }
        }

        public void FoundTreasure(Vector2 location, TreasureType type)
        {
            switch (type)
            {
                case TreasureType.Chest:
                    FoundChest = true;
                    break;
                case TreasureType.Coin:
                    // Matches on exact X and Y; a location with no coin gives null, and the next
                    // line then throws.
                    Coin coin = coins.FirstOrDefault(c => c.Location.X == location.X
                                                          && c.Location.Y == location.Y);
                    coin.Collected = true;
                    Log("found treasure. " + coins.Count(c => c.Collected) + " treasures found total");
                    break;
            }
        }

        public void LoadCoinLocations(List<Vector2> coinLocations)
        {
            if (coins == null)
            {
                coins = new List<Coin>();
                for (int x = 0; x < coinLocations.Count; x++)
                    coins.Add(new Coin {Id = x, Collected = false, Location = coinLocations[x]});
            }
            else
            {
                for (int x = 0; x < coinLocations.Count; x++)
                {
                    coins[x].Location = coinLocations[x];
                }
            }
        }

        private void ImportScoreFromString(string data)
        {
            string[] arr = data.Split(';');

            // Field order mirrors GetDataAsString; a line with fewer than nine fields throws when
            // indexed.
            LevelId = int.Parse(arr[0]);
            FoundChest = int.Parse(arr[1]) == 1;

            // An empty coin field leaves coins null, so Start or LoadCoinLocations later builds a
            // fresh list.
            if (!string.IsNullOrEmpty(arr[2]))
                coins = new List<Coin>(ImportFoundCoinsFromString(arr[2]));
            maxCoins = int.Parse(arr[3]);
            foundPathLength = int.Parse(arr[4]);
            shortestPathLength = int.Parse(arr[5]);
            shortestPathWithChestLength = int.Parse(arr[6]);
            time = int.Parse(arr[7]);
            Completed = int.Parse(arr[8]) == 1;
        }

        /// <summary>
        /// Parses '-'-separated id:flag pairs: "0:1-1:0" yields coin 0 collected and coin 1 not.
        /// The sequence is lazy, so parsing runs when the caller enumerates it.
        /// </summary>
        private IEnumerable<Coin> ImportFoundCoinsFromString(string data)
        {
            var coins = data.Split('-');

            foreach (string coin in coins)
            {
                string[] c = coin.Split(':');

                int id = int.Parse(c[0]);
                bool collected = int.Parse(c[1]) == 1;

                yield return new Coin {Collected = collected, Id = id};
            }
        }

        public string GetDataAsString()
        {
            string cs = GetCoinsAsString();
            // Total and stars are not stored; they are recomputed from these fields. Example:
            // 3;1;0:1-1:0;0;50;40;45;12345;1.
            string data = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8}",
                LevelId,
                FoundChest ? 1 : 0,
                cs,
                maxCoins,
                foundPathLength,
                shortestPathLength,
                shortestPathWithChestLength,
                time,
                Completed ? 1 : 0);

            return data;
        }

        private string GetCoinsAsString()
        {
            string cs = "";
            if (coins != null)
                Log(
                    coins.Count + " coins in level. " + coins.Count(c => c.Collected) +
                    " collected.");
            if (coins != null)
                foreach (Coin coin in coins)
                {
                    // Each pair ends with '-' and the final one is cut off, so two coins give
                    // "0:1-1:0", and an empty or null list gives an empty string.
                    cs += string.Format("{0}:{1}-", coin.Id, coin.Collected ? 1 : 0);
                }
            if (coins != null && cs.Length > 0) cs = cs.Remove(cs.Length - 1);

            return cs;
        }
    }
}
