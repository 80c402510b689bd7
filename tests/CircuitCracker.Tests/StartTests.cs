/*
 * Start-up is checked from values the shared fixture recorded at launch (startTitle,
 * pausedAtStart, startLevel, startDialog) and from the live window, plus one run of a separate
 * process where the title screen is missing.
 */
using Microsoft.Xna.Framework;
using Xunit;
using static CircuitCracker.Tests.GameFixture;

namespace CircuitCracker.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void OpensBorderlessWindowWithTitleThenTitleScreen()
        {
            Assert.EndsWith("present:", startTitle);
            Assert.True(pausedAtStart);
            Assert.True(On(() => game.Window.IsBorderless));
            // Window position and size must match the stored settings.
            Assert.Equal(new Point(Game.settings.windowPositionX, Game.settings.windowPositionY), On(() => game.Window.Position));
            Assert.Equal(new Point(Game.settings.resolutionWidth, Game.settings.resolutionHeight), On(() => game.Window.ClientBounds.Size));
            Assert.Equal("title screen", startLevel);
            Assert.Equal("Click on a tile with a green arrow to play!", startDialog);
        }

        [Fact]
        public void MissingTitleScreenShowsErrorAndExits()
        {
            RunProgram(false, (program, dir, display) =>
            {
                // Without the title screen the process stays alive at first, showing an error
                // until Return is pressed.
                Assert.False(program.HasExited);
                for (int i = 0; i < 10 && !program.HasExited; i++)
                {
                    Xdo("keydown Return sleep 0.2 keyup Return", display);
                    program.WaitForExit(1000);
                }
                Assert.True(program.HasExited);
            });
        }
    }
}
