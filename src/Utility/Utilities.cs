/*
 * Shared numeric helpers: random integers from one shared generator, clamping, wrap-around
 * indexing and the corners of an octagon.
 */
using System;
using Microsoft.Xna.Framework;

namespace CircuitCracker
{
    static class Utilities
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// As with Random.Next, max is exclusive.
        /// </summary>
        public static int RandomInt(int min, int max) => random.Next(min, max);

        public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));

        /// <summary>
        /// Negative values wrap as well: LoopValue(-1, 8) gives (-1 % 8 + 8) % 8 = (-1 + 8) % 8 =
        /// 7.
        /// </summary>
        public static int LoopValue(int value, int count) => (value % count + count) % count;

        /// <summary>
        /// Corners of an octagon around 0: half size a, corners cut at b
        /// </summary>
        public static Vector2[] ConstructOctogonal(float a, float b)
        {
            // The corners run counter-clockwise with y up, starting on the right-hand edge.
            return new Vector2[]
            {
                new Vector2(a, -b), new Vector2(a, b), new Vector2(b, a), new Vector2(-b, a),
                new Vector2(-a, b), new Vector2(-a, -b), new Vector2(-b, -a), new Vector2(b, -a)
            };
        }
    }
}
