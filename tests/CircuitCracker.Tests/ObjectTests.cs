/*
 * Each test builds a small level in code, moves players with held keys, switches chosen wire tiles
 * on or off as sources, and then checks positions, lit wires, disabled objects and physics bodies.
 * The helpers that end in X, Y or Is wrap reads in On, while M, Lit, Gone and Stands read game
 * state directly and must run inside On or Until. Positions are in tile units, so thresholds such
 * as 3.2 or 4.1 separate "still before a tile" from "inside it".
 */
using CircuitCracker.LevelObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using tainicom.Aether.Physics2D.Dynamics;
using Xunit;
using static CircuitCracker.Tests.GameFixture;

namespace CircuitCracker.Tests
{
    [Collection("Game")]
    public class ObjectTests
    {
        // these read state directly: call them inside On/Until lambdas, or through X, Y, Is below
        static Moveable M(int x, int y) => (Moveable)Tile(x, y).obj;
        static bool Lit(int x, int y) => Tile(x, y).signalStrength[0] > 0;
        static bool Gone(int x, int y) => !Tile(x, y).obj.enabled;
        /// <summary>
        /// The physics world is probed at the tile's centre; with no fixture there, the ?. yields
        /// null and the check is false.
        /// </summary>
        static bool Stands<T>(int x, int y) => Game.world.TestPoint(new Vector2(x, y))?.Body.Tag is T;

        static float X(int x, int y) => On(() => M(x, y).position.X);
        static float Y(int x, int y) => On(() => M(x, y).position.Y);
        static bool Is(System.Func<bool> f) => On(f);

        /// <summary>A wire tile that the test turns into a source (as a plate does) or back</summary>
        static void Power(int x, int y, bool on) => On(() => Tile(x, y).source = on);

        /// <summary>
        /// The key is held until the condition holds (or Until gives up, which fails the assert),
        /// then released, and ten frames let the movement settle before the next step.
        /// </summary>
        static void Walk(string key, System.Func<bool> until)
        {
            Xdo("keydown " + key);
            Assert.True(Until(until));
            Xdo("keyup " + key);
            Frames(10);
        }

        [Fact]
        public void DoorOpensOnSignalAndStaysOpenWhileSomethingStandsInIt()
        {
            Load(new Level().Obj(2, 2, 3).Obj(4, 2, 0).Wall(5, 2).Wire(4, 2, 4, 4));
            int State() => Get<int>(Tile(4, 2).obj, "doorState");
            // While the door is unpowered, the player pressing right is stopped before reaching x
            // = 3.2.
            Hold("d", 30);
            Assert.True(X(2, 2) < 3.2f);

            Power(4, 4, true);
            Walk("d", () => M(2, 2).position.X > 4.1f);
            // The signal is removed while the player stands in the doorway, and the door must stay
            // in state 3.
            Power(4, 4, false);
            Frames(20);
            Assert.Equal(3, On(State));

            Walk("a", () => M(2, 2).position.X < 3.2f);
            // Once the player has left, the door returns to state 0 within 30 and blocks again.
            Assert.True(Until(() => State() == 0, 30));
            Hold("d", 30);
            Assert.True(X(2, 2) < 3.2f);
        }

        [Fact]
        public void PlatePowersWhileAPlayerStandsOnItAndGoalCountsThePlayer()
        {
            // The upper player walks onto the plate at (4,2), which feeds the wire ending at
            // (4,3). The lower player walks onto the object at (4,5). The object at (7,10) is
            // never reached, so the score must rise by exactly one.
            Load(new Level().Obj(2, 2, 3).Obj(4, 2, 1).Wall(5, 2).Wire(4, 2, 4, 3).Obj(2, 5, 3).Obj(4, 5, 4).Wall(5, 5).Obj(7, 10, 4));
            int Score() => Get<int>(typeof(LevelObject), "score");
            int score = On(Score);
            Hold("d", 40);
            Assert.True(Is(() => Lit(4, 3)));
            Assert.Equal(score + 1, On(Score));
            // Walking back off the plate must drop the signal at (4,3).
            Hold("a", 40);
            Assert.False(Is(() => Lit(4, 3)));
        }

