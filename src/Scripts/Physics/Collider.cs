/*
 * Integer 2D vector arithmetic backs a collider whose Step moves position by velocity and then
 * shrinks velocity by a fixed drag amount along its direction. Vector.norm supplies the speed used
 * to scale that drag, and Step does nothing while move is zero.
 */
using System;

namespace CircuitCracker.Scripts.Physics
{
    public class Vector
    {
        private int x;
        private int y;
        public static readonly Vector Zero = new Vector(0, 0);

        public Vector(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static bool operator ==(Vector a, Vector b)
        {
            return a.x == b.x && a.y == b.y;
        }
        
        public static bool operator !=(Vector a, Vector b)
        {
            return a.x != b.x || a.y != b.y;
        }

        public static Vector operator +(Vector a, Vector b)
        {
            return new Vector(a.x + b.x, a.y + b.y);
        }

        public static Vector operator -(Vector a, Vector b)
        {
            return new Vector(a.x - b.x, a.y - b.y);
        }

        public static int operator *(Vector a, Vector b)
        {
            return a.x * b.x + a.y * b.y;
        }

        public static Vector operator *(int s, Vector v)
        {
            return new Vector(s * v.x, s * v.y);
        }

        public static Vector operator /(Vector v, int s)
        {
            return new Vector(v.x / s, v.y / s);
        }

        /// <summary>
        /// Approximates the integer length by starting from |x|+|y| and running two Newton steps on
        /// the squared length; for (3,4), l=25 and i goes 7, 5, 5.
        /// </summary>
        public static int norm(Vector v)
        {
            int l = v * v;
            int i = Math.Abs(v.x) + Math.Abs(v.y);
            if (i == 0)
                return 0;
            for (int j = 0; j < 2; ++j)
                i = (i + l / i) / 2;

            return i;
        }
    }

    public class Collider
    {
        private Vector position;
        private Vector velocity;
        private int hull;
        private int move;
        private bool wake;
        private int drag;

        public void Step()
        {
            if (move == 0)
                return;

            position += velocity;
            int norm = Vector.norm(velocity);
            if (norm == 0)
            {
                wake = false;
                return;
            }

            if (drag < norm)
            {
                // Multiplying before dividing keeps integer truncation small: velocity (3,4), drag
                // 2 and norm 5 give (6,8)/5=(1,1), leaving (2,3).
                velocity -= drag * velocity / norm;
                return;
            }

            // Drag at least equal to the speed stops the collider outright instead of reversing
            // its direction.
            velocity = Vector.Zero;
        }
    }
}
