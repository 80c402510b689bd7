/*
 * Keeps a level's wall grid and the physics colliders that stand for it, and builds level objects
 * on tiles from numeric ids. InitTilePlacer must run first: it stores the tile map, sizes the wall
 * grid one cell larger than the level on every side, draws that outer border, clears walls under
 * menu buttons, then replays each tile's stored object and wall flag. Every wall change in this
 * class goes through SetWall, which keeps each wall's neighbour bitmask in step and sets a dirty
 * flag. Update then rebuilds the colliders by merging wall cells into as few rectangles as it
 * finds.
 */
using CircuitCracker.LevelObjects;
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker
{
    internal class TilePlacer : IClickable
    {
        public bool MousePosValid { get; private set; }
        public bool tmpPath;
        public bool wirePreview;
        /// <summary>
        /// Written by SetWall instead of walls while tmpPath is set, indexed by plain tile
        /// coordinates with no border offset.
        /// </summary>
        public int[,] preview;
        /// <summary>
        /// Indexed by tile position plus one so the border ring at -1 and levelSize fits; -1 means
        /// no wall, any value of 0 or more is a wall whose bit i is set when the neighbour in
        /// dirs[i] is also a wall.
        /// </summary>
        public int[,] walls;
        private LevelTile[,] levelMap;
        private Point levelSize;
        private int wallSizeX, wallSizeY;
        private bool wallsDirty;
        /// <summary>
        /// Bodies currently in Game.world for the walls, kept so the next rebuild can remove them.
        /// </summary>
        private readonly System.Collections.Generic.Stack<Body> wallColliders = new System.Collections.Generic.Stack<Body>();

        public void InitTilePlacer(LevelTile[,] levelMap, Point levelSize, LevelButton[] menuItems)
        {
            this.levelMap = levelMap;
            this.levelSize = levelSize;
            wallSizeX = levelSize.X + 2;
            wallSizeY = levelSize.Y + 2;

            walls = new int[wallSizeX, wallSizeY];
            InitWalls();

            //prevent placing wall under UI buttons
            for (int i = 0; i < menuItems.Length; i++) SetWall(menuItems[i].pos, false);

            // Tiles with Wall set pass through SetWall(true), which destroys the tile's object, so
            // such a tile ends up holding only the wall.
            foreach (LevelTile tile in levelMap)
            {
                PlaceObject(tile, tile.ObjId, tile.ObjFacing);
                SetWall(tile.pos, tile.Wall);
            }

            // Builds the colliders at once rather than waiting for the next Update.
            RebuildWallColliders();
        }

        public void OnClick()
        {
            Game.Drag();
        }

        public void ClearObjects()
        {
			// Walls are left as they are; only tile objects go.
			foreach (LevelTile tile in levelMap) tile.DestroyObject();
        }

        public void Update(double time)
        {
            // SetWall only raises the flag, so any number of wall edits between two Update calls
            // cost one rebuild.
            if (wallsDirty) RebuildWallColliders(); //rebuilding walls every frame is too expensive
        }

        /// <summary>
        /// Looks through the placer modes for an Object entry with this id and returns its sprite
        /// rectangle, or Rectangle.Empty when none matches.
        /// </summary>
        public Rectangle GetObjectRect(int id)
        {
            for (int i = 0; i < modes.Length; i++)
                if (modes[i].mode == Mode.Object && modes[i].id == id)
                    return modes[i].sprite;
            return Rectangle.Empty;
        }

        /// <summary>
        /// objId indexes objectTypes, so each listed type needs a constructor taking (LevelTile,
        /// int). Any id outside the table, such as a negative one, leaves the tile untouched and
        /// returns null.
        /// </summary>
        public LevelObjects.LevelObject PlaceObject(LevelTile tile, int objId, int facing)
        {
            if (objId >= 0 && objId < objectTypes.Length)
            {
                tile.ObjId = objId;
                tile.ObjFacing = facing;
                return tile.obj = (LevelObject)System.Activator.CreateInstance(objectTypes[objId], tile, objId);
            }
            else return null;
        }

        /// <summary>
        /// For Object entries the id is an index into objectTypes, which is why this list can run
        /// in a different order; for example MetalCrate uses 9 and Teleporter 12. Wire ids 0 to 3
        /// follow the order of dirs.
        /// </summary>
        private readonly PlacerMode[] modes =
        {
            new PlacerMode(Mode.Wire, Sprites.None, 0, false), //WireUp
            new PlacerMode(Mode.Wire, Sprites.None, 1, false), //WireRight
            new PlacerMode(Mode.Wire, Sprites.None, 2, false), //WireDown
            new PlacerMode(Mode.Wire, Sprites.None, 3, false), //WireLeft
            new PlacerMode(Mode.Gate, Sprites.Not, 1, true), //Not gate
            new PlacerMode(Mode.Gate, Sprites.And, 2, true), //And gate
            new PlacerMode(Mode.Gate, Sprites.Or, 3, true), //Or gate
            new PlacerMode(Mode.Gate, Sprites.Xor, 4, true), //Xor gate
            new PlacerMode(Mode.Gate, Sprites.Toggle, 5, true), //Toggle gate
            new PlacerMode(Mode.Wall, Sprites.Wall5, 0), //Wall
            new PlacerMode(Mode.Object, Sprites.Door0, 0, true), //Door
            new PlacerMode(Mode.Object, Sprites.PlateActive, 1), //Plate
            new PlacerMode(Mode.Object, Sprites.CrateNormal, 2), //Crate
            new PlacerMode(Mode.Object, Sprites.CrateMetal, 9), //MetalCrate
            new PlacerMode(Mode.Object, Sprites.PlayerWalking0, 3, true), //Player
            new PlacerMode(Mode.Object, Sprites.PlayerWalking0, 10, true, null, true), //InversePlayer
            new PlacerMode(Mode.Object, Sprites.Goal, 4), //Goal
            new PlacerMode(Mode.Object, Sprites.Conveyor, 5, true), //Conveyor
            new PlacerMode(Mode.Object, Sprites.SpikeActive, 6), //Spike
            new PlacerMode(Mode.Object, Sprites.Laser3, 7, true), //Laser
            new PlacerMode(Mode.Object, Sprites.DetectorActive, 8), //Detector
            new PlacerMode(Mode.Object, Sprites.TeleporterActive, 12), //Teleporter
            new PlacerMode(Mode.Object, Sprites.Robot, 13, true, Sprites.RobotDecal), //Robot
            new PlacerMode(Mode.Object, Sprites.RobotSensor, 16, true, Sprites.RobotSensorDecal), //RobotSensor
            new PlacerMode(Mode.Object, Sprites.PistonBody, 14, true), //Piston
            new PlacerMode(Mode.Object, Sprites.WinblockActive, 11), //WinBlock
            new PlacerMode(Mode.Object, Sprites.LevelLinkUnlocked, 15), //LevelLink
            new PlacerMode(Mode.Object, Sprites.MessageBox, 17), //MessageBox
            new PlacerMode(Mode.Object, Sprites.Reseter, 18, true), //Reseter
        };

        /// <summary>
        /// The array index is the id stored in LevelTile.ObjId, so moving an entry changes which
        /// type a stored id builds.
        /// </summary>
        public static readonly System.Type[] objectTypes = {
            typeof(Door),
            typeof(Plate),
            typeof(Crate),
            typeof(Player),
            typeof(Goal),
            typeof(Conveyor),
            typeof(Spike),
            typeof(Laser),
            typeof(Detector),
            typeof(MetalCrate),
            typeof(InversePlayer),
            typeof(WinBlock),
            typeof(Teleporter),
            typeof(Robot),
            typeof(Piston),
            typeof(LevelLink),
            typeof(RobotSensor),
            typeof(MessageBox),
            typeof(Resetor),
        };

        private void RebuildWallColliders()
        {
            // Old bodies must leave the world first, or each rebuild would add a second set of
            // walls.
            foreach (Body body in wallColliders)
                Game.world.Remove(body);
            wallColliders.Clear();

            //Generate blocks using a greedy algorithm (https://stackoverflow.com/a/31490366)
            // Construct grid of guiding bits holding whether block at given position is connected or not
            bool[] grid = new bool[wallSizeX * wallSizeY];
            // Cells are flattened row by row, so cell (x, y) sits at index y * wallSizeX + x and
            // one row down is + wallSizeX.
            int t = 0;

            for (int y = 0; y < wallSizeY; ++y)
                for (int x = 0; x < wallSizeX; ++x)
                    grid[t++] = walls[x, y] >= 0;

            // The gready algorithm
            int i = 0; //grid index
            for (int y = 0; y < wallSizeY; ++y)
                for (int x = 0; x < wallSizeX;)
                {
                    // A set cell starts a new rectangle: it grows right across the row, then down
                    // while each cell under the whole run is still a wall.
                    if (grid[i])
                    {
                        // Compute the width of the current run
                        int width = 1;
                        while (grid[i + width] && x + width < wallSizeX) ++width;

                        // Check how far down can we go using this run
                        bool done = false;
                        int height;
                        for (height = 1; y + height < wallSizeY; ++height)
                        {
                            for (t = 0; t < width; ++t) if (!grid[i + t + height * wallSizeX])
                                {
                                    done = true;
                                    break;
                                }
                            if (done) break;
                        }

                        // Split Halves
                        Vector2 point = new Vector2(x + width / 2f - 1.5f, y + height / 2f - 1.5f);
                        Body wallBody = Game.world.CreateRectangle(width, height, 1, point);
                        // Marks each wall body as belonging to this placer.
                        wallBody.Tag = this;
                        wallColliders.Push(wallBody);

                        // Remove the generated quad from the grid
                        for (int dy = 0; dy < height; dy++) for (t = 0; t < width; t++)
                                grid[i + t + dy * wallSizeX] = false;

                        // Increment x and grid pointer by quad's width
                        x += width;
                        i += width;
                    }
                    else
                    {
                        ++x;
                        ++i;
                    }
                }

            wallsDirty = false;
        }

        /// <summary>
        /// Index 0 is up, 1 right, 2 down and 3 left; the same index is the bit number in a wall
        /// mask.
        /// </summary>
        private readonly Point[] dirs = { new Point(0, -1), new Point(1, 0), new Point(0, 1), new Point(-1, 0) };
        /// <summary>
        /// oppDirs[i] is the index of the direction opposite dirs[i], used to set the matching bit
        /// on the neighbour.
        /// </summary>
        private readonly int[] oppDirs = { 2, 3, 0, 1 };

        private void InitWalls()
        {
            //Reset walls to default
            for (int x = 0; x < wallSizeX; x++) for (int y = 0; y < wallSizeY; y++) walls[x, y] = -1;
            // Corners (-1, -1) and levelSize are wall indices 0 and size + 1, so the outline
            // covers the outer ring of walls.
            BuildRectangle(new Point(-1, -1), new Point(levelSize.X, levelSize.Y)); //Outside border
        }

        private void BuildRectangleFilled(Point a, Point b)
        {
            // Sorts the corners so the loops run from low to high whichever way round a and b are
            // given; both ends are included.
            Point c = new Point(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y));
            Point d = new Point(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y));
            for (int x = c.X; x <= d.X; x++)
            {
                for (int y = c.Y; y <= d.Y; y++)
                {
                    SetWall(new Point(x, y), true);
                }
            }
        }

        private void BuildRectangle(Point a, Point b)
        {
            // Two equal corners would leave both walks empty, so the single cell is set on its
            // own.
            if (a == b)
                SetWall(a, true);
            else
            {
                // Each walk goes along x and then along y and stops short of its target, so the
                // two calls trace opposite halves of the outline. For (-1, -1) to (3, 2) the first
                // sets the top row and right side, the second the bottom row and left side.
                ConnectWithWalls(a, b);
                ConnectWithWalls(b, a);
            }
        }

        /// <summary>
        /// Moves a toward b along x first, then along y, setting a wall on every cell it leaves; b
        /// itself is not set.
        /// </summary>
        private void ConnectWithWalls(Point a, Point b)
        {
            while (a.X < b.X)
            {
                SetWall(a, true);
                a.X++;
            }
            while (a.X > b.X)
            {
                SetWall(a, true);
                a.X--;
            }
            while (a.Y < b.Y)
            {
                SetWall(a, true);
                a.Y++;
            }
            while (a.Y > b.Y)
            {
                SetWall(a, true);
                a.Y--;
            }
        }

        /// <summary>
        /// pos is in tile coordinates and may range from -1 to levelSize on each axis, since walls
        /// is shifted by one.
        /// </summary>
        public void SetWall(Point pos, bool setToWall)
        {
            if (tmpPath)
            {
                preview[pos.X, pos.Y] = 1;
            }
            else
            {
                // Returns when the cell already has the asked state, which keeps the neighbour
                // masks from being changed twice and avoids a needless rebuild.
                if (!setToWall && walls[pos.X + 1, pos.Y + 1] == -1 || setToWall && walls[pos.X + 1, pos.Y + 1] >= 0) return;

                //update walls
                int val = setToWall ? 0 : -1;
                // Adding a wall at tile (2, 2) beside a wall at (3, 2): i = 1 sets bit 2 in the
                // new value and bit 8 (1 << 3) in the neighbour. Removing only clears the
                // neighbour's bit, since the cell itself becomes -1.
                for (int i = 0; i < 4; i++)
                {
                    int dx = pos.X + 1 + dirs[i].X;
                    int dy = pos.Y + 1 + dirs[i].Y;
                    // Border cells sit at the edge of the array, so their neighbours can fall
                    // outside it.
                    if (dx >= 0 && dx < wallSizeX && dy >= 0 && dy < wallSizeY && walls[dx, dy] >= 0)
                    {
                        if (setToWall)
                        {
                            val |= 1 << i;
                            walls[dx, dy] |= 1 << oppDirs[i];
                        }
                        else walls[dx, dy] &= ~(1 << oppDirs[i]);
                    }
                }
                walls[pos.X + 1, pos.Y + 1] = val;

                // Border cells have no LevelTile, so only positions inside the level touch the
                // tile map; adding or removing a wall both destroy the tile's object.
                if (pos.X >= 0 && pos.X < levelSize.X && pos.Y >= 0 && pos.Y < levelSize.Y)
                {
                    LevelTile tile = levelMap[pos.X, pos.Y];
                    tile.DestroyObject();
                    tile.Wall = setToWall;
                }

                wallsDirty = true;
            }
        }
    }
}