        [Fact]
        public void PoweredConveyorCarriesWhatStandsOnIt()
        {
            // The three objects along y = 5 share one wire, powered from (7,5).
            Load(new Level().Obj(2, 5, 3).Obj(4, 5, 5, 1).Obj(5, 5, 5, 1).Obj(6, 5, 5, 1).Wire(4, 5, 7, 5));
            Power(7, 5, true);
            // The player only walks far enough to step on; from 3.5 on, no key is held, so
            // reaching x > 6.5 must come from the conveyor.
            Walk("d", () => M(2, 5).position.X > 3.5f);
            Assert.True(Until(() => M(2, 5).position.X > 6.5f, 120));
        }

        [Fact]
        public void SpikesHarmPlayersCratesAndMetalCratesOncePowered()
        {
            // Three rows at y = 2, 5 and 8 each end in a spike object at (4,y) before a wall. In
            // the lower two rows, a second movable stands behind the first. One wire runs along x
            // = 4 through all the spikes.
            var level = new Level().Obj(3, 2, 3).Obj(1, 5, 3).Obj(2, 5, 2).Obj(1, 8, 3).Obj(2, 8, 9).Wire(4, 2, 4, 10);
            foreach (int y in new[] { 2, 5, 8 })
                level.Obj(4, y, 6).Wall(5, y);
            Load(level);
            Hold("d", 60);
            // Unpowered spikes let the front objects move onto them (x > 3.9) without disabling
            // anything.
            Assert.True(X(2, 5) > 3.9f && X(2, 8) > 3.9f);
            Assert.False(Is(() => Gone(3, 2) || Gone(2, 5) || Gone(2, 8)));

            Power(4, 10, true);
            // Powering the wire disables everything already standing on the spikes, while the
            // objects still behind are untouched.
            Assert.True(Until(() => Gone(3, 2) && Gone(2, 5) && Gone(2, 8), 60));
            Assert.False(Is(() => Gone(1, 5) || Gone(1, 8)));
            Hold("d", 30);
            // Holding right afterwards brings the rear objects onto the powered spikes too.
            Assert.True(Until(() => Gone(1, 5) && Gone(1, 8), 60));
        }

        [Fact]
        public void LaserChargesThenHitsNearestSolidDestroyingCratesNotMetalOnesAndPowersDetector()
        {
            // Two lasers at (2,2) and (2,6) are joined by one wire and powered together from
            // (2,4). The top row has a target at (6,2) and a detector at (10,2). The bottom row
            // puts a different object at (6,6) in front of its detector.
            Load(new Level().Obj(2, 2, 7, 1).Obj(6, 2, 2).Obj(10, 2, 8).Wire(10, 2, 10, 3)
                .Obj(2, 6, 7, 1).Obj(6, 6, 9).Obj(10, 6, 8).Wire(10, 6, 10, 7).Wire(2, 2, 2, 6));
            // The laser counts as firing while the laser slot of AudioManager's sound instances is
            // playing.
            bool Loop() => Get<SoundEffectInstance[]>(typeof(AudioManager), "instances")[(int)SoundEffects.laser]?.State == SoundState.Playing;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Power(2, 4, true);
            // The wait ends at the first sign of firing, so the elapsed time measures the
            // charge-up before any hit.
            Assert.True(Until(() => Loop() || Gone(6, 2) || Lit(10, 3)));
            Assert.True(watch.ElapsedMilliseconds > 600);  // 3 x 12 ticks of 20 ms; the game never runs ahead of the clock
            Assert.True(Until(() => Gone(6, 2) && Lit(10, 3), 60));
            Assert.True(Is(Loop));
            // The object at (6,6) survives the beam and shields its detector, so (10,7) stays
            // dark.
            Assert.False(Is(() => Gone(6, 6) || Lit(10, 7)));

            Power(2, 4, false);
            // Removing power must darken the detector within 30 and stop the laser sound.
            Assert.True(Until(() => !Lit(10, 3), 30));
            Assert.False(Is(Loop));
        }

