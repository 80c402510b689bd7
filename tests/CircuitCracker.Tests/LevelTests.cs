/*
 * These tests drive the running game through level loading, links between levels, the back button,
 * the win block and message boxes, then read its private state by field name through Get. Each
 * action goes through fixture helpers (On, Until, Click, Xdo, Load) that act on the game. Tests
 * build hub levels in code with the Level builder and write their targets to files. All classes
 * marked [Collection("Game")] share one xUnit collection, so their tests run one at a time and
 * must leave the board usable for the next test.
 */
using System;
using System.IO;
using System.Linq;
using CircuitCracker.LevelObjects;
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using Xunit;
using static CircuitCracker.Tests.GameFixture;

namespace CircuitCracker.Tests
{
    [Collection("Game")]
    public class LevelTests
    {
        /// <summary>
        /// The name of the loaded level, taken from LevelManager's currentLevel field rather than
        /// from any shown title.
        /// </summary>
        static string Current() => Get<string>(LevelManager.instance, "currentLevel");
        static object Button(LevelTile tile) => Get<object>(tile.obj, "button");
        static bool Disabled(object button) => Get<bool>(button, "disabled");
        static Rectangle Sprite(object button) => Get<Sprite>(button, "sprite").rect;
        /// <summary>
        /// The flag is read from a static UI element on CommonUI, so the field name must match a
        /// static member there.
        /// </summary>
        static bool Visible(string field) => Get<UIElement>(typeof(CommonUI), field).Visible;
        // the thumbnail shows; the UI takes its place from the frame after (till then it may stand under the mouse)
        static bool HoverShowsThumbnail(Vector2 tile)
        {
            MoveTo(ScreenPos(tile));
            return Until(() => Visible("imageTooltip") && !UIElement.IsMouseOverUI());
        }

        static string Title() => Get<string>(Get<object>(typeof(CommonUI), "title"), "text");

        // a hub whose link at (4,4), to the level given, is unlocked by a NOT gate at (5,4)
        static void LoadHub(string level, Level target)
        {
            // The target is written to disk before the hub is loaded, so the link at (4,4) has a
            // file to open.
            target.Write(level);
            Load(new Level().Obj(4, 4, 15, data: level).Bits(4, 4, 0, 2).Bits(5, 4, 0, 8, Gate.Not), "hub");
            // The link's button turns enabled only once the signal from (5,4) has reached it, so
            // the test waits rather than checking the next frame.
            Assert.True(Until(() => !Disabled(Button(LevelManager.instance.levelMap[4, 4]))));
        }

