/*
 * Abstract base for anything placed on a level tile. The constructor registers the object in
 * LevelManager's update list and creates a sprite at the tile's position and facing. Destroy
 * undoes all three: it leaves the update list, removes any physics body and removes the sprite.
 * Static score counters are shared by every subclass, and CheckWin turns them into level
 * completion.
 */
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
    abstract class LevelObject
    {
        /// <summary>
        /// Equals π/2, a quarter turn, so facing 3 times this is 3π/2.
        /// </summary>
        protected const float facing2rad = MathHelper.TwoPi * 0.25f;
        /// <summary>
        /// These are static, so every object of every subclass reads and changes the same counts.
        /// </summary>
        protected static int maxScore, nWinBlocks, score;
        /// <summary>
        /// Set when score first reaches maxScore, and cleared again just before the level
        /// completes.
        /// </summary>
        public static bool completed;

        protected Sprite sprite;
        protected Body collider;
        /// <summary>
        /// Its pos and ObjFacing place the sprite, and subclasses read its signal and source state.
        /// </summary>
        public LevelTile placedOn;
        public int id;
        public bool enabled = true;

        public LevelObject(LevelTile placedOn, int id, Rectangle rect)
        {
            this.placedOn = placedOn;
            this.id = id;
            LevelManager.instance.AddToUpdateList(this);

            sprite = new Sprite(rect, placedOn.pos, placedOn.ObjFacing);
        }

        public virtual void FixedUpdate() { }
        public virtual void EditorInit() { }
        public virtual void Reset() { }
        public virtual void Enable() { enabled = true; }

        /// <summary>
        /// The collider is null for objects whose constructor never created a body.
        /// </summary>
        public virtual void Destroy()
        {
            LevelManager.instance.RemoveFromUpdateList(this);
            if (collider != null)
                Game.world.Remove(collider);

            sprite.Remove();
        }

        /// <summary>
        /// The first call that finds score == maxScore plays the cheer and sets completed. The
        /// level completes in that call if nWinBlocks is 0. Otherwise it waits for a later call
        /// with clicked true. Example: score 3, maxScore 3, nWinBlocks 1, clicked false only sets
        /// completed.
        /// </summary>
        protected void CheckWin(bool clicked)
        {
            if (score == maxScore && !completed)
            {
                completed = true;
                AudioManager.PlayEffect(SoundEffects.winCheer, 0.3f, false);
            }
            
            // completed is cleared before CompleteLevel is called, so one win completes the level
            // only once.
            if (completed && (nWinBlocks == 0 | clicked)) { completed = false; LevelManager.instance.CompleteLevel(); }
        }

        /// <summary>
        /// Facing 0 to 3 maps to -Y, +X, +Y, -X, each a quarter turn on from the last, and any
        /// other value gives the zero vector.
        /// </summary>
        protected Vector2 FacingDirection()
        {
            switch (placedOn.ObjFacing)
            {
                case 0:
                    return -Vector2.UnitY;
                case 1:
                    return Vector2.UnitX;
                case 2:
                    return Vector2.UnitY;
                case 3:
                    return -Vector2.UnitX;
                default:
                    return Vector2.Zero;
            }
        }
    }
}