        [Fact]
        public void TeleporterSendsWhatEntersToTheOtherPoweredTeleporters()
        {
            // Three objects at x = 4 share the wire powered from (4,8). A fourth at (8,6) is
            // unwired.
            Load(new Level().Obj(2, 2, 3).Obj(4, 2, 12).Obj(4, 6, 12).Obj(4, 10, 12).Wire(4, 2, 4, 10).Obj(8, 6, 12));
            Power(4, 8, true);
            Frames(5);
            // The walk ends once a player body is found at (4,6).
            Walk("d", () => Stands<Player>(4, 6));
            Assert.True(Until(() => Gone(2, 2), 60));
            // The object that started at (2,2) must then be disabled, with a player body at (4,10)
            // and none at the unpowered (8,6).
            Assert.True(Is(() => Stands<Player>(4, 10) && !Stands<Player>(8, 6)));
        }

        [Fact]
        public void RobotWalksWhilePoweredTurnsHarmsPlayerAndSensorSeesWhatItSees()
        {
            // The robot at (4,4) has two wires: one to (5,4), and one to (4,5) built with the
            // extra argument 1. A wall stands at (8,4) and a player at (7,8). The object at
            // (12,10) sits under a wall and drives the wire to (12,11).
            Load(new Level().Obj(4, 4, 13, 1).Wire(4, 4, 5, 4).Wire(4, 4, 4, 5, 1).Wall(8, 4).Obj(7, 8, 3)
                .Obj(12, 10, 16).Wall(12, 9).Wire(12, 10, 12, 11));
            Frames(5);
            // The sensor is not a source before anything moves.
            Assert.False(Is(() => Tile(12, 10).source));

            Power(5, 4, true);
            Assert.True(Until(() => Tile(12, 10).source, 120));
            // Powered from (5,4), the robot walks until the wall at x = 8 stops it near x = 7, and
            // the sensor turns into a source.
            Assert.InRange(X(4, 4), 6.8f, 7.3f);

            Power(5, 4, false);
            Frames(10);
            Power(4, 5, true);
            Assert.True(Until(() => !Tile(12, 10).source, 30));
            Frames(20);
            // After the signal on the second wire, the robot stays on row 4 and the sensor's
            // source flag clears.
            Assert.InRange(Y(4, 4), 3.9f, 4.1f);

            Power(5, 4, true);
            Assert.True(Until(() => Gone(7, 8), 120));
            // Powering (5,4) again moves the robot down past y = 6.5, and the player at (7,8) is
            // disabled on the way.
            Assert.True(Y(4, 4) > 6.5f);
        }

        [Fact]
        public void PistonPushesOutOnSignalAndBackWithout()
        {
            Load(new Level().Obj(4, 10, 14, 1).Obj(5, 10, 2).Wire(4, 10, 4, 12));
            // The piston head is a separate physics body, so its position is read from that body
            // rather than from the tile.
            float Head() => Get<Body>(Tile(4, 10).obj, "pistonHead").Position.X;
            Power(4, 12, true);
            Assert.True(Until(() => Head() > 4.95f, 120));
            // Extending the head past x = 4.95 pushes the object at (5,10) beyond x = 5.9.
            Assert.True(X(5, 10) > 5.9f);

            Power(4, 12, false);
            Assert.True(Until(() => Head() < 4.05f, 120));
            // Retracting the head does not pull the object back.
            Assert.True(X(5, 10) > 5.9f);
        }

        [Fact]
        public void ResetorSendsMovableInFrontBackToItsStartOnRisingSignalWhenFree()
        {
            // The player at (9,10) and the object at (9,11) are boxed between walls at y = 8 and y
            // = 13. The resetor at (8,12) is fed from (8,14).
            Load(new Level().Wall(9, 8).Obj(9, 10, 3).Obj(9, 11, 2).Wall(9, 13).Obj(8, 12, 18, 1).Wire(8, 12, 8, 14));
            Hold("s", 40);
            Assert.True(Y(9, 11) > 11.9f);
            Power(8, 14, true);
            Frames(20);
            // With the player still pressing down against the object, a rising signal leaves it at
            // y = 12.
            Assert.True(Y(9, 11) > 11.9f);

            Hold("w", 40);
            Assert.True(Y(9, 10) < 9);
            Assert.True(Y(9, 11) > 11.9f);
            // The source is already on, so it is switched off for five frames and on again to give
            // a fresh rising edge once the player has moved away.
            Power(8, 14, false);
            Frames(5);
            Power(8, 14, true);
            // The object returns to exactly its start tile (9,11), not just near it.
            Assert.True(Until(() => M(9, 11).position == new Vector2(9, 11), 30));
        }
    }
}
