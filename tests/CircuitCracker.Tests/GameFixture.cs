/*
 * Starts one Game on a background thread for a whole xUnit collection and lets tests run code on
 * it. On queues a function for the Driver component to run inside the game's Update and blocks
 * until its result, so tests read and change game state on the game thread. Input goes through
 * xdotool to the real window. RunProgram instead launches a separate copy under Xvfb, and Level
 * writes test maps in the game's binary level layout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using Xunit;

namespace CircuitCracker.Tests
{
    /// <summary>
    /// One game for all tests, started as Program starts it and run on its own thread;
    /// tests hand it actions that run inside its Update, and drive it with xdotool as a player would.
    /// </summary>
    public class GameFixture : IDisposable
    {
        internal static Game game;
        internal static string startTitle;
        internal static string startLevel;
        internal static bool pausedAtStart;
        internal static string startDialog;
        internal static TimeSpan gameTime;
        static readonly BlockingCollection<Action> actions = new BlockingCollection<Action>();
        readonly Thread thread;

        class Driver : GameComponent
        {
            public Driver(Game game) : base(game) { }
            public override void Update(GameTime gameTime)
            {
                GameFixture.gameTime = gameTime.TotalGameTime;
                // Taking at most one action per Update makes each On call cost at least one frame,
                // which Frames and Until count on.
                if (actions.TryTake(out Action action))
                    action();
            }
        }

        public GameFixture()
        {
            // Saved settings and stats are deleted before the game is created, so it finds neither
            // file.
            File.Delete(Path.Combine(AppContext.BaseDirectory, "settings.dat"));
            File.Delete(Path.Combine(AppContext.BaseDirectory, "stats.sav"));
            var started = new TaskCompletionSource<bool>();
            thread = new Thread(() =>
            {
                game = new Game(new string[0]);
                game.Components.Add(new Driver(game));
                // Signalled before Run so the constructor can queue actions; they wait in the
                // collection until Run begins updating.
                started.SetResult(true);
                game.Run();
            });
            thread.Start();
            started.Task.Wait();
            // Read on the Driver's first action, so these record the state the game started in,
            // before any test changes it.
            On(() =>
            {
                startTitle = Get<string>(Get<object>(typeof(CommonUI), "title"), "text");
                startLevel = Get<string>(LevelManager.instance, "currentLevel");
                pausedAtStart = Game.paused;
            });
            // Waits up to 600 frames for the opening dialog; if none shows, startDialog is null.
            Until(() => DialogText() != null, 600);
            startDialog = On(DialogText);
            CloseDialogs();
        }

        public static T On<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>();
            actions.Add(() =>
            {
                // An exception in func is carried into the task, so Result rethrows it on the test
                // thread, wrapped in an AggregateException.
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            if (!done.Task.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("the game stopped updating");
            return done.Task.Result;
        }

        public static void On(Action action) => On(() => { action(); return 0; });

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                On(() => { });
        }

        /// <summary>Runs frames until the condition holds, at most the given number</summary>
        public static bool Until(Func<bool> condition, int frames = 300)
        {
            // The condition is checked once per frame on the game thread; after the given number
            // of frames it returns false rather than throwing.
            for (int i = 0; i < frames; i++)
                if (On(condition))
                    return true;
            return false;
        }

        public static void Xdo(string args, string display = null)
        {
            var info = new ProcessStartInfo("xdotool", args);
            if (display != null)
                info.Environment["DISPLAY"] = display;
            using (var p = Process.Start(info))
                p.WaitForExit();
        }

        /// <summary>
        /// Starts the program from a copy of the test's output folder on a display of its own,
        /// runs the test's part and ends both
        /// </summary>
        public static void RunProgram(bool withLevels, Action<Process, string, string> drive)
        {
            string dir = Path.Combine(Path.GetTempPath(), "circuitcracker-run-" + Environment.ProcessId);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dir, Path.GetRelativePath(AppContext.BaseDirectory, file));
                // && binds tighter than ||, so .level files are skipped only when withLevels is
                // false, while .dat and .sav files are always skipped and the copy starts without
                // saved settings or stats.
                if (file.EndsWith(".level") && !withLevels || file.EndsWith(".dat") || file.EndsWith(".sav"))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Display number 50 plus the process id mod 40, so 50 to 89; e.g. process 1234 gets
            // :84.
            string display = ":" + (50 + Environment.ProcessId % 40);
            using (var xvfb = Process.Start("Xvfb", display + " -screen 0 1280x720x24"))
            {
                Thread.Sleep(1000);
                var info = new ProcessStartInfo("dotnet", Path.Combine(dir, "CircuitCracker.dll"));
                info.Environment["DISPLAY"] = display;
                info.Environment["ALSOFT_DRIVERS"] = "null";
                try
                {
                    using (var program = Process.Start(info))
                    {
                        Thread.Sleep(4000);
                        drive(program, dir, display);
                        // The program is killed if drive left it running, and the finally kills
                        // Xvfb even when drive throws.
                        if (!program.HasExited)
                            program.Kill();
                    }
                }
                finally
                {
                    xvfb.Kill();
                }
            }
        }

        public static Point ScreenPos(Vector2 tile)
        {
            return On(() => LevelRenderer.WorldToScreenPos(tile).ToPoint() + game.Window.Position);
        }

        public static void MoveTo(Point screen)
        {
            // SDL takes in the pointer where it sees relative motion
            Point target = screen - On(() => game.Window.Position);
            // Moves one pixel left of the target and then one pixel right, so the pointer ends
            // there through a relative move; e.g. (500, 300) goes to 499, then 500.
            Xdo($"mousemove {screen.X - 1} {screen.Y} mousemove_relative 1 0");
            // Waits up to 30 frames for the game to report the window-relative target; the result
            // is not checked.
            Until(() => Input.GetMousePosition() == target, 30);
            Frames(2);
        }

        /// <summary>Presses the left button at a screen position and releases it a few frames later, as a player does</summary>
        public static void Click(Point screen)
        {
            MoveTo(screen);
            // Frames between press and release let the game see the button down in one Update and
            // up in a later one.
            Xdo("mousedown 1");
            Frames(3);
            Xdo("mouseup 1");
            Frames(3);
        }

        public static void Click(Vector2 tile) => Click(ScreenPos(tile));

        /// <summary>The screen position of a UI element's centre</summary>
        internal static Point ScreenPos(UIElement element)
        {
            return On(() => Get<Rectangle>(element, "rect").Center + game.Window.Position);
        }

        /// <summary>The pixels of an area of the screen, row by row</summary>
        public static List<Color> Pixels(Rectangle area)
        {
            string shot = Path.Combine(Path.GetTempPath(), "circuitcracker-shot-" + Environment.ProcessId + ".png");
            // Captures the whole X display named by DISPLAY with ImageMagick import, then convert
            // crops it and prints one pixel per text line.
            Process.Start("import", $"-window root {shot}").WaitForExit();
            var info = new ProcessStartInfo("convert", $"{shot} -crop {area.Width}x{area.Height}+{area.X}+{area.Y} -depth 8 txt:-") { RedirectStandardOutput = true };
            var pixels = new List<Color>();
            // The six hex digits after '#' give red, green and blue, e.g. #FF8000 gives (255, 128,
            // 0); the header line starts with '#', so i > 0 skips it along with lines that have no
            // '#'.
            using (var p = Process.Start(info))
                foreach (string line in p.StandardOutput.ReadToEnd().Split('\n'))
                    if (line.IndexOf('#') is int i && i > 0)
                        pixels.Add(new Color(Convert.ToInt32(line.Substring(i + 1, 2), 16), Convert.ToInt32(line.Substring(i + 3, 2), 16), Convert.ToInt32(line.Substring(i + 5, 2), 16)));
            return pixels;
        }

        /// <summary>A field of an object (or of a type, for a static one), whatever its access</summary>
        public static T Get<T>(object obj, string name)
        {
            // Passing a Type reads a static field; the search climbs base types, so private fields
            // of a base class are found.
            Type type = obj as Type ?? obj.GetType();
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                if (field != null)
                    return (T)field.GetValue(obj is Type ? null : obj);
            }
            throw new MissingFieldException(name);
        }

        public static void Hold(string key, int frames)
        {
            Xdo("keydown " + key);
            Frames(frames);
            Xdo("keyup " + key);
            Frames(2);
        }

        /// <summary>The text of the dialog box while it shows</summary>
        public static string DialogText()
        {
            // Reads CommonUI's private static fields, so it has to run on the game thread, as it
            // does inside On.
            var box = Get<UIElement>(typeof(CommonUI), "dialogBox");
            return box.Visible ? Get<string>(Get<object>(typeof(CommonUI), "dialogBoxText"), "text") : null;
        }

        public static void CloseDialogs()
        {
            // Presses Return for two frames at a time while a dialog shows, then waits up to 300
            // frames for the game to unpause.
            while (On(DialogText) != null)
                Hold("Return", 2);
            Until(() => !Game.paused);
        }

        /// <summary>Loads a level built by the test, as the game loads a level file</summary>
        internal static void Load(Level level, string name = "test")
        {
            CloseDialogs();
            string path = level.Write(name);
            On(() => LevelManager.instance.LoadLevel(path, false));
            Frames(2);
        }

        internal static LevelTile Tile(int x, int y) => LevelManager.instance.levelMap[x, y];

        public void Dispose()
        {
            On(() => game.Exit());
            thread.Join(TimeSpan.FromSeconds(10));
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>A level written in the format that LevelManager.GetLevelMap reads</summary>
    internal class Level
    {
        readonly Dictionary<Point, (int wire, int color, int obj, int facing, Gate gate, bool wall, string data)> tiles
            = new Dictionary<Point, (int, int, int, int, Gate, bool, string)>();

        (int wire, int color, int obj, int facing, Gate gate, bool wall, string data) Get(int x, int y)
        {
            return tiles.TryGetValue(new Point(x, y), out var t) ? t : (0, 0, -1, 0, Gate.None, false, null);
        }

        public Level Obj(int x, int y, int id, int facing = 0, int color = 0, string data = null)
        {
            var t = Get(x, y);
            // The object colour goes into bits 12 and up of the tile colour, where
            // LevelTile.GetObjectColor reads it; e.g. color 3 adds 0x3000. Wire, gate and wall are
            // kept.
            tiles[new Point(x, y)] = (t.wire, t.color | color << 12, id, facing, t.gate, t.wall, data);
            return this;
        }

        public Level Wall(int x, int y)
        {
            var t = Get(x, y);
            tiles[new Point(x, y)] = (t.wire, t.color, t.obj, t.facing, t.gate, true, t.data);
            return this;
        }

        /// <summary>Wire bits (bit 0 up, 1 right, 2 down, 3 left) added to a layer of a tile</summary>
        public Level Bits(int x, int y, int layer, int bits, Gate gate = Gate.None)
        {
            var t = Get(x, y);
            // bits is shifted into its layer's nibble and ORed in, e.g. layer 2 with bits 5 adds
            // 0x500; a gate argument of None keeps the tile's existing gate.
            tiles[new Point(x, y)] = (t.wire | bits << layer * 4, t.color, t.obj, t.facing, gate == Gate.None ? t.gate : gate, t.wall, t.data);
            return this;
        }

        /// <summary>A straight wire on one layer from (x0, y0) to (x1, y1)</summary>
        public Level Wire(int x0, int y0, int x1, int y1, int layer = 0)
        {
            int dx = Math.Sign(x1 - x0), dy = Math.Sign(y1 - y0);
            // forward is the direction bit toward the end: 2 right, 8 left, 4 down, 1 up. back
            // turns it around, e.g. 2 gives 8 | 0 = 8 and 8 gives 0 | 2 = 2.
            int forward = dx > 0 ? 2 : dx < 0 ? 8 : dy > 0 ? 4 : 1;
            int back = forward << 2 & 15 | forward >> 2;
            for (int x = x0, y = y0; ; x += dx, y += dy)
            {
                // End tiles get only the bit pointing inward; e.g. Wire(0, 0, 2, 0) gives (0, 0)
                // bit 2, (1, 0) bits 10 and (2, 0) bit 8.
                int bits = (x != x1 || y != y1 ? forward : 0) | (x != x0 || y != y0 ? back : 0);
                Bits(x, y, layer, bits);
                if (x == x1 && y == y1)
                    return this;
            }
        }

        public string Write(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "circuitcracker-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name + ".level");
            using (var file = File.Create(path))
            using (var deflate = new DeflateStream(file, CompressionLevel.Optimal))
            using (var writer = new BinaryWriter(deflate))
                for (int x = 0; x < 32; x++)
                    for (int y = 0; y < 16; y++)
                    {
                        // The whole 32 by 16 grid is written column by column through one deflate
                        // stream, with unset tiles as defaults.
                        var t = Get(x, y);
                        writer.Write((ushort)t.wire);
                        writer.Write((ushort)t.color);
                        writer.Write((sbyte)t.obj);
                        // Flag byte: bit 0 means data follows, bit 1 is wall, gate starts at bit 2
                        // and facing at bit 6; e.g. a wall with facing 1, no data and gate value 0
                        // gives 2 | 64 = 66.
                        writer.Write((byte)((t.data != null ? 1 : 0) | (t.wall ? 2 : 0) | (int)t.gate << 2 | t.facing << 6));
                        if (t.data != null)
                            writer.Write(t.data);
                    }
            return path;
        }
    }
}