        [Fact]
        public void ShippedLevelsLoadAndTogetherHoldEveryObject()
        {
            var types = new System.Collections.Generic.HashSet<Type>();
            // Every .level file copied beside the test binaries is loaded in turn; an empty folder
            // would leave types empty and fail the final count.
            foreach (string path in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Levels"), "*.level"))
            {
                // Dialogs left open by the previous load are closed before the next one starts.
                CloseDialogs();
                On(() => LevelManager.instance.LoadLevel(path, false));
                Assert.Equal(Path.GetFileNameWithoutExtension(path), On(Current));
                // Tiles with ObjId below zero carry no object and are skipped.
                var tiles = On(() => LevelManager.instance.levelMap.Cast<LevelTile>().Where(t => t.ObjId >= 0).ToArray());
                Assert.NotEmpty(tiles);
                // Each placed object must be exactly the type that TilePlacer.objectTypes lists at
                // its id.
                Assert.All(tiles, t => Assert.IsType(TilePlacer.objectTypes[t.ObjId], t.obj));
                types.UnionWith(tiles.Select(t => t.obj.GetType()));
            }
            // A blank level is loaded afterwards so later tests do not start inside a shipped
            // level.
            Load(new Level());
            CloseDialogs();
            // Only an equal count passes, so every type in objectTypes must turn up in at least
            // one shipped level.
            Assert.Equal(TilePlacer.objectTypes.Length, types.Count);
        }

        [Fact]
        public void LinkFromTitleScreenLoadsLevelAndClearingComesBackWithLinkComplete()
        {
            CloseDialogs();
            On(() => LevelManager.instance.LoadLevel(Path.Combine(AppContext.BaseDirectory, "Levels", "title screen.level"), false));
            string shown;
            // The title screen may show several messages one after another, so they are closed
            // until the one asking the player to click a green arrow has been seen.
            do
            {
                Assert.True(Until(() => DialogText() != null));
                shown = On(DialogText);
                CloseDialogs();
            }
            while (shown != "Click on a tile with a green arrow to play!");
            Assert.True(HoverShowsThumbnail(new Vector2(7, 8)));

            Click(new Vector2(7, 8));
            Assert.Equal("1 - first steps", On(Current));
            Assert.Equal("1 - first steps", Title());
            Assert.True(Until(() => DialogText() != null));
            CloseDialogs();
            // push the crate onto the plate that opens the door, then go down and through the door onto the goal
            var player = (Moveable)Tile(11, 7).obj;
            var crate = (Moveable)Tile(14, 7).obj;
            Xdo("keydown d");
            Assert.True(Until(() => crate.position.X > 16.9f));
            Xdo("keyup d keydown s");
            Assert.True(Until(() => player.position.Y > 7.9f));
            Xdo("keyup s keydown d");
            Assert.True(Until(() => Title() == "Level Cleared"));
            Xdo("keyup d");
            // Clearing the level returns control to the level that linked to it.
            Assert.True(Until(() => Current() == "title screen"));

            Assert.True(Stats.HasClearedLevel("1 - first steps"));
            // After the return, the link shows the completed sprite and its tile acts as a signal
            // source.
            Assert.Equal(Sprites.LevelLinkComplete, On(() => Sprite(Button(Tile(7, 8)))));
            Assert.True(Tile(7, 8).source);
        }

        [Fact]
        public void BackReturnsToLevelBeforeAndIsDisabledWithoutOne()
        {
            LoadHub("back-from", new Level());
            // The first menu item is the back button, and it starts disabled because the hub was
            // loaded directly.
            var back = Get<LevelButton[]>(LevelManager.instance, "menuItems")[0];
            Assert.True(Disabled(back));
            Click(new Vector2(4, 4));
            Assert.False(Disabled(back));

            CloseDialogs();
            // Row -1 lies above the board, where the menu buttons sit, so (0,-1) is the back
            // button.
            Assert.True(HoverShowsThumbnail(new Vector2(0, -1)));
            Click(new Vector2(0, -1));
            Assert.Equal("hub", On(Current));
            // Back is disabled again once the hub is reached, since the hub has no level before
            // it.
            Assert.True(Disabled(back));
        }

        [Fact]
        public void LockedLinkUnlocksOnlyWhenPoweredAndMissingFileShowsDialog()
        {
            // The link at (4,4) points to a file that does not exist and is powered through the
            // NOT gate at (5,4). The link at (8,4) has no wiring and stays locked.
            Load(new Level().Obj(4, 4, 15, data: "nowhere").Bits(4, 4, 0, 2).Bits(5, 4, 0, 8, Gate.Not).Obj(8, 4, 15, data: "hub"));
            Assert.True(Until(() => !Disabled(Button(LevelManager.instance.levelMap[4, 4]))));
            Assert.Equal(Sprites.LevelLinkUnlocked, On(() => Sprite(Button(Tile(4, 4)))));
            Assert.Equal(Sprites.LevelLinkLocked, On(() => Sprite(Button(Tile(8, 4)))));

            // Clicking the locked link leaves the level unchanged and opens no dialog.
            Click(new Vector2(8, 4));
            Assert.Equal("test", On(Current));
            Assert.Null(On(DialogText));
            // Clicking the unlocked link to a missing file also keeps the current level, but
            // reports the error in a dialog.
            Click(new Vector2(4, 4));
            Assert.Equal("test", On(Current));
            Assert.StartsWith("Could not find the file", On(DialogText));
        }

        [Fact]
        public void WinBlockPoweredWithGoalsMetIsClickedToClear()
        {
            LoadHub("win", new Level().Obj(2, 2, 3).Obj(5, 2, 4).Obj(8, 8, 11).Bits(8, 8, 0, 2).Bits(9, 8, 0, 8, Gate.Not));
            Click(new Vector2(4, 4));
            // The result is not asserted; the call only waits for the pause after loading to end
            // before keys are held.
            Until(() => !Game.paused);
            Hold("d", 30);
            Assert.True(Until(() => !Disabled(Button(LevelManager.instance.levelMap[8, 8]))));
            Assert.Equal("win", On(Current));
            // The block being enabled is not enough: the level counts as cleared only after the
            // click.
            Assert.False(Stats.HasClearedLevel("win"));

            Click(new Vector2(8, 8));
            Assert.True(Until(() => Current() == "hub"));
            Assert.True(Stats.HasClearedLevel("win"));
        }

        [Fact]
        public void MessageBoxShowsItsMessageWhenPoweredAndOnClick()
        {
            // The message box at (5,5) is powered through the NOT gate at (6,5), so its message
            // appears without any click.
            Load(new Level().Obj(5, 5, 17, color: 2).Bits(5, 5, 0, 2).Bits(6, 5, 0, 8, Gate.Not));
            Assert.True(Until(() => DialogText() != null));
            Assert.Equal("Press R or the reset button to restart a level.", On(DialogText));
            // Return closes the dialog, and the click on (5,5) after it must show the same message
            // again.
            Hold("Return", 2);
            Assert.Null(On(DialogText));
            Click(new Vector2(5, 5));
            Assert.Equal("Press R or the reset button to restart a level.", On(DialogText));
        }
    }
}
