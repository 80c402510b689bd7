/*
 * A robot that drives itself from the wires on its tile: each physics tick it turns when a side
 * wire's signal switches on, and pushes forward while the forward wire carries signal. It then
 * casts a short ray ahead and activates same-colored sensors that match what it hit. While canWalk
 * is false (after damage or while teleporting), all of this is skipped but the decal still follows
 * the sprite. Touching a player damages that player.
 */
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
    class Robot : Moveable , IDamageable, ILaserhitable, ITeleportable
    {
        /// <summary>
        /// Drawn under the robot at sort order 1, apart from the body and decal sprites.
        /// </summary>
        Sprite baseSprite;
        Sprite decal;
        /// <summary>
        /// Nearest non-sensor fixture found by the latest ray cast, or null if none.
        /// </summary>
        Fixture hitFixture;

        const float speed = 7f;
        Vector2 lookDir;
        /// <summary>
        /// Wire direction indices relative to the tile's facing, each in 0..3.
        /// </summary>
        int iForward;
        int iTurnRight;
        /// <summary>
        /// Last signal state per turn wire, so a turn fires only on a rising edge, not every tick
        /// the wire stays powered.
        /// </summary>
        bool lastTurnRight;
        int iTurnAround;
        bool lastTurnAround;
        int iTurnLeft;
        bool lastTurnLeft;
        bool canWalk = true;

        public Robot(LevelTile placedOn, int id) : base(placedOn, id, Sprites.Robot, new Vertices(Utilities.ConstructOctogonal(0.3f, 0.25f)), 2f)
        {
            lookDir = FacingDirection();
            iForward = placedOn.ObjFacing;
            // With facing 3, right is 0, around is 1 and left is 2.
            iTurnRight = (iForward + 1) % 4;
            iTurnAround = (iForward + 2) % 4;
            iTurnLeft = (iForward + 3) % 4;
            collider.OnCollision += OnCollision;

            sprite.SetSortOrder(0.74f);
            decal = new Sprite(Sprites.RobotDecal, placedOn.pos, placedOn.ObjFacing, 0.74f);
            decal.color = LevelRenderer.colors[placedOn.GetObjectColor()];
            baseSprite = new Sprite(Sprites.RobotBase, placedOn.pos, placedOn.ObjFacing, 1f);
        }

        public override void Destroy()
        {
            baseSprite.Remove();
            decal.Remove();
            base.Destroy();
        }

        public override void SetTransform(Vector2 position , float rotation)
        {
            decal.position = position;
            decal.rotation = rotation;
            base.SetTransform(position, rotation);
        }

        public override void Reset()
        {
            canWalk = true;
            decal.SetEnabled(true);
            // Resets the heading only; the turn indices and rising-edge flags keep their values.
            lookDir = FacingDirection();
            base.Reset();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            decal.position = sprite.position;
            decal.rotation = sprite.rotation;

            if (canWalk)
            {
                int iTurn = 0;
                int iWire;

                // check wires for turns
                iWire = placedOn.GetWireLayer(iTurnRight);
                // A negative layer means the tile has no wire in that direction.
                if(iWire >= 0)
                {
                    bool signal = placedOn.signalStrength[iWire] > 0;
                    if (signal && !lastTurnRight)
                        iTurn += 1;
                    lastTurnRight = signal;
                }

                iWire = placedOn.GetWireLayer(iTurnAround);
                if (iWire >= 0)
                {
                    bool signal = placedOn.signalStrength[iWire] > 0;
                    if (signal && !lastTurnAround)
                        iTurn += 2;
                    lastTurnAround = signal;
                }

                iWire = placedOn.GetWireLayer(iTurnLeft);
                if (iWire >= 0)
                {
                    bool signal = placedOn.signalStrength[iWire] > 0;
                    if (signal && !lastTurnLeft)
                        iTurn += 3;
                    lastTurnLeft = signal;
                }

                // Turns add up: right plus around on one tick gives iTurn 3, the same as one left
                // turn.
                if (iTurn != 0)
                {
                    lookDir = Vector2.Transform(lookDir, Matrix.CreateRotationZ(iTurn * facing2rad));
                    lookDir.Normalize();
                    // Rebuilds the sprite angle from the heading: (0,-1) gives 0, (1,0) gives π/2,
                    // (-1,0) gives -π/2.
                    sprite.rotation = (float)System.Math.Acos(- lookDir.Y) * (lookDir.X < 0f ? -1 : 1);
                }

                iWire = placedOn.GetWireLayer(iForward);
                if (iWire >= 0 && placedOn.signalStrength[iWire] > 0)
                {
                    collider.LinearVelocity += lookDir * speed;
                    // Damping is higher while driving, which limits the speed the added push can
                    // build up.
                    collider.LinearDamping = 37f;
                }
                else
                    collider.LinearDamping = 25f;

                // Cleared first so a hit from an earlier tick cannot carry over.
                hitFixture = null;
                Game.world.RayCast(RayCastCallback,collider.Position, collider.Position + lookDir * 0.65f);
                foreach (RobotSensor sensor in RobotSensor.robotSensors[placedOn.GetObjectColor()])
                {
                    // Compares the types of the body tags, so a sensor matches any hit object of
                    // the same tag type, not only its own body.
                    if (sensor.GetSensorFixture()?.Body.Tag.GetType() == hitFixture?.Body.Tag.GetType())
                        sensor.SetActive();
                }                
            }
        }

        public void Damage()
        {
            canWalk = false;
            decal.SetEnabled(false);
            Dissolve(0.25f);
        }

        public void LaserHit()
        {
            Damage();
        }

        public void TeleportAdd()
        {
            canWalk = false;
            decal.SetEnabled(false);
            // Walking and the decal come back only when the materialize callback runs.
            Materialize(0.25f, () => { canWalk = true; decal.SetEnabled(true); });
        }

        public void TeleportRemove()
        {
            canWalk = false;
            decal.SetEnabled(false);
            Teleport(0.25f);
        }

        bool OnCollision(Fixture fixtureA, Fixture fixtureB, tainicom.Aether.Physics2D.Dynamics.Contacts.Contact contact)
        {
            if (fixtureB.Body.Tag is Player player)
            {
                player.Damage();
            }
            // Returning true keeps the contact, so the robot still collides physically.
            return true;
        }

        float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            // Returning -1 makes the ray ignore sensor fixtures.
            if (fixture.IsSensor)
                return -1f;

            hitFixture = fixture;
            // Returning the fraction clips the ray, so the last hit stored is the closest one.
            return fraction;
        }
    }
}
