/*
 * Checks the Editor against the Game and against LevelOverview. TestGame's level 19 is edited
 * before Initialize and must play with its new start, finish and opened wall. Edits made in an
 * Editor must come back in its record string, and a record with an empty coin field must load in
 * both with no coins.
 */
using System;
using Xunit;

namespace Core.Tests
{
    public class EditorTests
    {
        [Fact]
        public void AnEditedLevelPlaysAsEdited()
        {
            var game = TestGame.Game;
            TestGame.Play(19);
            Assert.Equal(TileType.Start, game.GetTile(0, 1).GetTileType());
            Assert.Equal(TileType.Finish, game.GetTile(9, 0).GetTileType());
            // Opening the wall from 0:1 shows on both tiles, Right on 0:1 and Left on 1:1; the &
            // mask ignores any other open directions.
            Assert.Equal(Direction.Right, game.GetTile(0, 1).GetDirections() & Direction.Right);
            Assert.Equal(Direction.Left, game.GetTile(1, 1).GetDirections() & Direction.Left);

            // Drawing begins at the start 0:1, so "R" then "L" steps onto 1:1 and back; each tile
            // reached must hold exactly the Current flag.
            TestGame.Draw("R");
            Assert.Equal(TileFlag.Current, game.GetTile(1, 1).GetFlags());
            TestGame.Draw("L");
            Assert.Equal(TileFlag.Current, game.GetTile(0, 1).GetFlags());
        }

        [Fact]
        public void EditsAreKeptInTheRecord()
        {
            var editor = new Editor();
            editor.LoadLevelDataFromString("0" + TestGame.Record + "\n1" + TestGame.Record);
            editor.LoadLevel(1);
            editor.SetStart(new Vector2(0, 4));
            editor.SetFinish(new Vector2(9, 1));
            editor.AddDirectionToTile(new Vector2(2, 3), Direction.Left);
            editor.AddDirectionToTile(new Vector2(5, 5), Direction.Up);
            editor.AddDirectionToTile(new Vector2(2, 3), Direction.Down);

            var level = (Level)editor.LoadLevel(1);
            Assert.Equal("0:4 9:1", level.LocationStart + " " + level.LocationFinish);
            // Level 1's line must show the new start 0;4 and finish 9;1. The two edits to 2:3
            // appear as one entry, while 5:5 gets an entry of its own.
            Assert.Equal("0" + TestGame.Record + "\n1;42;0;0;10;8;0;4;9;1;4;4;1:1-3:3-6:2;2:3:9-5:5:4", editor.GetLevelDataAsString());
        }

        [Fact]
        public void ALevelWithoutCoinsLoadsInTheEditorAndTheLevelList()
        {
            var editor = new Editor();
            editor.LoadLevelDataFromString("0;42;0;1;10;8;0;2;9;5;4;4;");
            Assert.Empty(((Level)editor.LoadLevel(0)).Coins);

            // The true argument lets Activator use a non-public constructor, which gives the test
            // its own LevelOverview to parse the Editor's output.
            var levels = (LevelOverview)Activator.CreateInstance(typeof(LevelOverview), true);
            levels.LoadDataFromString(editor.GetLevelDataAsString());
            Assert.Empty(levels.GetLevel(0).Coins);
        }
    }
}
