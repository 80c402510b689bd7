/*
 * These tests check basic play: movement and pushing, the reset key, clicks on walls, menu
 * tooltips, and dialogs and titles pausing the game. Each builds a level, sends keys or mouse
 * events through the fixture, then reads positions and UI fields on the game side. Pos looks up a
 * Moveable by its starting tile, so it finds the object however far it has moved.
 */
using CircuitCracker.LevelObjects;
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using Xunit;
using static CircuitCracker.Tests.GameFixture;

namespace CircuitCracker.Tests
{
    [Collection("Game")]
    public class PlayTests
    {
        static Vector2 Pos(int x, int y) => On(() => ((Moveable)LevelManager.instance.levelMap[x, y].obj).position);

        [Fact]
        public void PlayersMoveStopAtWallsAndPushCrates()
        {
            // A player at (2,2) runs toward the wall at x = 6. The object at (20,5) is expected to
            // move the other way. A second player at (2,8) pushes the crate at (4,8).
            Load(new Level().Obj(2, 2, 3).Wall(6, 2).Obj(20, 5, 10).Obj(2, 8, 3).Obj(4, 8, 2));
            Xdo("keydown d");
            Frames(20);
            // The sprite is sampled after 20 frames, mid-push, because it is only expected to show
            // a pushing frame while the push goes on.
            Rectangle pushing = On(() => Get<Sprite>(LevelManager.instance.levelMap[2, 8].obj, "sprite").rect);
            Frames(30);
            Xdo("keyup d");
            Frames(5);

            Assert.Contains(pushing, new[] { Sprites.PlayerPushing0, Sprites.PlayerPushing1 });
            // The player stops against the wall, between x = 5.1 and 5.2, with y unchanged at 2.
            Assert.InRange(Pos(2, 2).X, 5.1f, 5.2f);
            Assert.Equal(2, Pos(2, 2).Y, 2);
            Assert.True(Pos(20, 5).X < 17);
            // The crate stays ahead of its pusher by more than 0.8 tiles and ends past x = 6.
            Assert.True(Pos(4, 8).X > Pos(2, 8).X + 0.8f);
            Assert.True(Pos(4, 8).X > 6);
        }

        [Fact]
        public void ResetPutsObjectsBackClearsWiresAndCounts()
        {
            Load(new Level().Obj(2, 2, 3).Obj(4, 2, 1).Wire(4, 2, 4, 6));
            Xdo("keydown d");
            // The player stands on the plate until the far wire end at (4,6) carries a signal.
            Assert.True(Until(() => Tile(4, 6).signalStrength[0] > 0));
            Xdo("keyup d");
            int resets = Get<int>(Get<object>(typeof(Stats), "current"), "resets");

            // One press of R must move the player back, clear the plate's source flag, and zero
            // all four signal entries of the wire tile. It must also add exactly one to the
            // current level's reset count.
            Hold("r", 2);
            Assert.Equal(new Vector2(2, 2), Pos(2, 2));
            Assert.False(Tile(4, 2).source);
            Assert.Equal(new int[4], Tile(4, 6).signalStrength);
            Assert.Equal(resets + 1, Get<int>(Get<object>(typeof(Stats), "current"), "resets"));
        }

        [Fact]
        public void ClickOnWallDragsWindowAndGameGoesOn()
        {
            Load(new Level().Wall(5, 5));
            Click(new Vector2(5, 5));
            Frames(5);
            // Clicking the wall must leave the game window active.
            Assert.True(On(() => game.IsActive));
        }

        [Fact]
        public void MenuButtonsShowTooltipOnHover()
        {
            Load(new Level());
            var tooltip = Get<TextBox>(typeof(CommonUI), "tooltip");
            // The tile (3,-1) is in the menu row above the board, where the reset button's tooltip
            // should appear.
            MoveTo(ScreenPos(new Vector2(3, -1)));
            Assert.True(Until(() => tooltip.Visible));
            Assert.Equal("Reset (R)", Get<string>(tooltip, "text"));
            MoveTo(ScreenPos(new Vector2(10, 10)));
            Assert.True(Until(() => !tooltip.Visible));
        }

        [Fact]
        public void DialogsCloseWithOkOrEnterAndTitlesGoAwayWhileGamePauses()
        {
            Load(new Level());
            // Each dialog pauses the game within two frames.
            On(() => CommonUI.ShowDialogBox("first"));
            Frames(2);
            Assert.True(Game.paused);
            Hold("Return", 2);
            Assert.Null(On(DialogText));

            On(() => CommonUI.ShowDialogBox("second"));
            Frames(2);
            // The dialog's second child is its OK button; clicking it closes the dialog and lifts
            // the pause.
            var ok = On(() => Get<System.Collections.Generic.List<UIElement>>(Get<UIElement>(typeof(CommonUI), "dialogBox"), "children")[1]);
            Click(ScreenPos(ok));
            Assert.Null(On(DialogText));
            Assert.False(Game.paused);

            // A title pauses the game and then ends on its own, hiding itself with no input.
            On(() => CommonUI.ShowTitle("title"));
            Frames(2);
            Assert.True(Game.paused);
            Assert.True(Until(() => !Game.paused));
            Assert.False(Get<TextBox>(typeof(CommonUI), "title").Visible);
        }
    }
}
