/*
 * Fluent extension methods that set anchors, position or background colour on an element and
 * return the same element typed as its own class. This lets setup calls be chained onto a
 * constructor, as UIElement does for its root.
 */
using Microsoft.Xna.Framework;

namespace CircuitCracker.UI
{
    static class UIBuilder
    {
        public static T Anchors<T>(this T element, AnchorX x, AnchorY y) where T : UIElement
        {
            element.SetAnchors(x, y);
            return element;
        }

        /// <summary>
        /// The single-axis forms also reset the other axis, to Top or to Left.
        /// </summary>
        public static T Anchor<T>(this T element, AnchorX x) where T : UIElement
        {
            element.SetAnchors(x, AnchorY.Top);
            return element;
        }

        public static T Anchor<T>(this T element, AnchorY y) where T : UIElement
        {
            element.SetAnchors(AnchorX.Left, y);
            return element;
        }

        public static T Position<T>(this T element, Point position) where T : UIElement
        {
            element.SetPosition(position);
            return element;
        }

        public static T BackgroundColor<T>(this T panel, Color color) where T : Panel
        {
            panel.SetBackgroundColor(color);
            return panel;
        }
    }
}
