/*
 * Represents a rectangle of the shared sprite texture placed in world units, which registers
 * itself with LevelRenderer when constructed and stays drawn until Remove. Its sort order and
 * shader choose the list it lives in, so changing either goes through remove and re-add.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker
{
    class Sprite
    {
        private const float facing2rad = MathHelper.PiOver2;

        public float SortOrder { get; private set; }
        public int ShaderId { get; private set; }
        public bool Enabled { get; private set; }

        public Rectangle rect;
        public Vector2 position;
        public SpriteEffects effects;
        public float rotation;

        public Color color = Color.White;
        /// <summary>
        /// A 32-pixel source cell drawn at this scale spans one world unit, the size of a tile.
        /// </summary>
        public Vector2 scale = Vector2.One / 32;

        /// <summary>
        /// Converts the tile position and quarter-turn facing, e.g. facing 1 gives π/2, then
        /// delegates.
        /// </summary>
        public Sprite(Rectangle rect, Point tilePos, int facing = 0, float sortOrder = .5f, Color color = default(Color))
            : this(rect, tilePos.ToVector2(), facing * facing2rad, sortOrder, color) { }

        public Sprite(Rectangle rect, Vector2 position, float rotation, float sortOrder, Color color = default(Color))
        {
            this.rect = rect;
            this.position = position;
            this.rotation = rotation;
            this.SortOrder = sortOrder;
            // default(Color) is transparent black, so it means white and cannot itself be chosen.
            if (color != default(Color))
                this.color = color;

            Enabled = true;
            LevelRenderer.AddSprite(this);
        }

        public void Remove()
        {
            LevelRenderer.RemoveSprite(this);
        }

        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
        }

        public void SetSortOrder(float sortOrder)
        {
            // A sprite that was already removed stays removed, because it is re-added only when
            // removal succeeded.
            bool added = LevelRenderer.RemoveSprite(this);
            SortOrder = Utilities.Clamp(sortOrder, 0, 1);
            if (added)
                LevelRenderer.AddSprite(this);
        }

        public void SetShader(Shader shader)
        {
            bool added = LevelRenderer.RemoveSprite(this);
            ShaderId = (int)shader;
            if (added)
                LevelRenderer.AddSprite(this);
        }
    }
}
