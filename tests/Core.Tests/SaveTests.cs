/*
 * Reads what the Game saves. The BinaryCoder classes decode the file to text lines, and a separate
 * Stats built by reflection loads it apart from the Game's own. The tests cover a version line
 * without a prefix under a comma-decimal culture, the file existing after Initialize, and a
 * finished level's score coming back intact.
 */
using BinaryCoder;
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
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
        /// Reflection reads Stats' private static saveLock, so the file reads and the Stats load
        /// below run while holding that same object.
        /// </summary>
        static readonly object saveLock = typeof(Stats).GetField("saveLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Waits until the save file holds a line that starts with the given text; saving runs on
        /// its own thread.
        /// </summary>
        internal static bool WaitForSave(string line)
        {
            var watch = Stopwatch.StartNew();
            // The loop polls for up to 5000 ms, sleeping 20 ms outside the lock between tries, and
            // returns false if no line matches in time.
            while (watch.ElapsedMilliseconds < 5000)
            {
                lock (saveLock)
                {
                    if (File.Exists(TestGame.SavePath))
                    {
                        var saved = BinaryFileHandle.LoadFromBinary(TestGame.SavePath);
                        // Index 1 holds the tree and index 0 holds the bits; decoding gives the
                        // saved text, whose lines are then matched by prefix.
                        var text = new Tree { Root = (Node)saved[1] }.Decode((BitArray)saved[0]);
                        if (text.Split('\n').Any(l => l.StartsWith(line)))
                            return true;
                    }
                }
                Thread.Sleep(20);
            }
            return false;
        }

        /// <summary>A Stats of its own, not the one that saved, loads the save file (or the one at path).</summary>
        internal static Stats LoadSaveFile(string path = null)
        {
            lock (saveLock)
            {
                // This uses the non-public instance constructor that takes the path and a second
                // argument, given as null here; the logger is set to do nothing before
                // LoadAllData.
                var stats = (Stats)Activator.CreateInstance(typeof(Stats), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { path ?? TestGame.SavePath, null }, null);
                stats.RegisterLogger(message => { });
                stats.LoadAllData();
                return stats;
            }
        }

        [Fact]
        public void AVersionLineWithoutItsPrefixIsReadInACommaDecimalCulture()
        {
            var path = TestGame.SavePath + "-version";
            // The first line has a comma and no prefix, and it is followed by a single score line
            // for level 9. The text is encoded with the same Tree and written by SaveAsBinary,
            // like a real save.
            const string data = "0,2\ns9;1500;0;0;32;36;\n";
            var tree = new Tree();
            tree.CreateTree(data, false);
            BinaryFileHandle.SaveAsBinary(tree.Encode(data), tree.Root, path);
            var culture = CultureInfo.CurrentCulture;
            // The invariant culture is cloned with a comma decimal separator and a dot group
            // separator. The finally block restores the culture and deletes the file even when the
            // assert fails.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            try
            {
                Assert.Equal(9, LoadSaveFile(path).GetScores().Single().LevelId);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void InitializeCreatesTheSaveFile()
        {
            var game = TestGame.Game;
            // The loop waits at most 250 × 20 ms = 5 s for the file to appear.
            for (var i = 0; !File.Exists(TestGame.SavePath) && i < 250; i++)
                Thread.Sleep(20);
            Assert.True(File.Exists(TestGame.SavePath));
            Assert.True(game.GetAllLevels().Single(l => l.GetId() == 0).Unlocked());
            Assert.False(game.GetAllLevels().Single(l => l.GetId() == 5).Unlocked());
        }

        [Fact]
        public void AFinishedLevelsScoreComesBackFromTheSaveFile()
        {
            TestGame.Play(2);
            TestGame.Draw(TestGame.ShortestWithChest + "R");
            TestGame.Walk();
            var score = TestGame.Game.GetCurrentScore();
            Assert.True(score.GetTotalScore() > 0);

            // Both a "t2;;1" line and an "s2;" line must be saved before loading. The loaded
            // level-2 score must then match the Game's in total, chest and time.
            Assert.True(WaitForSave("t2;;1"));
            Assert.True(WaitForSave("s2;"));
            var loaded = LoadSaveFile().GetScores().Single(s => s.LevelId == 2);
            Assert.Equal(score.GetTotalScore(), loaded.GetTotalScore());
            Assert.Equal(score.FoundChest, loaded.FoundChest);
            Assert.Equal(score.TimeNeeded, loaded.TimeNeeded);
        }
    }
}
