/*
 * A rectangular UI element that draws a coloured background, and optionally a border, from the
 * HalfBox sprite region. Its size is fixed at construction. Without a colour argument the
 * background is black scaled by 0.75. The border is a larger rectangle drawn first, with the
 * background drawn over its middle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker.UI
{
    public class Panel : UIElement
    {
        private Thickness borderSize;
        private Color borderColor;
        private Color bgColor;
        private readonly Rectangle bgSprite = Sprites.HalfBox;

        private int width;
        private int height;

        private bool drawBorder;

        /// <summary>
        /// Width and Height are 0; a Stretch anchor in CalcRect widens such a panel to its view, as
        /// the root does.
        /// </summary>
        public Panel() : this(0, 0, null) { }

        public Panel(Color bgColor) : this(0, 0, bgColor) { }

        public Panel(int width, int height, Color? bgColor = null)
        {
            this.width = width;
            this.height = height;

            this.bgColor = bgColor ?? Color.Black * 0.75f;
        }

        public override int Width()
        {
            return width;
        }

        public override int Height()
        {
            return height;
        }

        public void SetBackgroundColor(Color color)
        {
            bgColor = color;
        }

        public void ShowBorder(Thickness size, Color color)
        {
            drawBorder = true;
            borderSize = size;
            borderColor = color;
        }

        public void HideBorder()
        {
            drawBorder = false;
        }

        internal override void Render(SpriteBatch spriteBatch, Texture2D tex)
        {
            // The Thickness + operator grows the rect outward by borderSize on each side.
            if (drawBorder)
                spriteBatch.Draw(tex, rect + borderSize, bgSprite, borderColor);
            spriteBatch.Draw(tex, rect, bgSprite, bgColor);
        }
    }
}
