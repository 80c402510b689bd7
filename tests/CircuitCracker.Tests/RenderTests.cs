/*
 * These tests read screen pixels around tile positions to check what the game draws. A square of
 * side 2·size+1 is taken around a tile's screen point. Both tests sample repeatedly, because a
 * drawn frame reaches the screen a few frames late.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using static CircuitCracker.Tests.GameFixture;

namespace CircuitCracker.Tests
{
    [Collection("Game")]
    public class RenderTests
    {
        /// <summary>
        /// With size 0 the rectangle is the single pixel at the tile's screen point; with size 20
        /// it is 41×41.
        /// </summary>
        static Rectangle Around(Vector2 tile, int size) => new Rectangle(ScreenPos(tile) - new Point(size), new Point(2 * size + 1));

        [Fact]
        public void InversePlayerIsDrawnWithColoursInverted()
        {
            Load(new Level().Obj(5, 5, 3).Obj(8, 5, 10));
            Color player = default, inverse = default;
            // Sampling repeats, up to ten times, until the two pixels differ, since both may still
            // show background at first.
            for (int i = 0; i < 10 && player == inverse; i++)
            {
                Frames(3);
                player = Pixels(Around(new Vector2(5, 5), 0))[0];
                inverse = Pixels(Around(new Vector2(8, 5), 0))[0];
            }
            // Only RGB is compared: each channel of the object at (8,5) must be 255 minus that of
            // the player, e.g. 40,200,90 gives 215,55,165.
            Assert.Equal(new Color(255 - player.R, 255 - player.G, 255 - player.B), inverse);
        }

        [Fact]
        public void DebugViewDrawsPhysicsShapes()
        {
            Load(new Level().Wall(10, 5).Obj(5, 5, 2));
            Frames(3);
            var off = Pixels(Around(new Vector2(10, 5), 20));
            On(() => Game.DebugView(true));
            // the screen shows a frame a little after it is drawn
            bool drawn = false;
            for (int i = 0; i < 10 && !drawn; i++)
            {
                Frames(3);
                drawn = !Pixels(Around(new Vector2(10, 5), 20)).SequenceEqual(off);
            }
            // Debug drawing is switched off before the assert, so a failure does not leave it on
            // for later tests.
            On(() => Game.DebugView(false));
            Assert.True(drawn);
        }
    }
}
