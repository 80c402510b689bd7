/*
 * Holds the player's settings and stores them as a fixed run of binary fields in settings.dat
 * beside the program. It also builds a settings screen whose controls write straight into these
 * fields and into the game. LoadSettings must come first, because it keeps the Game that the
 * resolution and fullscreen handlers call. The screen is built on the first Show and afterwards
 * only hidden and shown. Changes reach the file only when SaveSettings is called.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using CircuitCracker.UI;

namespace CircuitCracker
{
    public class Settings
    {
        private static readonly string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.dat");
        private static readonly Point[] resolutions = { new Point(1088, 576), new Point(1280, 720), new Point(1632, 864), new Point(1920, 1080) };
        private static readonly string[] sprintModes = { "Hold to sprint", "Hold to sneak", "Press to toggle" };

        public bool fullscreen;
        public int windowPositionX = 96, windowPositionY = 72;
        public int resolutionWidth = 1088, resolutionHeight = 576;
        public int sprintMode = 1;

        private Game game;
        private VerticalLayout screen;

        public void LoadSettings(Game game)
        {
            this.game = game;
            // Without a file the field defaults stay; the game is kept before this return so the
            // screen still works.
            if (!File.Exists(path))
                return;
            // Fields are read in exactly the order SaveSettings writes them; a file shorter than
            // that ends in EndOfStreamException.
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                fullscreen = reader.ReadBoolean();
                windowPositionX = reader.ReadInt32();
                windowPositionY = reader.ReadInt32();
                resolutionWidth = reader.ReadInt32();
                resolutionHeight = reader.ReadInt32();
                sprintMode = reader.ReadInt32();
            }
        }

        public void SaveSettings()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(fullscreen);
                writer.Write(windowPositionX);
                writer.Write(windowPositionY);
                writer.Write(resolutionWidth);
                writer.Write(resolutionHeight);
                writer.Write(sprintMode);
            }
        }

        public void Show()
        {
            if (screen == null)
                BuildScreen();
            CommonUI.ShowBlocker();
            screen.SetVisible(true);
            // Show pauses the game and Hide sets paused back to false, whatever it was before.
            Game.paused = true;
        }

        private void Hide()
        {
            screen.SetVisible(false);
            CommonUI.HideBlocker();
            Game.paused = false;
        }

        private void BuildScreen()
        {
            string[] resolutionNames = Array.ConvertAll(resolutions, r => r.X + " x " + r.Y);
            // A saved size not in the list gives -1, so the dropdown shows the first entry while
            // the fields keep the saved size until one is picked.
            int resolution = Array.IndexOf(resolutions, new Point(resolutionWidth, resolutionHeight));

            // Game speed maps a slider value s to a tick time of 0.04 - 0.03s, e.g. 2/3 gives
            // 0.02; the speed, debug view and unlock controls act on the game directly and are not
            // among the saved fields.
            screen = new VerticalLayout(5,
                new TextBox("Settings", true).BackgroundColor(Color.Transparent),
                Row("Resolution", new Dropdown(resolutionNames, Math.Max(resolution, 0), SetResolution)),
                Row("Fullscreen", new ToggleButton("On", "Off", fullscreen, SetFullscreen)),
                Row("Sprint mode", new Dropdown(sprintModes, sprintMode, mode => sprintMode = mode)),
                Row("Game speed", new Slider(speed => Game.SetTickTime(0.04f - speed * 0.03f), 200, 2 / 3f)),
                Row("Physics debug view", new ToggleButton("On", "Off", Game.DebugView)),
                Row("Unlock all levels", new ToggleButton("On", "Off", unlock => LevelManager.instance.UnlockAll(unlock))),
                new Button("Close", Hide)).Position(new Point(40, 40));
            screen.SetVisible(false);
        }

        private static HorizontalLayout Row(string label, UIElement control)
        {
            return new HorizontalLayout(5, new TextBox(label).BackgroundColor(Color.Transparent), control);
        }

        private void SetResolution(int i)
        {
            resolutionWidth = resolutions[i].X;
            resolutionHeight = resolutions[i].Y;
            // Both handlers pass the current width, height and fullscreen flag, so changing one
            // keeps the others.
            game.SetWindowResolution(resolutionWidth, resolutionHeight, fullscreen);
        }

        private void SetFullscreen(bool on)
        {
            fullscreen = on;
            game.SetWindowResolution(resolutionWidth, resolutionHeight, fullscreen);
        }
    }
}
