/*
 * These tests cover saving settings and stats, the settings screen, counting played time, and
 * quitting. Settings and stats are written to files and read back into fresh or cleared objects.
 * The screen test clicks through rows found by their position in the screen's children. The quit
 * test drives a separate game process with xdotool key and mouse steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using Xunit;
using static CircuitCracker.Tests.GameFixture;

namespace CircuitCracker.Tests
{
    [Collection("Game")]
    public class SettingsTests
    {
        static List<UIElement> Children(object element) => Get<List<UIElement>>(element, "children");

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            // Every field set here is non-default, so a field that is not written or read back
            // would make the comparison fail.
            var settings = new Settings { fullscreen = true, windowPositionX = 5, windowPositionY = 6, resolutionWidth = 1280, resolutionHeight = 720, sprintMode = 2 };
            settings.SaveSettings();
            var read = new Settings();
            read.LoadSettings(game);
            Assert.Equivalent(settings, read);
            // The running game's own settings are saved again to replace the test values on disk.
            Game.settings.SaveSettings();
        }

        [Fact]
        public void SettingsScreenOpensFromItsButtonAndSetsWhatItOffers()
        {
            Load(new Level().Obj(4, 4, 15, data: "nowhere"));
            Click(new Vector2(28, -1));
            var screen = Get<UIElement>(Game.settings, "screen");
            Assert.True(screen.Visible);
            Assert.True(Game.paused);
            var rows = Children(screen);

            // Each row's second child is its control: Choose clicks the dropdown, then the given
            // entry of its menu.
            void Choose(int row, int option)
            {
                var dropdown = Children(rows[row])[1];
                Click(ScreenPos(dropdown));
                Click(ScreenPos(Children(Get<object>(dropdown, "menu"))[option]));
            }

            // Row 1 is resolution: option 1 sets 1280×720, resizes the window, and option 0 gives
            // 1088×576.
            Choose(1, 1);
            Assert.Equal(new Point(1280, 720), new Point(Game.settings.resolutionWidth, Game.settings.resolutionHeight));
            Assert.Equal(new Point(1280, 720), On(() => game.Window.ClientBounds.Size));
            Choose(1, 0);
            Assert.Equal(new Point(1088, 576), On(() => game.Window.ClientBounds.Size));

            var fullscreen = Children(rows[2])[1];
            Click(ScreenPos(fullscreen));
            Assert.True(Game.settings.fullscreen);
            // the board fills the display, not the stored resolution
            float tile = On(() => LevelRenderer.WorldToScreenPos(Vector2.UnitX).X - LevelRenderer.WorldToScreenPos(Vector2.Zero).X);
            // In fullscreen one tile spans a 34th of the viewport width, e.g. about 56.5 px on a
            // 1920-wide display, within 0.2.
            Assert.Equal(On(() => game.GraphicsDevice.Viewport.Width) / 34f, tile, 0.2);
            Click(ScreenPos(fullscreen));
            Assert.False(Game.settings.fullscreen);
            // Leaving fullscreen brings back the stored 1088×576 window.
            Assert.Equal(new Point(1088, 576), On(() => game.Window.ClientBounds.Size));

            Choose(3, 0);
            Assert.Equal(0, Game.settings.sprintMode);
            // Row 3 sets sprintMode; option 0 gives 0, and option 1 is chosen again at the end.
            Choose(3, 1);

            // The row 6 control turns the link at (4,4) into a source on one click and back on the
            // next.
            Click(ScreenPos(Children(rows[6])[1]));
            Assert.True(Tile(4, 4).source);
            Click(ScreenPos(Children(rows[6])[1]));
            Assert.False(Tile(4, 4).source);

            // Clicking row 7 closes the screen and ends the pause.
            Click(ScreenPos(rows[7]));
            Assert.False(screen.Visible);
            Assert.False(Game.paused);
        }

        [Fact]
        public void StatsKeepClearedLevelsAcrossRunsAndLinksShowThem()
        {
            // Everything runs in one On call: the level is cleared with one reset and saved, then
            // the in-memory table is emptied and reloaded, so the asserts can only pass through
            // the file.
            On(() =>
            {
                Stats.ChangeLevel("kept");
                Stats.AddReset();
                Stats.LevelCleared();
                Stats.SaveStats();
                Get<IDictionary>(typeof(Stats), "levels").Clear();
                Stats.LoadStats();
            });
            Assert.True(Stats.HasClearedLevel("kept"));
            Assert.Equal(1, Get<int>(Get<IDictionary>(typeof(Stats), "levels")["kept"], "resets"));

            // A link to a level recorded as cleared is a source and shows the completed sprite as
            // soon as it loads.
            Load(new Level().Obj(4, 4, 15, data: "kept"));
            Assert.True(Tile(4, 4).source);
            Assert.Equal(Sprites.LevelLinkComplete, Get<Sprite>(Get<object>(Tile(4, 4).obj, "button"), "sprite").rect);
        }

        [Fact]
        public void PlayedTimeIsCountedInRealSecondsAtEveryGameSpeed()
        {
            Load(new Level());
            (float played, double game) Now() => On(() => (Get<float>(Get<object>(typeof(Stats), "current"), "time"), gameTime.TotalSeconds));
            foreach (float tickTime in new[] { 0.02f, 0.01f })
            {
                On(() => Game.SetTickTime(tickTime));
                var start = Now();
                Frames(300);
                var end = Now();
                // At both tick times, played time over 300 frames must match the game clock within
                // 0.05 s.
                Assert.Equal(end.game - start.game, end.played - start.played, 0.05);
            }
            // The default tick time is restored for later tests.
            On(() => Game.SetTickTime(0.02f));
        }

        [Fact]
        public void QuitButtonEndsGameAndSavesStatsAndSettings()
        {
            RunProgram(true, (program, dir, display) =>
            {
                // close the title screen's message, then click Quit on the top row: tile (31,-1) of the default window
                for (int i = 0; i < 10 && !program.HasExited; i++)
                {
                    // Each try presses Return, moves to the Quit button and nudges one pixel so
                    // the move registers, then clicks. It waits up to a second for the process to
                    // exit, at most ten times.
                    Xdo("keydown Return sleep 0.2 keyup Return sleep 0.5 mousemove 1135 88 mousemove_relative 1 0 sleep 0.3 mousedown 1 sleep 0.3 mouseup 1", display);
                    program.WaitForExit(1000);
                }
                Assert.True(program.HasExited);
                // Quitting must leave both save files in the program's directory.
                Assert.True(File.Exists(Path.Combine(dir, "stats.sav")));
                Assert.True(File.Exists(Path.Combine(dir, "settings.dat")));
            });
        }
    }
}
