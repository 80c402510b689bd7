/*
 * A controllable player that turns movedir into physics velocity on each fixed step, rotates its
 * sprite toward that direction, and steps through walking or pushing frames as it covers distance.
 * A ray cast one unit ahead decides which frame set is shown. The canWalk flag blocks all of this
 * while the player dies or teleports; Reset and the materialize callback set it back. The
 * direction field flips movement, and InversePlayer uses it to pass -1.
 */
using System;
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
    class PlayerBase : Moveable, IDamageable, ILaserhitable, ITeleportable
    {
        public const float speed = 7f;
        /// <summary>
        /// Compared against a squared distance, so a frame advances after about 0.45 units of
        /// travel (the square root of 0.2).
        /// </summary>
        const float stepDistance = 0.2f;

        static readonly Rectangle[]
            walking = new Rectangle[] { Sprites.PlayerWalking0, Sprites.PlayerWalking1 },
            pushing = new Rectangle[] { Sprites.PlayerPushing0, Sprites.PlayerPushing1 };

        Fixture hitFixture;
        Vector2 lastAnimationPos;
        int currentSprite;
        /// <summary>
        /// Multiplier of 1 or -1 applied to the added velocity and to the push ray.
        /// </summary>
        int direction;

        bool lastFlipped;
        bool canWalk = true;
        bool isWalking;

        public PlayerBase(LevelTile placedOn, int id, int direction) :
            base(placedOn, id, walking[0], new Vertices(Utilities.ConstructOctogonal(0.35f, 0.18f)), 1.6f)
        {
            this.direction = direction;
            sprite.SetSortOrder(0.75f);
        }

        public override void Reset()
        {
            canWalk = true;
            base.Reset();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!canWalk)
                return;

            if (movedir != Vector2.Zero)
            {
                isWalking = true;

                // Normalizing keeps diagonal input as fast as straight input.
                movedir.Normalize();

                // Velocity is added every step, not set; the linear damping chosen at the end of
                // the method keeps the speed this reaches bounded.
                collider.LinearVelocity += movedir * speed * speedModifier * direction;

                // The angle is measured from up (negative Y): Acos(-Y) gives 0 to pi and the sign
                // of X picks the side. Moving right (1,0) gives pi/2, moving left gives -pi/2, and
                // moving up gives 0.
                sprite.rotation = (float)Math.Acos(-movedir.Y) * (movedir.X < 0 ? -1 : 1);

                float animDistance = (collider.Position - lastAnimationPos).LengthSquared();
                if (animDistance >= stepDistance)
                {
                    lastAnimationPos = collider.Position;
                    currentSprite++;
                    // The counter runs 0, 1, then wraps back to 0 below, so the sprite is mirrored
                    // on every second frame change and the two-frame cycle alternates between
                    // normal and mirrored versions.
                    if (currentSprite == 1)
                    {
                        if (lastFlipped)
                            sprite.effects &= ~Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                        else
                            sprite.effects |= Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;

                        lastFlipped = !lastFlipped;
                    }
                }

                // Cleared first because the callback only runs when something is hit.
                hitFixture = null;
                Game.world.RayCast(RayCastCallback, collider.Position, collider.Position + movedir * direction);
                // Pushing frames are shown only when the body ahead is a Moveable marked Pushable.
                if (hitFixture != null && hitFixture.Body.Tag is Moveable moveable && moveable.Pushable)
                {
                    if (currentSprite >= pushing.Length)
                        currentSprite = 0;
                    sprite.rect = pushing[currentSprite];
                }
                else
                {
                    if (currentSprite >= walking.Length)
                        currentSprite = 0;
                    sprite.rect = walking[currentSprite];
                }
            }
            else if (isWalking)
            {
                // Runs once when input stops: the first walking frame becomes the standing pose
                // and the cycle restarts.
                isWalking = false;
                sprite.rect = walking[0];
                currentSprite = 0;
            }

            // Damping is higher while walking, which caps the speed built up by adding velocity on
            // each step, and lower once input stops.
            if (isWalking)
                collider.LinearDamping = 37f;
            else
                collider.LinearDamping = 25f;
        }

        /// <summary>
        /// Stores each reported fixture. Returning the fraction clips the ray at that hit, so later
        /// reports can only be closer.
        /// </summary>
        float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            hitFixture = fixture;
            return fraction;
        }

        public void Damage()
        {
            Stats.AddDeath();
            AudioManager.PlayEffect(SoundEffects.playerDeath, 1, true);
            // Walking stops at once so input can no longer move the dissolving body.
            canWalk = false;
            Dissolve(0.25f);
        }

        public void LaserHit()
        {
            Damage();
        }

        public void TeleportAdd()
        {
            canWalk = false;
            // Walking resumes only when materializing finishes, through the callback.
            Materialize(0.25f, () => canWalk = true);
        }

        public void TeleportRemove()
        {
            canWalk = false;
            Teleport(0.25f);
        }
    }
}
