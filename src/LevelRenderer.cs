/*
 * Draws the level board with SpriteBatch: walls, wires, gates, a thumbnail snapshot and per-shader
 * lists of free sprites. Resize builds one static transform that maps world units, where whole
 * numbers are tile centres, into a 17:9 letterboxed area of the screen. Every draw call, MousePos
 * and WorldToScreenPos share that transform. Sprites register themselves through the static
 * AddSprite, so a LevelRenderer must be constructed first to create the lists and effects.
 * InitLevelRenderer must supply the map and its size before DrawWires or DrawWalls run.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker
{
    class LevelRenderer
    {
        /// <summary>
        /// Converts a facing counted in quarter turns to radians, e.g. facing 3 gives 3π/2.
        /// </summary>
        private const float facing2rad = MathHelper.PiOver2;

        /// <summary>
        /// The first eight entries are lit wire colours and the next eight are their dim,
        /// half-transparent counterparts. DrawWires picks an index from 0 to 7 and adds 8 when the
        /// segment carries no signal.
        /// </summary>
        public static readonly Color[] colors = new Color[]
        {
            new Color(16, 161, 255),    // blue
            new Color(39, 190, 40),     // green
            new Color(247, 221, 61),    // yellow
            new Color(255, 163, 37),    // orange
            new Color(255, 42, 42),     // red
            new Color(255, 138, 188),   // pink
            new Color(24, 228, 200),    // turqoise
            new Color(150, 130, 255),   // purple

            new Color(6, 64, 100, 127), // off-blue
            new Color(15, 75, 15, 127), // off-green
            new Color(96, 86, 24, 127), // off-yellow
            new Color(100, 64, 15, 127), // off-orange
            new Color(100, 16, 16, 127), // off-red
            new Color(100, 54, 74, 127), // off-pink
            new Color(10, 69, 59, 127), // off-turqoise
            new Color(50, 30, 80, 127), // off-purple
        };

        /// <summary>
        /// A Y-flipped projection scaled by the fraction of the viewport that the letterboxed board
        /// fills, rebuilt on every Resize for the debug drawer.
        /// </summary>
        public static Matrix debugProjection;
        /// <summary>
        /// Static so MousePos and WorldToScreenPos can use the current board mapping without an
        /// instance; it changes on every Resize, including briefly inside RenderThumbnail.
        /// </summary>
        private static Matrix transform;
        private static Matrix inverseTransform;

        /// <summary>
        /// One list per effect, indexed by ShaderId, holding sprites with a SortOrder of .5 or
        /// more; overlaySprites holds those below .5.
        /// </summary>
        private static List<Sprite>[] sprites;
        private static List<Sprite>[] overlaySprites;

        private static Effect[] effects;

        /// <summary>
        /// Centre of a 32-pixel source cell, so tiles and sprites are drawn centred on their world
        /// position and rotate about that centre.
        /// </summary>
        private readonly Vector2 origin = new Vector2(16, 16);
        /// <summary>
        /// Indexed by a 4-bit neighbour mask; X picks the sprite in wallRects or wireRects and Y is
        /// the rotation. One bit gives sprite 1, two adjacent bits sprite 2, two opposite bits
        /// sprite 3, three bits sprite 4 and all four sprite 5, each turned in quarter steps, e.g.
        /// mask 6 is sprite 2 turned π/2. Entry 16 is an extra case used for negative walls and the
        /// crossed wire.
        /// </summary>
        private readonly Vector2[] wireWallToSprite = new Vector2[]
        {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(1, facing2rad),
            new Vector2(2, 0),
            new Vector2(1, facing2rad * 2),
            new Vector2(3, 0),
            new Vector2(2, facing2rad),
            new Vector2(4, 0),
            new Vector2(1, facing2rad * 3),
            new Vector2(2, facing2rad * 3),
            new Vector2(3, facing2rad * 3),
            new Vector2(4, facing2rad * 3),
            new Vector2(2, facing2rad * 2),
            new Vector2(4, facing2rad * 2),
            new Vector2(4, facing2rad),
            new Vector2(5, 0),
            new Vector2(6, facing2rad * 3),
        };
        /// <summary>
        /// Order must match the X values in wireWallToSprite, so index 6 is the floor chosen by
        /// entry 16.
        /// </summary>
        private readonly Rectangle[] wallRects = new Rectangle[]
        {
            Sprites.Wall5,
            Sprites.Wall0,
            Sprites.Wall1,
            Sprites.Wall2,
            Sprites.Wall3,
            Sprites.Wall4,
            Sprites.Floor,
        };
        /// <summary>
        /// Index 0 comes only from mask 0, which DrawWires never draws.
        /// </summary>
        private readonly Rectangle[] wireRects = new Rectangle[]
        {
            Sprites.None,
            Sprites.Wire0,
            Sprites.Wire1,
            Sprites.Wire2,
            Sprites.Wire3,
            Sprites.Wire4,
            Sprites.Wire5,
        };
        /// <summary>
        /// Indexed directly by (int)tile.Gate; DrawWires draws only values above 0.
        /// </summary>
        private readonly Rectangle[] gateRects = new Rectangle[]
        {
            Sprites.None,
            Sprites.Not,
            Sprites.And,
            Sprites.Or,
            Sprites.Xor,
            Sprites.Toggle,
        };

        private GraphicsDevice device;
        private SpriteBatch spriteBatch;
        private Texture2D spriteTex;

        private TilePlacer tilePlacer;

        private LevelTile[,] levelMap;
        private Point levelSize;

        /// <summary>
        /// A 272×144 target, exactly 17:9, reused by every RenderThumbnail call, so each call
        /// overwrites the texture returned by the one before.
        /// </summary>
        private RenderTarget2D thumbnail;

        /// <summary>
        /// Stores the effects statically and creates both list arrays with one list per effect,
        /// then runs Resize once so the transform exists before the first draw.
        /// </summary>
        public LevelRenderer(GraphicsDevice device, SpriteBatch spriteBatch, Texture2D spriteTex, TilePlacer tilePlacer, Effect[] effects)
        {
            this.device = device;
            this.spriteBatch = spriteBatch;
            this.spriteTex = spriteTex;

            this.tilePlacer = tilePlacer;
            LevelRenderer.effects = effects;

            overlaySprites = new List<Sprite>[effects.Length];
            sprites = new List<Sprite>[effects.Length];
            for (int i = 0; i < effects.Length; i++)
            {
                overlaySprites[i] = new List<Sprite>();
                sprites[i] = new List<Sprite>();
            }

            thumbnail = new RenderTarget2D(device, 272, 144);
            Resize(device.Viewport.Width, device.Viewport.Height);
        }

        public void InitLevelRenderer(LevelTile[,] levelMap, Point levelSize)
        {
            this.levelMap = levelMap;
            this.levelSize = levelSize;
        }

        /// <summary>
        /// Fits a 17:9 area into the given size, e.g. 1920×1080 is wider than 17:9 so the area
        /// becomes 1920 by 1016.47, height taken from width.
        /// </summary>
        public void Resize(int width, int height)
        {
            Vector3 screenScalingFactor = Vector3.One;
            Vector3 translationFactor = Vector3.Zero;

            // calculate tile size
            const float aspectRatio = 17 / 9f;
            // Narrower than 17:9: fill the width and leave bars above and below.
            if ((float)width / height < aspectRatio)
            {
                screenScalingFactor.X = width;
                screenScalingFactor.Y = width / aspectRatio;
            }
            else
            {
                screenScalingFactor.X = height * aspectRatio;
                screenScalingFactor.Y = height;
            }

            // scaling factor for debug drawer
            Vector3 dScale = new Vector3(screenScalingFactor.X / device.Viewport.Width, screenScalingFactor.Y / device.Viewport.Height, 0);

            // offset to center on the board
            translationFactor.X = (int)((device.Viewport.Width - screenScalingFactor.X) / 2f + screenScalingFactor.X / 34f * 1.5f);
            translationFactor.Y = (int)((device.Viewport.Height - screenScalingFactor.Y) / 2f + screenScalingFactor.Y / 18f * 1.5f);

            // snap to 4 pixels of half tile size to reduce texture bleeding
            screenScalingFactor.X = (int)(screenScalingFactor.X / 4) * 4;
            screenScalingFactor.Y = (int)(screenScalingFactor.Y / 4) * 4;

            // The projection maps ±17 and ±9 to ±1 and the scale turns that into pixels, so 34 by
            // 18 units fill the area and one unit spans width/34 pixels; Translation is then set
            // to the pixel offset.
            transform =
                Matrix.CreateOrthographic(34, 18, 0, -1) *
                Matrix.CreateScale(screenScalingFactor / 2);
            transform.Translation = translationFactor;
            // Kept so MousePos can map pixels back to world units.
            inverseTransform = Matrix.Invert(transform);

            debugProjection =
                Matrix.CreateOrthographic(34, 18, 0, -1) *
                Matrix.CreateScale(dScale.X, -dScale.Y, dScale.Z);
            debugProjection.Translation = new Vector3(-dScale.X + dScale.X / 11.3f, dScale.Y - dScale.Y / 6, 0);
        }

        /// <summary>
        /// Returns the mouse in world units; with the 1920×1080 transform a mouse at (84, 116)
        /// gives (0, 0), the first tile's centre.
        /// </summary>
        public static Vector2 MousePos()
        {
            return Vector2.Transform(Input.GetMousePosition().ToVector2(), inverseTransform);
        }

        public static Vector2 WorldToScreenPos(Vector2 pos)
        {
            return Vector2.Transform(pos, transform);
        }

        public static void AddSprite(Sprite sprite)
        {
            // Sprites below sort order .5 go to the overlay lists drawn by DrawOverlays, the rest
            // to those drawn by DrawSprites; ShaderId must be below the effect count.
            if (sprite.SortOrder < .5f)
                overlaySprites[sprite.ShaderId].Add(sprite);
            else
                sprites[sprite.ShaderId].Add(sprite);
        }

        public static bool RemoveSprite(Sprite sprite)
        {
            // Finds the list from the sprite's current SortOrder and ShaderId, so those must not
            // change while it is registered; Sprite changes them by removing and re-adding.
            // Returns false if it was not in that list.
            if (sprite.SortOrder < .5f)
                return overlaySprites[sprite.ShaderId].Remove(sprite);
            else
                return sprites[sprite.ShaderId].Remove(sprite);
        }

        public static void SetShaderParameter(Shader shader, string name, float value)
        {
            // The Shader value is cast to an index into the effects array given to the
            // constructor, so both orders must agree.
            effects[(int)shader].Parameters[name].SetValue(value);
        }

        public Texture2D RenderThumbnail(LevelTile[,] map)
        {
            // Swaps in the given map, draws into the thumbnail target and restores the previous
            // map. The loops still use the current levelSize, so the map must be at least that
            // large.
            var oldMap = levelMap;
            levelMap = map;

            device.SetRenderTarget(thumbnail);
            // Resize follows SetRenderTarget so the viewport it reads matches the 272×144 target,
            // which is exactly 17:9 and so is filled completely.
            Resize(thumbnail.Bounds.Width, thumbnail.Bounds.Height);
            device.Clear(Color.Transparent);
            DrawThumbnailBackground();
            DrawWires();
            device.SetRenderTarget(null);
            // The back buffer is restored first so the transform is rebuilt for the real screen.
            Resize(device.Viewport.Width, device.Viewport.Height);

            levelMap = oldMap;
            return thumbnail;
        }

        public void DrawOverlays(double time)
        {
            // Draws the sprites with sort order below .5, one batch per effect.
            DrawSprites(overlaySprites);
        }

        /// <summary>
        /// Draws each tile as a plain wall or floor, then any object with ObjId 0 or above on top,
        /// using TilePlacer's rectangle and the tile's quarter-turn facing.
        /// </summary>
        private void DrawThumbnailBackground()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointWrap, null, null, null, transform);

            for (int x = 0; x < levelSize.X; x++)
            {
                for (int y = 0; y < levelSize.Y; y++)
                {
                    var destination = new Rectangle(x, y, 1, 1);

                    LevelTile tile = levelMap[x, y];
                    Rectangle source = (tile.Wall ? Sprites.Wall4 : Sprites.Floor);

                    spriteBatch.Draw(spriteTex, destination, source, Color.White, 0, origin, SpriteEffects.None, 0);

                    if (tile.ObjId >= 0)
                    {
                        float rotation = tile.ObjFacing * facing2rad;
                        source = tilePlacer.GetObjectRect(tile.ObjId);

                        spriteBatch.Draw(spriteTex, destination, source, Color.White, rotation, origin, SpriteEffects.None, 0);
                    }
                }
            }

            spriteBatch.End();
        }

        public void DrawSprites()
        {
            DrawSprites(sprites);
        }

        /// <summary>
        /// Begins one batch per effect that has sprites, with that effect and the transform
        /// applied, so sprites with different shaders never share a batch. Disabled sprites stay
        /// listed but are skipped.
        /// </summary>
        private void DrawSprites(List<Sprite>[] sprites)
        {
            for (int i = 0; i < effects.Length; i++)
            {
                if (sprites[i].Count > 0)
                {
                    spriteBatch.Begin(SpriteSortMode.Texture, null, SamplerState.PointWrap, null, null, effects[i], transform);
                    foreach (var sprite in sprites[i])
                    {
                        if (!sprite.Enabled)
                            continue;
                        spriteBatch.Draw(spriteTex, sprite.position, sprite.rect, sprite.color, sprite.rotation, origin, sprite.scale, sprite.effects, sprite.SortOrder);
                    }
                    spriteBatch.End();
                }
            }
        }

        /// <summary>
        /// Loops over levelSize plus 2 and shifts by one, so TilePlacer's wall grid includes a
        /// one-tile border drawn from -1 to levelSize.
        /// </summary>
        public void DrawWalls()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointWrap, null, null, null, transform);

            for (int x = 0; x < levelSize.X + 2; x++)
            {
                for (int y = 0; y < levelSize.Y + 2; y++)
                {

                    var destination = new Rectangle(x - 1, y - 1, 1, 1);

                    int wall = tilePlacer.walls[x, y];
                    // A negative wall becomes entry 16, the floor.
                    if (wall < 0)
                        wall = 16;
                    var sprite = wireWallToSprite[wall];

                    spriteBatch.Draw(spriteTex, destination, wallRects[(int)sprite.X], Color.White, sprite.Y, origin, SpriteEffects.None, 0);
                }
            }

            spriteBatch.End();
        }

        public void DrawWires()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointWrap, null, null, null, transform);

            for (int x = 0; x < levelSize.X; x++)
            {
                for (int y = 0; y < levelSize.Y; y++)
                {
                    var destination = new Rectangle(x, y, 1, 1);

                    LevelTile tile = levelMap[x, y];

                    // Each tile packs up to four wire segments: a 4-bit mask per segment in
                    // tile.Wire and a 3-bit colour in tile.Color, e.g. segment 1 reads Wire bits
                    // 4–7 and Color bits 3–5. Each is lit or dimmed by its own signalStrength
                    // entry.
                    for (int i = 0; i < 4; i++)
                    {
                        int wireType = (tile.Wire >> (i * 4)) & 15;
                        int color = (tile.Color >> (i * 3)) & 7;
                        if (wireType != 0)
                        {
                            // When the whole value is 0xa5, segment 0 is mask 5 and segment 1 mask
                            // 10, two opposite-pair wires at right angles; the second is drawn
                            // with entry 16, Wire5 at 3π/2, instead of Wire2.
                            if (tile.Wire == 0xa5 && wireType == 0xa)
                                wireType = 16;
                            Color tileColor = colors[tile.signalStrength[i] > 0 ? color : color + 8];
                            var sprite = wireWallToSprite[wireType];
                            spriteBatch.Draw(spriteTex, destination, wireRects[(int)sprite.X], tileColor, sprite.Y, origin, SpriteEffects.None, 0);
                        }
                    }

                    int gate = (int)tile.Gate;
                    if (gate > 0)
                    {
                        // Gates show full white only when the first segment's signal strength is
                        // exactly 1, otherwise a dim translucent grey.
                        Color color = tile.signalStrength[0] == 1 ? Color.White : new Color(40, 40, 40, 127);
                        spriteBatch.Draw(spriteTex, destination, gateRects[gate], color, tile.GateFacing * facing2rad, origin, SpriteEffects.None, 0);
                    }
                }
            }

            spriteBatch.End();
        }
    }
}
