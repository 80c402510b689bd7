/*
 * Runs the game: it sets up a borderless window, loads textures, fonts, shaders and audio, and
 * builds the renderer and level manager that the rest of the game works through. Each frame,
 * Update routes mouse hover and click events to physics bodies whose Tag implements IHoverable or
 * IClickable, updates the UI, and, while not paused, advances physics, wire logic and level
 * objects in fixed-size ticks. Draw layers the level, optional physics debug data, the UI and
 * overlays. Static members let other code pause, quit, drag the window or change the tick length,
 * and Sprites holds named regions of the sprite sheet.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using tainicom.Aether.Physics2D.Diagnostics;
using tainicom.Aether.Physics2D.Dynamics;
using CircuitCracker.LevelObjects;
using CircuitCracker.UI;
using System.IO;

namespace CircuitCracker
{
    public class Game : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Length of one fixed simulation tick in seconds; Update runs as many whole ticks as the
        /// time built up since the last one allows.
        /// </summary>
        static float tickTime = 0.02f;
        static bool debugView;
        /// <summary>
        /// Starts true, so no physics or object updates run until other code clears it.
        /// </summary>
        public static bool paused = true;
        /// <summary>
        /// Shared physics world with zero gravity; bodies only move when something pushes them.
        /// </summary>
        public static readonly World world = new World(Vector2.Zero);
        public static Settings settings = new Settings();
        public static AudioManager audioManager;

        DebugView view;
        Texture2D sprites;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Fixture under the mouse on the previous frame, kept so enter and exit events fire only
        /// when the hovered object changes.
        /// </summary>
        Fixture lastFixture;
        LevelRenderer levelRenderer;
        LevelManager levelManager;
        WireLogic wireLogic;
        TilePlacer tilePlacer;
        string[] args;
        float timeSinceLastTick = 0;

        public static void DebugView(bool active) => debugView = active;

        public static void SetTickTime(float seconds) => tickTime = seconds;

        /// <summary>
        /// Set by Quit and read at the start of the next Update, which then calls Exit from inside
        /// the game loop.
        /// </summary>
        static bool exit;
        public static void Quit() => exit = true;


        const int WM_NCLBUTTONDOWN = 0xA1;
        const int HT_CAPTION = 0x2;

        [DllImportAttribute("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ReleaseCapture();
        [DllImportAttribute("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd,
                         int Msg, int wParam, int lParam);

        /// <summary>
        /// Kept static so the static Drag method can reach the window without a Game instance.
        /// </summary>
        static IntPtr windowHandle;

        public Game(string[] args)
        {
            // Settings are loaded before the graphics manager exists; the window and resolution
            // values are only applied later, in LoadContent.
            settings.LoadSettings(this);
            windowHandle = Window.Handle;
            Content.RootDirectory = "Content";
            graphics = new GraphicsDeviceManager(this);
            Window.IsBorderless = true;
            IsMouseVisible = true;
            wireLogic = new WireLogic();
            tilePlacer = new TilePlacer();
            view = new DebugView(world);
            this.args = args;
            // Saves stats and settings when the game closes.
            Exiting += OnExit;
        }

        /// <summary>
        /// Fullscreen always uses the display's current mode, so the given width and height apply
        /// only to windowed mode. Asking for fullscreen while already fullscreen changes nothing
        /// here and only resizes the renderer.
        /// </summary>
        public void SetWindowResolution(int width, int height, bool fullscreen)
        {
            if (fullscreen && !graphics.IsFullScreen)
            {
                graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                graphics.IsFullScreen = fullscreen;
                graphics.ApplyChanges();
            }
            else if(!fullscreen)
            {
                graphics.PreferredBackBufferWidth = width;
                graphics.PreferredBackBufferHeight = height;
                graphics.IsFullScreen = fullscreen;
                graphics.ApplyChanges();
            }
            // LoadContent calls this method before it creates levelRenderer, so on that first call
            // the null check skips the resize.
            levelRenderer?.Resize(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            if (!Window.IsBorderless)
                Window.IsBorderless = true;
        }

        /// <summary>
        /// (This game uses no decoration) Try to drag the window
        /// </summary>
        public static void Drag()
        {
            if (!settings.fullscreen)
            {
                // Releasing the capture and sending a non-client left-button-down with HT_CAPTION
                // makes Windows treat the click as one on a title bar, so the window starts moving
                // with the mouse. Fullscreen skips this.
                ReleaseCapture();
                SendMessage(windowHandle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }

        void OnExit(object sender, EventArgs e)
        {
            Stats.SaveStats();
            settings.SaveSettings();
        }

        /// <summary>
        /// Stores the window position in settings so it can be restored on the next start.
        /// </summary>
        void OnWindowChanged(object sender, EventArgs e)
        {
            settings.windowPositionX = Window.Position.X;
            settings.windowPositionY = Window.Position.Y;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            Window.ClientSizeChanged += OnWindowChanged;
            // The window position is restored before the resolution is applied, and the handler is
            // hooked before either change.
            Window.Position = new Point(settings.windowPositionX, settings.windowPositionY);
            SetWindowResolution(settings.resolutionWidth, settings.resolutionHeight, settings.fullscreen);
            view.LoadContent(graphics.GraphicsDevice, Content, null);
            sprites = Content.Load<Texture2D>("sprites16x16");
            TextBox.fontSmall = Content.Load<SpriteFont>("font");
            TextBox.fontBig = Content.Load<SpriteFont>("fontBig");
            // The array goes to LevelRenderer by position. Slot 0 is null, and reordering entries
            // would change which effect each index selects.
            Effect[] effects = new Effect[]
            {
                null,
                Content.Load<Effect>("inverse"),
                Content.Load<Effect>("dissolve"),
                Content.Load<Effect>("materialize"),
                Content.Load<Effect>("teleport"),
                Content.Load<Effect>("ants"),
                Content.Load<Effect>("curve"),
                Content.Load<Effect>("circleSegment"),
            };
            audioManager = new AudioManager(Content);

            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            levelRenderer = new LevelRenderer(GraphicsDevice, spriteBatch, sprites, tilePlacer, effects);
            levelManager = new LevelManager(wireLogic, tilePlacer, levelRenderer);

            string presenter;
            // Picks one of two credit orders for the title text with equal odds.
            if (Utilities.RandomInt(0, 2) == 1)
                presenter = "Alex Brandt &\nJonas Keller\npresent:";
            else
                presenter = "Jonas Keller &\nAlex Brandt\npresent:";
            CommonUI.Init();
            CommonUI.ShowTitle(presenter);

            // Stats are loaded here, and OnExit saves them when the game closes.
            Stats.LoadStats();

            string levelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Levels", "title screen.level");
            // Without the title level there is nothing to show, so the dialog's callback exits the
            // game.
            if (File.Exists(levelPath))
                levelManager.LoadLevel(levelPath, false);
            else
                CommonUI.ShowDialogBox("[ERROR] Could not find required file:\n" + levelPath, Exit);
        }

        protected override void UnloadContent()
        {
            Content.Unload();
        }

        protected override void Update(GameTime gameTime)
        {
            // Exit is requested here rather than inside Quit, so the request is handled during the
            // game loop.
            if (exit)
                Exit();
            // While the window is unfocused, input, UI, the simulation and base.Update are all
            // skipped, so the game waits for focus.
            if (this.IsActive)
            {
                float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
                Input.Update();
                if (Input.GetButtonDown(Keys.R) || Input.GetButtonDown(Buttons.Y))
                    levelManager.ResetLevel();

                // hovering
                if (!tilePlacer.MousePosValid && !UIElement.IsMouseOverUI())
                {
                    Fixture mouseFixture = world.TestPoint(LevelRenderer.MousePos());
                    // mouse moved over a different object
                    if (mouseFixture != lastFixture)
                    {
                        // Exit goes to the previously hovered object before enter goes to the new
                        // one, so the two never overlap.
                        if (lastFixture != null && lastFixture.Body.Tag is IHoverable oo)
                            oo.OnMouseExit();
                        if (mouseFixture != null && mouseFixture.Body.Tag is IHoverable o)
                            o.OnMouseEnter();
                    }
                    lastFixture = mouseFixture;

                    // A click reaches only the body under the mouse, and only if its Tag
                    // implements IClickable.
                    if (Input.GetButtonDown(MouseButton.Left) && mouseFixture != null
                        && mouseFixture.Body.Tag is IClickable c)
                        c.OnClick();
                }
                else if (lastFixture != null)
                {
                    // When the mouse moves over UI or a valid tile, the hovered object gets an
                    // exit event. lastFixture is cleared only when that object is hoverable.
                    if (lastFixture.Body.Tag is IHoverable o)
                    {
                        o.OnMouseExit();
                        lastFixture = null;
                    }
                }
                UIElement.UpdateAll(delta);
                CommonUI.Update(delta);

                tilePlacer.Update(gameTime.TotalGameTime.TotalSeconds);
                if (!paused)
                {
                    // Runs once per frame, outside the fixed-tick loop.
                    Moveable.Update();

                    timeSinceLastTick += delta;
                    // Leftover time carries over between frames. For example, with tickTime 0.02
                    // and a 0.05-second frame, two ticks run and 0.01 is kept for the next frame.
                    while (timeSinceLastTick >= tickTime)
                    {
                        timeSinceLastTick -= tickTime;

                        // Play time grows by exactly one tick length for each tick that runs.
                        Stats.AddTime(tickTime);
                        world.Step(delta);
                        // Within a tick, physics runs first, then wires, then level objects, so
                        // the later steps see positions after the step.
                        wireLogic.UpdateWires();
                        levelManager.UpdateObjects();
                    }
                }
                base.Update(gameTime);
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // Layers are drawn back to front: walls, sprites, wires, the debug overlay, UI, then
            // overlays. Later calls appear on top of earlier ones.
            GraphicsDevice.Clear(Color.Black);

            levelRenderer.DrawWalls();
            levelRenderer.DrawSprites();
            levelRenderer.DrawWires();

            if (debugView)
                view.RenderDebugData(ref LevelRenderer.debugProjection);

            UIElement.RenderAll(spriteBatch, sprites, GraphicsDevice.Viewport.Bounds);

            levelRenderer.DrawOverlays(gameTime.TotalGameTime.TotalSeconds);
            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// Named rectangles (x, y, width, height) marking regions of a texture atlas. Most are 32 by 32
    /// and sit on a 32-pixel grid.
    /// </summary>
    class Sprites
    {
        /// <summary>
        /// The empty rectangle, for when no sprite region applies.
        /// </summary>
        public static readonly Rectangle None = Rectangle.Empty;
        public static readonly Rectangle
            Wall0 = new Rectangle(0, 64, 32, 32),
            Wall1 = new Rectangle(32, 64, 32, 32),
            Wall2 = new Rectangle(64, 64, 32, 32),
            Wall3 = new Rectangle(96, 64, 32, 32),
            Wall4 = new Rectangle(128, 64, 32, 32),
            Wall5 = new Rectangle(160, 64, 32, 32),
            Floor = new Rectangle(0, 96, 32, 32),
            Wire0 = new Rectangle(0, 32, 32, 32),
            Wire1 = new Rectangle(32, 32, 32, 32),
            Wire2 = new Rectangle(64, 32, 32, 32),
            Wire3 = new Rectangle(96, 32, 32, 32),
            Wire4 = new Rectangle(128, 32, 32, 32),
            Wire5 = new Rectangle(160, 32, 32, 32);
        public static readonly Rectangle
            Not = new Rectangle(192, 32, 32, 32),
            And = new Rectangle(192, 64, 32, 32),
            Or = new Rectangle(224, 32, 32, 32),
            Xor = new Rectangle(224, 64, 32, 32),
            Toggle = new Rectangle(224, 96, 32, 32);
        public static readonly Rectangle
            Box = new Rectangle(64, 224, 32, 32),
            HalfBox = new Rectangle(80, 240, 16, 16),
            SelectBorder = new Rectangle(96, 224, 32, 32);
        /// <summary>
        /// The door frames run right to left across the sheet as the number goes up.
        /// </summary>
        public static readonly Rectangle
            Door0 = new Rectangle(192, 96, 32, 32),
            Door1 = new Rectangle(160, 96, 32, 32),
            Door2 = new Rectangle(128, 96, 32, 32),
            Door3 = new Rectangle(96, 96, 32, 32),
            PlateActive = new Rectangle(64, 96, 32, 32),
            PlateInactive = new Rectangle(32, 96, 32, 32);
        /// <summary>
        /// Frames with a number suffix share a row and sit next to each other, so the sequence can
        /// be stepped by index.
        /// </summary>
        public static readonly Rectangle
            CrateNormal = new Rectangle(0, 128, 32, 32),
            CrateMetal = new Rectangle(32, 128, 32, 32),
            PlayerWalking0 = new Rectangle(64, 160, 32, 32),
            PlayerWalking1 = new Rectangle(96, 160, 32, 32),
            PlayerPushing0 = new Rectangle(128, 160, 32, 32),
            PlayerPushing1 = new Rectangle(160, 160, 32, 32),
            Reseter = new Rectangle(128, 224, 32, 32),
            ReseterArrow = new Rectangle(160, 224, 32, 32),
            Goal = new Rectangle(64, 192, 32, 32),
            Conveyor = new Rectangle(32, 160, 32, 32),
            SpikeActive = new Rectangle(96, 192, 32, 32),
            SpikeInactive = new Rectangle(128, 192, 32, 32),
            Laser0 = new Rectangle(64, 128, 32, 32),
            Laser1 = new Rectangle(96, 128, 32, 32),
            Laser2 = new Rectangle(128, 128, 32, 32),
            Laser3 = new Rectangle(160, 128, 32, 32),
            DetectorActive = new Rectangle(224, 128, 32, 32),
            DetectorInactive = new Rectangle(192, 128, 32, 32),
            WinblockActive = new Rectangle(64, 0, 32, 32),
            WinblockInactive = new Rectangle(32, 0, 32, 32),
            TeleporterActive = new Rectangle(160, 192, 32, 32),
            TeleporterInactive = new Rectangle(192, 192, 32, 32),
            Robot = new Rectangle(192, 160, 32, 32),
            RobotDecal = new Rectangle(224, 160, 32, 32),
            RobotBase = new Rectangle(224, 192, 32, 32),
            RobotSensor = new Rectangle(192, 224, 32, 32),
            RobotSensorDecal = new Rectangle(224, 224, 32, 32),
            PistonBody = new Rectangle(0, 192, 32, 32),
            PistonHead = new Rectangle(0, 160, 32, 32),
            LevelLinkLocked = new Rectangle(96, 0, 32, 32),
            LevelLinkUnlocked = new Rectangle(128, 0, 32, 32),
            LevelLinkComplete = new Rectangle(160, 0, 32, 32);
        /// <summary>
        /// Regions used for the exit, back, reset and options icons.
        /// </summary>
        public static readonly Rectangle
            Exit = new Rectangle(192, 0, 32, 32),
            Back = new Rectangle(224, 0, 32, 32),
            Reset = new Rectangle(0, 224, 32, 32),
            Options = new Rectangle(32, 224, 32, 32);

        /// <summary>
        /// The top-left cell of the sheet.
        /// </summary>
        public static readonly Rectangle MessageBox = new Rectangle(0, 0, 32, 32);
    }
}
