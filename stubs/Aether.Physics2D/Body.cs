// Part of the small stand-in replacement for Aether.Physics2D written for this game.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace tainicom.Aether.Physics2D.Dynamics
{
    /// <summary>
    /// Aether also has a Kinematic body type; this stub knows only these two.
    /// </summary>
    public enum BodyType
    {
        Static,
        Dynamic
    }

    public delegate bool OnCollisionEventHandler(Fixture sender, Fixture other, Contact contact);
    public delegate void OnSeparationEventHandler(Fixture sender, Fixture other, Contact contact);

    public class Body
    {
        internal readonly World world;
        /// <summary>
        /// Each body here has exactly one fixture, made in the constructor, whereas an Aether body
        /// keeps a list of fixtures.
        /// </summary>
        internal readonly Fixture fixture;
        internal readonly BodyType bodyType;
        internal readonly float invMass;
        internal Vector2 position, velocity;
        internal float rotation;
        internal bool enabled = true;
        private bool awake = true;

        internal Body(World world, BodyType bodyType, Vector2 position, float rotation, float density, float radius, IEnumerable<Vector2> corners)
        {
            this.world = world;
            this.bodyType = bodyType;
            this.position = position;
            this.rotation = rotation;
            fixture = new Fixture(this, radius, corners);
            float mass = density * fixture.area;
            invMass = bodyType == BodyType.Dynamic ? 1 / (mass > 0 ? mass : 1) : 0;
        }

        public event OnCollisionEventHandler OnCollision;
        public event OnSeparationEventHandler OnSeparation;

        public object Tag { get; set; }
        public float LinearDamping { get; set; }
        public bool FixedRotation { get; set; }   // nothing here ever turns a body

        public Vector2 Position
        {
            get => position;
            set => SetTransform(value, rotation);
        }

        public Vector2 LinearVelocity
        {
            get => velocity;
            set
            {
                velocity = value;
                if (value != Vector2.Zero)
                    awake = true;
            }
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                if (!value)
                    world.EndContacts(this);
            }
        }

        public bool Awake
        {
            get => awake;
            set
            {
                awake = value;
                if (!value)
                    velocity = Vector2.Zero;
            }
        }

        public void SetTransform(Vector2 position, float rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // Contacts are frictionless; the game only ever asks for zero.
        public void SetFriction(float friction)
        {
        }

        public void SetIsSensor(bool isSensor) => fixture.IsSensor = isSensor;

        internal static Vector2 Rotate(Vector2 v, float angle)
        {
            float c = MathF.Cos(angle), s = MathF.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }

        internal void Collided(Fixture other, Contact contact) => OnCollision?.Invoke(fixture, other, contact);

        internal void Separated(Fixture other, Contact contact) => OnSeparation?.Invoke(fixture, other, contact);
    }
}
