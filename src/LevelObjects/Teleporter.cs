/*
 * Teleporters work in rounds over a static list capped at 16 pads. Each pad has a small sensor
 * circle for pickup and a larger square detector for occupancy. In FixedUpdate a pad works out its
 * power from tile signals. It can then move a lone teleportable body from its sensor into a shared
 * queue, calling TeleportRemove on it. The last pad to update in a round hands out duplicates of
 * the queued objects to the powered, unblocked pads in list order. It then snapshots touch counts
 * and resets the round flags.
 */
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;
using System.Linq;
using Microsoft.Xna.Framework.Audio;

namespace CircuitCracker.LevelObjects
{
    class Teleporter : LevelObject
    {
        const int maxTeleporterCount = 16;

        /// <summary>
        /// Sensor touch count from the end of the last round. Pickup requires it to be 0, so a body
        /// resting on the pad is not picked up each step.
        /// </summary>
        int nOftouchingPrev;
        /// <summary>
        /// Counts every body overlapping the square detector, of any type.
        /// </summary>
        int nOfObjectsDetector;
        Body objectDetector;
        bool powered;
        bool poweredPrev;
        /// <summary>
        /// Set when a pad sends or receives an object; blocked pads do neither.
        /// </summary>
        bool blocked;
        /// <summary>
        /// Marks that this pad has run FixedUpdate in the current round.
        /// </summary>
        bool updated;

        /// <summary>
        /// Static, so all pads share one registry and one queue of objects waiting to be sent.
        /// </summary>
        static List<Teleporter> teleporters = new List<Teleporter>();
        static List<ITeleportable> teleporting = new List<ITeleportable>();

        /// <summary>
        /// Duplicates this pad received, destroyed along with it on Reset or Destroy.
        /// </summary>
        List<Moveable> teleported = new List<Moveable>();
        List<Body> touchingBodies = new List<Body>();

        public Teleporter(LevelTile placedOn, int id) : base(placedOn, id, Sprites.TeleporterInactive)
        {
            // At 16 pads, the oldest is destroyed through its tile before this one is added.
            if (teleporters.Count == maxTeleporterCount)
                teleporters[0].placedOn.DestroyObject();

            teleporters.Add(this);
            var objPos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
            collider = Game.world.CreateCircle(0.2f, 1f, objPos);
            collider.SetIsSensor(true);
            collider.OnCollision += OnCollision;
            collider.OnSeparation += OnSeparation;

            // A 0.8 square, wider than the 0.2 circle, so an object still partly on the pad counts
            // as occupying it.
            objectDetector = Game.world.CreateRectangle(0.8f, 0.8f, 1f, objPos);
            objectDetector.SetIsSensor(true); 
            objectDetector.OnCollision += OnCollisionDetector;
            objectDetector.OnSeparation += OnSeparationDetector;
        }

        /// <summary>
        /// The detector body is removed here because base Destroy only removes collider.
        /// </summary>
        public override void Destroy()
        {
            foreach (Moveable box in teleported)
                box?.Destroy();

            teleporters.Remove(this);
            Game.world.Remove(objectDetector);
            base.Destroy();
        }

        public override void Reset()
        {
            // remove all teleported boxes
            foreach (Moveable box in teleported)
                box?.Destroy();

            // Reset leaves only the level's own objects, not copies made by teleporting.
            teleported.Clear();

            // reset variables
            powered = false;
            sprite.rect = Sprites.TeleporterInactive;
        }

        public override void FixedUpdate()
        {
            // remove destroyed objects
            for (int i = teleported.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so RemoveAt does not skip the entry after a removed one.
                LevelObject obj = teleported[i];
                if (!obj.enabled)
                {
                    teleported.RemoveAt(i);
                    obj.Destroy();                    
                }
            }

            // check for wire power
            poweredPrev = powered;
            powered = false;
            for (int i = 0; i < 4; i++)
            {
                // Any nonzero signal of the four powers the pad; the active sprite set here is
                // overridden below when blocked.
                if (placedOn.signalStrength[i] != 0)
                {
                    powered = true;
                    sprite.rect = Sprites.TeleporterActive;
                    break;
                }                   
            }

            // A received box still on the pad keeps the detector count at 1 or more, so a powered
            // pad stays blocked until it leaves.
            if (!powered || nOfObjectsDetector == 0)
                blocked = false;

            if (!powered || blocked)
                sprite.rect = Sprites.TeleporterInactive;

            // add body to list
            if (touchingBodies.Count == 1 && powered)
            {
                // The body must arrive on an empty sensor, or the pad must have just gained power.
                if ((!poweredPrev || nOftouchingPrev == 0) && !blocked)
                {
                    // The pad is blocked even when the touching body is not teleportable.
                    blocked = true;
                    ITeleportable body = touchingBodies[0].Tag as ITeleportable;
                    if(body != null)
                    {
                        teleporting.Add(body);
                        AudioManager.PlayEffect(SoundEffects.teleporter);
                        body.TeleportRemove();
                    }
                }
            }

            // Acts as a barrier: only the pad that completes the round reaches the distribution
            // below.
            updated = true;
            bool all = true;
            foreach (Teleporter t in teleporters)
                if (!t.updated)
                {
                    all = false;
                    break;
                }

            if(all)
            {
                // teleport objects


                if (teleporting.Count > 0)
                {
                    int i = 0;
                    foreach (Teleporter dest in teleporters)
                    {
                        // The sending pad is blocked, so it never receives its own object back.
                        if (dest.powered && !dest.blocked)
                        {
                            // The cast assumes each queued object is a Moveable.
                            Moveable box = teleporting[i] as Moveable;
                            // Reflection calls the concrete type's (LevelTile, int) constructor
                            // with the original's tile and id. The copy is a new LevelObject,
                            // registered like any other, and is then moved to the destination with
                            // the original's facing.
                            Moveable duplicate = (Moveable)System.Activator.CreateInstance(box.GetType(), box.placedOn, box.id);
                            duplicate.SetTransform(dest.placedOn.pos, box.placedOn.ObjFacing);

                            dest.teleported.Add(duplicate);

                            // set the duplicate object to teleport mode
                            ((ITeleportable)duplicate).TeleportAdd();
                            // Blocking the destination limits it to one object per round.
                            dest.blocked = true;
                            // The queue index advances with Utilities.LoopValue, bounded by the
                            // queue count, for the next free destination.
                            i = Utilities.LoopValue(i + 1, teleporting.Count);
                        }
                    }

                    // The queue is cleared even when no destination was free, so those objects
                    // have had TeleportRemove called and receive no copy.
                    teleporting.Clear();
                }

                foreach (Teleporter t in teleporters)
                {
                    // These snapshots feed the nOftouchingPrev check in the next round.
                    t.nOftouchingPrev = t.touchingBodies.Count;
                    t.updated = false;
                }

            }
        }

        bool OnCollision(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            // Every body is added, whatever its type. The pickup test only needs a count of
            // exactly one.
            touchingBodies.Add(fixtureB.Body);
            return true;
        }

        void OnSeparation(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            touchingBodies.Remove(fixtureB.Body);
        }

        bool OnCollisionDetector(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            // Counts bodies of any type, so even non-teleportable objects keep the pad blocked.
            nOfObjectsDetector++;
            return true;
        }

        void OnSeparationDetector(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            nOfObjectsDetector--;
        }
    }
}
