// Part of the small stand-in replacement for Aether.Physics2D written for this game.
using System;
using Microsoft.Xna.Framework;

namespace tainicom.Aether.Physics2D.Dynamics.Joints
{
    public abstract class Joint
    {
        internal readonly Body BodyA, BodyB;

        internal Joint(Body bodyA, Body bodyB)
        {
            BodyA = bodyA;
            BodyB = bodyB;
        }

        public bool CollideConnected { get; set; }

        // Called once a step before the velocity iterations; returns the fastest speed the joint may drive.
        internal abstract float Prepare();
        internal abstract void SolveVelocity(float dt);
        internal abstract void SolvePosition();
    }

    // Body B slides along an axis fixed to body A. Only body B is moved: body A is held where it is
    // (the game's pistons join a dynamic head to a static body).
    public class PrismaticJoint : Joint
    {
        private readonly Vector2 localAxis;
        private float lower, upper, motorImpulse;

        internal PrismaticJoint(Body bodyA, Body bodyB, Vector2 anchor, Vector2 axis, bool useWorldCoordinates) : base(bodyA, bodyB)
        {
            LocalAnchorA = useWorldCoordinates ? Body.Rotate(anchor - bodyA.position, -bodyA.rotation) : anchor;
            LocalAnchorB = useWorldCoordinates ? Body.Rotate(anchor - bodyB.position, -bodyB.rotation) : anchor;
            localAxis = Body.Rotate(Vector2.Normalize(axis), -bodyA.rotation);
        }

        public Vector2 LocalAnchorA { get; set; }
        public Vector2 LocalAnchorB { get; set; }
        public bool LimitEnabled { get; set; }
        public bool MotorEnabled { get; set; }
        public float MaxMotorForce { get; set; }
        public float MotorSpeed { get; set; }

        public void SetLimits(float lower, float upper)
        {
            this.lower = lower;
            this.upper = upper;
        }

        private Vector2 Axis => Body.Rotate(localAxis, BodyA.rotation);
        private Vector2 AnchorA => BodyA.position + Body.Rotate(LocalAnchorA, BodyA.rotation);
        private Vector2 OffsetB => Body.Rotate(LocalAnchorB, BodyB.rotation);
        private float Translation => Vector2.Dot(BodyB.position + OffsetB - AnchorA, Axis);

        internal override float Prepare()
        {
            motorImpulse = 0;
            return MotorEnabled ? Math.Abs(MotorSpeed) : 0;
        }

        internal override void SolveVelocity(float dt)
        {
            Body b = BodyB;
            if (b.invMass == 0)
                return;
            Vector2 axis = Axis;
            float speed = Vector2.Dot(b.velocity - BodyA.velocity, axis);
            if (MotorEnabled)
            {
                // The motor's push over the step is bounded by MaxMotorForce.
                float old = motorImpulse, max = MaxMotorForce * dt;
                motorImpulse = MathHelper.Clamp(old + (MotorSpeed - speed) / b.invMass, -max, max);
                speed += (motorImpulse - old) * b.invMass;
            }
            if (LimitEnabled)
            {
                float t = Translation;
                // Limits here clamp B's speed so it cannot pass lower or upper within the step,
                // and SolvePosition then snaps it into range; Aether solves them with limit
                // impulses instead.
                speed = Math.Max(Math.Min(speed, (upper - t) / dt), (lower - t) / dt);
            }
            // Any speed of B across the axis is dropped outright, and rotation is never touched.
            b.velocity = BodyA.velocity + axis * speed;
        }

        internal override void SolvePosition()
        {
            if (BodyB.invMass == 0)
                return;
            float t = Translation;
            if (LimitEnabled)
                t = Math.Max(Math.Min(t, upper), lower);
            BodyB.position = AnchorA + Axis * t - OffsetB;
        }
    }

    public static class JointFactory
    {
        public static PrismaticJoint CreatePrismaticJoint(World world, Body bodyA, Body bodyB, Vector2 anchor, Vector2 axis, bool useWorldCoordinates = false)
        {
            var joint = new PrismaticJoint(bodyA, bodyB, anchor, axis, useWorldCoordinates);
            world.Add(joint);
            return joint;
        }
    }
}
