/*
 * A panel that sizes itself to its text plus padding and draws the text over the panel background.
 * SetText picks the small or big shared static font and the matching padding. Because the
 * constructor measures the text with that font, the static fonts have to be assigned before any
 * TextBox is built.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker.UI
{
    public class TextBox : Panel
    {
        public static SpriteFont fontSmall, fontBig;

        private SpriteFont font;
        protected Thickness padding;
        private Point textSize;
        protected Color textColor = Color.White;
        private string text;

        public TextBox(string text, bool heading = false) : this(text, Color.White, heading) { }

        public TextBox(string text, Color textColor, bool heading = false)
        {
            this.textColor = textColor;
            this.text = text;
            SetText(text, heading);
        }

        public override int Width()
        {
            return textSize.X + padding.Width;
        }

        public override int Height()
        {
            return textSize.Y + padding.Height;
        }

        public void SetText(string text, bool heading = false)
        {
            this.text = text;
            font = heading ? fontBig : fontSmall;
            // Thickness order is top, right, bottom, left. A heading adds 32 to the width and 20
            // to the height; small text adds 16 and 4.
            padding = heading ? new Thickness(12, 16, 8, 16) : new Thickness(4, 8, 0, 8);

            // For null text the previous textSize is kept, and Render draws nothing.
            if (text != null)
                textSize = font.MeasureString(text).ToPoint();
        }

        internal override void Render(SpriteBatch spriteBatch, Texture2D tex)
        {
            base.Render(spriteBatch, tex);
            if (text != null)
                spriteBatch.DrawString(font, text, new Vector2(rect.X + padding.Left, rect.Y + padding.Top), textColor);
        }
    }
}
