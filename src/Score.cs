/*
 * Records one play of a level and turns it into a score. Start stores the shortest route lengths
 * and starts a Stopwatch, TogglePause halts and resumes it, and Stop fixes the elapsed
 * milliseconds and the length of the route walked. FoundTreasure looks up each found location
 * among the level's coins from the LevelOverview singleton, and anything that is not a coin counts
 * as the chest. GetDataAsString writes the result as one semicolon-separated string, and the
 * string constructor reads that form back. TotalScore is worked out on first read and cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Core

{
    internal class Score : IScore
    {
        private readonly Stats stats;
        private Action<string> log;
        private int shortestChestPathWaypointCount;
        private int shortestPathWaypointCount;

        private Stopwatch stopwatch;
        private int totalScore;
        private bool recording;
        private bool paused;
        private bool usedUpgrade;
        private LevelOverview levelOverview;
        public Score(int levelId)
        {
            levelOverview = LevelOverview.GetInstance();

            LevelId = levelId;
            FoundCoinIds = new List<int>();
            stats = Stats.GetInstance();
            // -1 marks the total as not yet computed, and TotalScore fills it in on first read.
            totalScore = -1;
        }

        public Score(string data)
        {
            LoadDataFromString(data);
        }

        public bool FoundChest { get; private set; }
        public bool Failed { get; private set; }

        public List<int> FoundCoinIds { get; private set; }

        public double TimeNeeded { get; private set; }
        public int LevelId { get; private set; }

        public int FoundCoins
        {
            get { return FoundCoinIds.Count; }
        }

        /// <summary>
        /// For example, a shortest route of 20 and a walked route of 21 give a ratio of 1.05, whose
        /// inverse of about 0.952 passes the 0.95 bar.
        /// </summary>
        public bool FoundBestPath
        {
            get { return 1 / GetFoundPathPercentage() >= 0.95; }
        }

        public bool FoundAdequatPath
        {
            get { return 1 / GetFoundPathPercentage() >= 0.6; }
        }

        public double ElapsedTime
        {
            get
            {
                if (stopwatch != null) return stopwatch.ElapsedMilliseconds;
                return -1;
            }
        }
        
        public int TotalScore
        {
            // Nothing but loading from a string resets the cache to -1, so the first read fixes
            // the value for this instance.
            get { return totalScore == -1 ? totalScore = CalcScore() : totalScore; }
        }
       
        public int FoundPathWaypointCount { get; private set; }

        /// <summary>
        ///     Reads all available information from given string into this instance
        /// </summary>
        /// <param name="data"></param>
        private void LoadDataFromString(string data)
        {
            levelOverview = LevelOverview.GetInstance();
            FoundCoinIds = new List<int>();
            // Fields in order: level id, milliseconds, chest flag, failed flag, shortest route
            // count, walked route count, then colon-separated coin ids. For example,
            // "3;4500;1;0;20;24;1:4" is level 3, 4.5 seconds, chest found, not failed, coins 1 and
            // 4.
            var userData = data.Split(';');
            var d = 0;
            LevelId = int.Parse(userData[d++]);
            TimeNeeded = double.Parse(userData[d++], CultureInfo.InvariantCulture);
            FoundChest = int.Parse(userData[d++]) == 1;
            Failed = int.Parse(userData[d++]) == 1;
            // The route counts are read only when the string has enough fields, and d then points
            // at whichever field holds the coin ids. The shortest count goes to the chest field
            // when the chest was found, matching the one count GetDataAsString writes.
            if (userData.Length > 5)
            {
                if (FoundChest) shortestChestPathWaypointCount = int.Parse(userData[d++]);
                else shortestPathWaypointCount = int.Parse(userData[d++]);
            }
            if (userData.Length > 6) FoundPathWaypointCount = int.Parse(userData[d++]);

            // Empty pieces are dropped, so a blank last field gives no coin ids instead of a parse
            // error.
            var coinIds = userData[d].Split(':').Where(s => !String.IsNullOrEmpty(s)).ToList();

            foreach (var i in coinIds) FoundCoinIds.Add(int.Parse(i));
            totalScore = -1;
        }

        /// <summary>
        ///     Serializes information from this object into a single string
        /// </summary>
        /// <returns>A string containing all relevant information for a score</returns>
        public string GetDataAsString()
        {
            var s = LevelId + ";";
            s += String.Format("{0};{1};{2};{3};{4};", TimeNeeded, FoundChest ? 1 : 0, Failed ? 1 : 0,
                FoundChest ? shortestChestPathWaypointCount : shortestPathWaypointCount, FoundPathWaypointCount);
            if (FoundCoinIds.Any())
            {
                foreach (var i in FoundCoinIds) s += string.Format("{0}:", i);
                s = s.Remove(s.Length - 1);
            }

            return s;
        }

        /// <summary>
        ///     Begins to calculate the score by setting the start timestamp
        /// </summary>
        public void Start(int shortestPathWaypointCount, int shortestChestPathWaypointCount)
        {
            this.shortestPathWaypointCount = shortestPathWaypointCount;
            this.shortestChestPathWaypointCount = shortestChestPathWaypointCount;

            recording = true;
            stopwatch = new Stopwatch();
            stopwatch.Start();
        }

        /// <summary>
        ///     Marks the given treasure location as being found
        /// </summary>
        /// <param name="location"></param>
        public void FoundTreasure(Vector2 location)
        {
            // A location with no matching coin gives -1 and is treated as the chest. Finding the
            // same coin twice adds its id once.
            var id = GetCoinIdByLocation(location);
            Log("found coin id " + id);
            if (id != -1)
            {
                if (!FoundCoinIds.Contains(id))
                    FoundCoinIds.Add(id);
            }
            else
            {
                FoundChest = true;
            }
        }

        private int GetCoinIdByLocation(Vector2 location)
        {
            List<Coin> coins = levelOverview.GetLevel(LevelId).Coins;
            Log("searching for coin at location " + location);
            Log("current level has coins at following locations:");
            // Coordinates are compared exactly on X and Y, and the first coin at that spot wins.
            var coin = coins.FirstOrDefault(c => c.Location.X == location.X && c.Location.Y == location.Y);
            if (coin != null) return coin.Id;
            return -1;
        }

        /// <summary>
        ///     Saves the timestamp at the end and stops the calculation of the score
        /// </summary>
        /// <param id="foundChest">true, if chest was found</param>
        public void Stop(int foundPathWaypointCount, bool failed)
        {
            // The recording flag limits this to one call after Start, and a call without Start
            // does nothing. Time spent paused is left out, because TogglePause stops the
            // Stopwatch.
            if (recording)
            {
                stopwatch.Stop();
                TimeNeeded = stopwatch.ElapsedMilliseconds;
                FoundPathWaypointCount = foundPathWaypointCount;
                Failed = failed;
                recording = false;
            }
        }


        /// <summary>
        ///     Calculates the overall score
        /// </summary>
        /// <returns></returns>
        private int CalcScore()
        {
            var sc = 0;
            if (!Failed)
            {
                var f = 10000D;
                var w = GetFoundPathPercentage();
                // w must come first: GetFoundPathPercentage swaps in the chest route length when
                // the chest was found, and t divides by that length. For example, 5000 ms over a
                // shortest route of 20 gives t = 250, so score = 10000 / 250 * 100 = 4000; walking
                // 25 tiles gives w = 1.25 and a total of 3200.
                var t = TimeNeeded/shortestPathWaypointCount;
                var score = (f/t)*100;
                sc = (int) (score/w);

                Log(w + " " + f/w + " " + t);
            }

            return sc;
        }
        
        private double GetFoundPathPercentage()
        {
            // The chosen count is written back to the field, so CalcScore's time-per-waypoint uses
            // the chest route when the chest was found. Repeated calls give the same result.
            shortestPathWaypointCount = FoundChest ? shortestChestPathWaypointCount : shortestPathWaypointCount;
            Log("shortest Path: " + shortestPathWaypointCount + " found Path: " + FoundPathWaypointCount);
            double w = FoundPathWaypointCount;
            // Ratio of found to shortest route length, e.g. 12 found over 10 shortest gives 1.2.
            // FoundBestPath needs the shortest over the found (its inverse) to be at least 0.95 and
            // FoundAdequatPath at least 0.6. A zero shortest count gives infinity or NaN rather
            // than an exception, because this is double division.
            w = w/shortestPathWaypointCount;
            return w;
        }

        public void RegisterLogger(Action<string> logger)
        {
            log = logger;
        }

        private void Log(object message)
        {
            if (log != null) log(message != null ? message.ToString() : "null message in Score");
        }

        public void TogglePause()
        {
            paused = !paused;
            // Stopwatch.Start resumes and adds to the time already measured rather than restarting
            // from zero. Start must have been called first so that the Stopwatch exists.
            if ( paused )
                stopwatch.Stop();
            else stopwatch.Start();
         }

        public void UsedUpgrade()
        {
            usedUpgrade = true;
        }

        public int GetTotalScore()
        {
            return TotalScore;
        }

        public int GetLevelId()
        {
            return LevelId;
        }
    }
}
