// Part of the small stand-in replacement for Aether.Physics2D written for this game.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace tainicom.Aether.Physics2D.Dynamics
{
    // The one shape of a body: a circle round its origin, or a convex polygon.
    public class Fixture
    {
        internal readonly int id;
        internal readonly float radius, area;
        internal Vector2 lower, upper;              // world bounds
        private readonly Vector2[] local;           // polygon corners, counter-clockwise with y up; null for a circle
        private readonly Vector2[] vertices, normals;   // the same in world space, see Sync
        private Vector2 syncedPosition = new Vector2(float.NaN);
        private float syncedRotation;
        private static int nextId;

        /// <summary>
        /// Each body has exactly one fixture here, and a circle always sits on the body's origin,
        /// whereas an Aether body holds a list of fixtures and its circle shapes can be offset.
        /// </summary>
        internal Fixture(Body body, float radius, IEnumerable<Vector2> corners)
        {
            Body = body;
            id = nextId++;
            this.radius = radius;
            if (corners == null)
            {
                area = MathHelper.Pi * radius * radius;
                return;
            }
            Vector2 centre = Vector2.Zero;
            Vector2[] distinct = corners.Distinct().ToArray();
            foreach (Vector2 v in distinct)
                centre += v / distinct.Length;
            local = distinct.OrderBy(v => Math.Atan2(v.Y - centre.Y, v.X - centre.X)).ToArray();
            vertices = new Vector2[local.Length];
            normals = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++)
            {
                Vector2 a = local[i], b = local[(i + 1) % local.Length];
                area += (a.X * b.Y - b.X * a.Y) / 2;
            }
        }

        public Body Body { get; }
        /// <summary>
        /// In Aether any code can set IsSensor; here only this assembly can.
        /// </summary>
        public bool IsSensor { get; internal set; }

        internal bool IsCircle => local == null;

        internal void Sync()
        {
            if (syncedPosition == Body.position && syncedRotation == Body.rotation)
                return;
            syncedPosition = Body.position;
            syncedRotation = Body.rotation;
            if (IsCircle)
            {
                lower = Body.position - new Vector2(radius);
                upper = Body.position + new Vector2(radius);
                return;
            }
            for (int i = 0; i < local.Length; i++)
                vertices[i] = Body.position + Body.Rotate(local[i], Body.rotation);
            lower = upper = vertices[0];
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector2 edge = vertices[(i + 1) % vertices.Length] - vertices[i];
                normals[i] = Vector2.Normalize(new Vector2(edge.Y, -edge.X));
                lower = Vector2.Min(lower, vertices[i]);
                upper = Vector2.Max(upper, vertices[i]);
            }
        }

        // Ends of the outline's lines, in pairs: the polygon's edges, or 16 chords of the circle.
        internal IEnumerable<Vector2> Outline()
        {
            Sync();
            int n = IsCircle ? 16 : vertices.Length;
            for (int i = 0; i < n; i++)
                for (int k = i; k <= i + 1; k++)
                    yield return IsCircle ? Body.position + radius * new Vector2(MathF.Cos(MathHelper.TwoPi * k / n), MathF.Sin(MathHelper.TwoPi * k / n)) : vertices[k % n];
        }

        internal bool Contains(Vector2 point)
        {
            Sync();
            if (IsCircle)
                return (point - Body.position).LengthSquared() <= radius * radius;
            for (int i = 0; i < vertices.Length; i++)
                if (Vector2.Dot(normals[i], point - vertices[i]) > 0)
                    return false;
            return true;
        }

        // Separation of two shapes (negative when they overlap) and the normal from a towards b.
        internal static float Collide(Fixture a, Fixture b, out Vector2 normal)
        {
            a.Sync();
            b.Sync();
            if (a.IsCircle && b.IsCircle)
            {
                Vector2 d = b.Body.position - a.Body.position;
                float length = d.Length();
                normal = length > 1e-6f ? d / length : Vector2.UnitX;
                return length - a.radius - b.radius;
            }
            if (a.IsCircle)
            {
                float separation = Collide(b, a, out normal);
                normal = -normal;
                return separation;
            }
            if (b.IsCircle)
                return a.CircleSeparation(b.Body.position, b.radius, out normal);
            float sa = a.MaxSeparation(b, out Vector2 na), sb = b.MaxSeparation(a, out Vector2 nb);
            normal = sa >= sb ? na : -nb;
            return Math.Max(sa, sb);
        }

        // Largest gap between the other polygon and any of this one's edges.
        private float MaxSeparation(Fixture other, out Vector2 normal)
        {
            float best = float.MinValue;
            normal = Vector2.Zero;
            for (int i = 0; i < normals.Length; i++)
            {
                float min = float.MaxValue;
                foreach (Vector2 v in other.vertices)
                    min = Math.Min(min, Vector2.Dot(normals[i], v - vertices[i]));
                if (min > best)
                {
                    best = min;
                    normal = normals[i];
                }
            }
            return best;
        }

        // For a convex polygon the edge facing the centre most holds the nearest point of the outline.
        private float CircleSeparation(Vector2 centre, float r, out Vector2 normal)
        {
            int edge = 0;
            for (int i = 1; i < normals.Length; i++)
                if (Vector2.Dot(normals[i], centre - vertices[i]) > Vector2.Dot(normals[edge], centre - vertices[edge]))
                    edge = i;
            normal = normals[edge];
            Vector2 p = vertices[edge], side = vertices[(edge + 1) % vertices.Length] - p;
            float depth = Vector2.Dot(normal, centre - p);
            if (depth <= 0)
                return depth - r;
            Vector2 nearest = p + side * MathHelper.Clamp(Vector2.Dot(centre - p, side) / side.LengthSquared(), 0, 1);
            normal = Vector2.Normalize(centre - nearest);
            return (centre - nearest).Length() - r;
        }

        // Where the segment start + d * [0, 1] enters the shape. A start inside the shape (deeper than
        // the skin) is no hit, nor is a start on the outline heading out.
        internal bool RayCast(Vector2 start, Vector2 d, out float fraction, out Vector2 normal)
        {
            Sync();
            fraction = 0;
            normal = Vector2.Zero;
            float length = d.Length();
            if (length < 1e-9f)
                return false;
            if (IsCircle)
            {
                Vector2 s = start - Body.position;
                float b = Vector2.Dot(s, d), dd = d.LengthSquared();
                if (s.Length() < radius - World.Skin || b >= 0)
                    return false;
                float disc = b * b - dd * (s.LengthSquared() - radius * radius);
                if (disc < 0)
                    return false;
                fraction = Math.Max(0, (-b - MathF.Sqrt(disc)) / dd);
                normal = Vector2.Normalize(start + d * fraction - Body.position);
                return fraction <= 1;
            }
            float enter = float.MinValue, leave = 1;
            int index = -1;
            for (int i = 0; i < vertices.Length; i++)
            {
                float num = Vector2.Dot(normals[i], vertices[i] - start), den = Vector2.Dot(normals[i], d);
                if (den == 0)
                {
                    if (num < 0)
                        return false;
                }
                else if (den < 0 && num / den > enter)
                {
                    enter = num / den;
                    index = i;
                }
                else if (den > 0)
                    leave = Math.Min(leave, num / den);
            }
            if (index < 0 || enter < -World.Skin / length || enter > leave)
                return false;
            fraction = Math.Max(enter, 0);
            normal = normals[index];
            return true;
        }
    }
}
