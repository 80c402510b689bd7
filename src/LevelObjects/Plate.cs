/*
 * A pressure plate whose sensor circle counts the Moveable bodies resting on it. The first arrival
 * switches the plate on: active sprite, tile marked as source, and a sound. It switches off again
 * only when the last of them leaves. Bodies of other types are ignored.
 */
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
    class Plate : LevelObject
    {
        /// <summary>
        /// This count lets several boxes share the plate without toggling it at each arrival or
        /// departure.
        /// </summary>
        int nOfObjects;

        public Plate(LevelTile placedOn, int id) : base(placedOn, id, Sprites.PlateInactive)
        {
            var objPos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
            // A small circle of radius 0.2. As a sensor it reports overlaps without pushing
            // bodies.
            collider = Game.world.CreateCircle(0.2f, 1f, objPos);
            collider.SetIsSensor(true);
            collider.OnCollision += OnCollision;
            collider.OnSeparation += OnSeparation;
        }

        public override void Reset()
        {
            placedOn.source = false;
            sprite.rect = Sprites.PlateInactive;
        }

        bool OnCollision(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            // Only Moveable tags count, so other bodies crossing the plate do not press it.
            if (fixtureB.Body.Tag is Moveable)
            {
                // Only the 0-to-1 step activates, so a second box just raises the count to 2
                // silently.
                if (nOfObjects == 0)
                {
                    sprite.rect = Sprites.PlateActive;
                    placedOn.source = true;
                    AudioManager.PlayEffect(SoundEffects.plate);
                }
                nOfObjects++;
            }

            // Returning true lets the physics contact continue as normal.
            return true;
        }

        void OnSeparation(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            if (fixtureB.Body.Tag is Moveable)
            {
                nOfObjects--;
                // Because the count is checked after decrementing, two boxes leaving one at a time
                // turn the plate off only on the second departure.
                if (nOfObjects == 0)
                {
                    sprite.rect = Sprites.PlateInactive;
                    placedOn.source = false;
                    AudioManager.PlayEffect(SoundEffects.plate);
                }
            }
        }
    }
}
