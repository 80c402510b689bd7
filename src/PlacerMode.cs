/*
 * Holds one placement option: a mode, its sprite rectangle, an id and rotation, inversion and
 * decal settings.
 */
using Microsoft.Xna.Framework;

namespace CircuitCracker
{
    class PlacerMode
    {
        public Mode mode;
        public Rectangle sprite;
        public int id;
        public bool canRotate;
        public bool inverted;
        /// <summary>
        /// Null when the option has no decal, which is the constructor's default.
        /// </summary>
        public Rectangle? decalSprite;

        public PlacerMode(Mode mode, Rectangle sprite, int id, bool canRotate = false, Rectangle? decalSprite = null, bool inverted = false)
        {
            this.mode = mode;
            this.sprite = sprite;
            this.id = id;
            this.canRotate = canRotate;
            this.decalSprite = decalSprite;
            this.inverted = inverted;
        }
    }
}
