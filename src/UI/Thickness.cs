/*
 * Four-sided pixel spacing used to grow or shrink rectangles. Adding it to a Rectangle expands the
 * rectangle outward on every side; subtracting it insets the rectangle, with width and height
 * floored at zero.
 */
using Microsoft.Xna.Framework;

namespace CircuitCracker.UI
{
    public struct Thickness
    {
        public int Top;
        public int Right;
        public int Bottom;
        public int Left;

        static Thickness zero = new Thickness(0);

        public static Thickness Zero { get { return zero; } }

        public int Width { get { return Left + Right; } }
        public int Height { get { return Top + Bottom; } }

        public Thickness(int value) : this(value, value, value, value) { }

        /// <summary>
        /// Arguments are vertical then horizontal, expanded to top, right, bottom, left.
        /// </summary>
        public Thickness(int topBottom, int leftRight) : this(topBottom, leftRight, topBottom, leftRight) { }

        public Thickness(int top, int right, int bottom, int left)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }

        /// <summary>
        /// For example, (10,10,100,50) + Thickness(2) gives (8,8,104,54).
        /// </summary>
        public static Rectangle operator +(Rectangle a, Thickness b)
        {
            Rectangle n = a;
            n.X -= b.Left;
            n.Y -= b.Top;
            n.Width += b.Width;
            n.Height += b.Height;
            return n;
        }

        public static Rectangle operator -(Rectangle a, Thickness b)
        {
            Rectangle n = a;
            n.X += b.Left;
            n.Y += b.Top;
            n.Width -= b.Width;
            // Clamped so that insetting a rectangle smaller than the padding yields zero size,
            // never a negative one.
            if (n.Width < 0) n.Width = 0;
            n.Height -= b.Height;
            if (n.Height < 0) n.Height = 0;
            return n;
        }
    }
}
