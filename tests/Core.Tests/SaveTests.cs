using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Core.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// A Stats of its own that loads the save file, waiting under the save lock until the
        /// file holds what the test looks for.
        /// </summary>
        internal static Stats LoadSaveFile(Func<Stats, bool> holds)
        {
            var saveLock = typeof(Stats).GetField("saveLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var watch = Stopwatch.StartNew();
            while (true)
            {
                lock (saveLock)
                {
                    var stats = (Stats)Activator.CreateInstance(typeof(Stats), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { TestGame.SavePath, null }, null);
                    stats.RegisterLogger(message => { });
                    stats.LoadAllData();
                    if (holds(stats) || watch.ElapsedMilliseconds > 5000)
                        return stats;
                }
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void InitializeCreatesTheSaveFile()
        {
            var game = TestGame.Game;
            for (var i = 0; !File.Exists(TestGame.SavePath) && i < 250; i++)
                Thread.Sleep(20);
            Assert.True(File.Exists(TestGame.SavePath));
            Assert.Equal(20, game.GetAllLevels().Count());
        }

        [Fact]
        public void AFinishedLevelsScoreComesBackFromTheSaveFile()
        {
            TestGame.Play(2);
            TestGame.Draw(TestGame.ShortestWithChest + "R");
            TestGame.Walk();
            var score = TestGame.Game.GetCurrentScore();
            Assert.True(score.GetTotalScore() > 0);

            var loaded = LoadSaveFile(stats => stats.GetScores().Any(s => s.LevelId == 2)).GetScores().Single(s => s.LevelId == 2);
            Assert.Equal(score.GetTotalScore(), loaded.GetTotalScore());
            Assert.Equal(score.FoundChest, loaded.FoundChest);
            Assert.Equal(score.TimeNeeded, loaded.TimeNeeded);
        }
    }
}
