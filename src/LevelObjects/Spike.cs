/*
 * A spike trap with a sensor circle. While unpowered it keeps a list of the bodies touching it.
 * The first FixedUpdate that sees any nonzero signal on the tile arms it and damages every listed
 * body. While armed, the first damageable body to touch it is hurt, and that disarms the spike
 * again.
 */
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace CircuitCracker.LevelObjects
{
    class Spike : LevelObject
    {
        /// <summary>
        /// Once true, only a hit on a damageable body or Reset makes it false again.
        /// </summary>
        bool active;
        /// <summary>
        /// Maintained only while inactive. These bodies are struck at the moment the spike arms.
        /// </summary>
        List<Body> touchingBodies = new List<Body>();

        public Spike(LevelTile placedOn, int id) : base(placedOn, id, Sprites.SpikeInactive)
        {
            var objPos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
            collider = Game.world.CreateCircle(0.2f, 1f, objPos);
            collider.SetIsSensor(true);
            collider.OnCollision += OnCollision;
            collider.OnSeparation += OnSeparation;
        }

        public override void Reset()
        {
            active = false;
            sprite.rect = Sprites.SpikeInactive;
            // Clearing the list stops bodies touching before a reset from being hurt at the next
            // arming.
            touchingBodies.Clear();
        }

        /// <summary>
        /// The early return means losing power does not disarm the spike.
        /// </summary>
        public override void FixedUpdate()
        {
            if (active)
                return;

            // Any one of the four signal strengths being nonzero arms it; strength only in index 2
            // is enough.
            for (int i = 0; i < 4; i++)
            {
                if (placedOn.signalStrength[i] != 0)
                {
                    active = true;
                    sprite.rect = Sprites.SpikeActive;
                    AudioManager.PlayEffect(SoundEffects.spike);

                    // Tags that do not implement IDamageable are skipped by the as cast and ?.
                    // operator.
                    for(int j = 0; j < touchingBodies.Count; j++)
                    {
                        ( touchingBodies[j].Tag as IDamageable )?.Damage();
                    }
                    // The list is emptied because, while armed, separations no longer update it.
                    touchingBodies.Clear();

                    break;
                }
            }
        }

        /// <summary>
        /// While armed, a body that is not damageable leaves the spike armed. While unarmed, every
        /// body is recorded regardless of type.
        /// </summary>
        bool OnCollision(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            if (active)
            {
                IDamageable d = fixtureB.Body.Tag as IDamageable;
                if(d != null)
                {
                    d.Damage();
                    active = false;
                    AudioManager.PlayEffect(SoundEffects.spike);
                    sprite.rect = Sprites.SpikeInactive;
                }
            }
            else
                touchingBodies.Add(fixtureB.Body);

            return true;
        }

        void OnSeparation(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            // Skipped while armed, since the list was already cleared when the spike armed.
            if(!active)
                touchingBodies.Remove(fixtureB.Body);
        }

    }
}
