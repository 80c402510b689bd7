/*
 * A tile object that, when a signal arrives, puts a movable object back to its reset state and
 * enables it on the tile it comes from. A small sensor circle one tile ahead records the bodies
 * touching it. On each fixed step these decide the arrow colour: green when nothing is there or
 * the objects belong to the faced tile, yellow when all of them come from one other tile, and red
 * when they come from different tiles. A reset is refused, and the arrow blinks red, when another
 * solid body overlaps the origin tile.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Dynamics;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace CircuitCracker.LevelObjects
{
    class Resetor : LevelObject
    {
        static Color
            good = new Color(0, 174, 64),
            okay = new Color(255, 204, 6),
            error = new Color(230, 38, 38);

        Body objectDetector;
        Sprite arrowSprite;
        /// <summary>
        /// Bodies currently touching the sensor, kept up to date by its collision and separation
        /// handlers.
        /// </summary>
        List<Body> bodyList = new List<Body>();
        /// <summary>
        /// The tile one step in the facing direction, where the sensor sits.
        /// </summary>
        Point lookingAt;
        /// <summary>
        /// Steps left in the blocked blink; set to 40 when a reset is refused.
        /// </summary>
        int blockBlinks;
        /// <summary>
        /// Edge flag so that a held signal triggers only one reset attempt.
        /// </summary>
        bool active;

        public Resetor(LevelTile placedOn, int id) : base(placedOn, id, Sprites.Reseter)
        {
            Vector2 facingDir = FacingDirection();
            Vector2 pos = placedOn.pos.ToVector2();
            lookingAt = (pos + facingDir).ToPoint();

            // A static one-by-one body on the object's own tile, so it blocks movement like a
            // wall.
            collider = Game.world.CreateRectangle(1, 1, 1, pos, 0, BodyType.Static);
            collider.Tag = this;

            objectDetector = Game.world.CreateCircle(0.2f, 1, pos + facingDir, BodyType.Static);
            objectDetector.SetIsSensor(true);
            objectDetector.OnCollision += OnCollision;
            objectDetector.OnSeparation += OnSeparation;

            arrowSprite = new Sprite(Sprites.ReseterArrow, placedOn.pos, placedOn.ObjFacing, 0.6f, good);
        }

        public override void Destroy()
        {
            Game.world.Remove(objectDetector);
            arrowSprite.Remove();
            base.Destroy();
        }

        public override void FixedUpdate()
        {
            ResetPossible(out var position, out var valid);
            if (valid)
            {
                if (position == lookingAt)
                    arrowSprite.color = good;
                else
                    arrowSprite.color = okay;
            }
            else
                arrowSprite.color = error;

            if (blockBlinks > 0)
            {
                // This overrides the colour chosen above. Starting from 40, the counts 39 to 30
                // and 19 to 10 give the brighter red, and the rest give the dim red.
                arrowSprite.color = blockBlinks % 20 >= 10 ? error * 0.8f : error * 0.2f;
                blockBlinks--;
            }

            // Any nonzero input side counts as powered. A reset is tried only on the step the
            // signal appears, and active stays set until every side is zero again, so an invalid
            // state is not retried while the signal is held.
            for (int i = 0; i < 4; i++)
            {
                if (placedOn.signalStrength[i] != 0)
                {
                    if (!active)
                    {
                        active = true;
                        if (valid)
                            TryResetObject(position);
                    }
                    return;
                }
            }
            active = false;
        }

        /// <summary>
        /// Bodies whose Tag is not a Moveable are ignored. With none present, position stays
        /// lookingAt and valid stays true.
        /// </summary>
        void ResetPossible(out Point position, out bool valid)
        {
            bool first = true;
            position = lookingAt;
            valid = true;

            foreach (var item in bodyList)
            {
                if (item.Tag is Moveable moveable)
                {
                    if (first)
                    {
                        first = false;
                        // The first moveable's tile becomes the candidate; any later one from a
                        // different tile makes the reset ambiguous.
                        position = moveable.placedOn.pos;
                    }
                    else if (moveable.placedOn.pos != position)
                    {
                        valid = false;
                        break;
                    }
                }
            }
        }

        void TryResetObject(Point origin)
        {
            Vector2 vec = origin.ToVector2();

            // check surrounding
            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    // Samples a 3x3 grid of points 0.4 units apart around the tile centre, from
                    // (x-0.4, y-0.4) to (x+0.4, y+0.4).
                    Fixture fixture = Game.world.TestPoint(vec + new Vector2(i * 0.4f, j * 0.4f));
                    if (fixture == null || fixture.IsSensor)
                        continue;
                    // Sensors and objects whose own tile is the origin do not block, since those
                    // are the objects being reset.
                    if (fixture.Body.Tag is LevelObject levelObj && levelObj.placedOn.pos == origin)
                        continue;
                    blockBlinks = 40;
                    return;
                }
            }

            AudioManager.PlayEffect(SoundEffects.reset, 1, true);

            // The first moveable from the origin tile in BodyList order is reset and enabled; any
            // others from that tile are disabled, so one copy remains active.
            bool first = true;
            foreach (var item in Game.world.BodyList)
            {
                if (item.Tag is Moveable moveable && moveable.placedOn.pos == origin)
                {
                    if (first)
                    {
                        moveable.Reset();
                        moveable.Enable();
                        first = false;
                        continue;
                    }
                    moveable.enabled = false;
                }
            }
        }

        /// <summary>
        /// Returning true keeps the contact active.
        /// </summary>
        bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            bodyList.Add(fixtureB.Body);
            return true;
        }

        void OnSeparation(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            bodyList.Remove(fixtureB.Body);
        }
    }
}
