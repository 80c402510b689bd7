/*
 * A container that stacks its children top to bottom with fixed spacing, giving each child a
 * full-width slot of that child's height as its view. Its width is the widest child's width, and
 * its height is the sum of child heights, doubled margins and gaps.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker.UI
{
    public class VerticalLayout : UIElement
    {
        readonly int spacing;

        public VerticalLayout(int spacing, params UIElement[] children) : base(children)
        {
            this.spacing = spacing;
        }

        public override int Height()
        {
            // Starts at -spacing so n children get n-1 gaps. For example, heights 20 and 30 with
            // margin 0 and spacing 5 give -5 + 25 + 35 = 55.
            int h = -spacing;
            foreach (UIElement child in children)
                h += child.Height() + child.margin * 2 + spacing;
            return h;
        }

        public override int Width()
        {
            int w = 0;
            foreach (UIElement child in children)
                w = Math.Max(w, child.Width());
            return w;
        }

        /// <summary>
        /// Draws nothing itself; RenderBase below lays out the children.
        /// </summary>
        internal override void Render(SpriteBatch spriteBatch, Texture2D texture) { }

        internal override void RenderBase(SpriteBatch spriteBatch, Texture2D tex, Rectangle view)
        {
            if (!Visible) return;

            CalcRect(view);

            int top = 0;
            for (int i = 0; i < children.Count; i++)
            {
                int height = children[i].Height();
                // The slot excludes the child's margin; the child's own anchors in CalcRect apply
                // it, and the advance below adds it on both sides.
                Rectangle childRect = new Rectangle(rect.X, rect.Y + top, rect.Width, height);

                children[i].RenderBase(spriteBatch, tex, childRect);

                top += height + spacing + children[i].margin * 2;
            }
        }
    }
}
