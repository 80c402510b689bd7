/*
 * Each sensor casts a ray one tile ahead every tick and records the nearest solid fixture, which
 * other code can read through GetSensorFixture. While something keeps calling SetActive, the
 * sensor makes its tile a signal source. Sensors are registered in a static list per object
 * colour. The received flag is a one-tick latch: FixedUpdate copies it into active and
 * placedOn.source, plays a sound when it changes, then clears it.
 */
using CircuitCracker.LevelObjects;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
	class RobotSensor : LevelObject
	{
		//*** Static vars ***//
		public static List<RobotSensor>[] robotSensors = new List<RobotSensor>[] {
			new List<RobotSensor>(), new List<RobotSensor>(), new List<RobotSensor>(), new List<RobotSensor>(), new List<RobotSensor>(),
			new List<RobotSensor>(), new List<RobotSensor>(), new List<RobotSensor>()
		};


		//*** Private vars ***//
		private Sprite decal;
		private Fixture hitFixture;
		private Vector2 lookingAt;
		private bool active;
		private bool received;


		//*** Constructor ***//
		public RobotSensor(LevelTile placedOn, int id) : base(placedOn, id, Sprites.RobotSensor)
		{
			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
			lookingAt = pos + FacingDirection();

			collider = Game.world.CreateRectangle(1, 1, 1, pos);
			collider.Tag = this;
			decal = new Sprite(Sprites.RobotSensorDecal, placedOn.pos, placedOn.ObjFacing, 1f);
			decal.color = LevelRenderer.colors[placedOn.GetObjectColor()];

			// The colour index selects one of the eight static lists, and Destroy removes the
			// sensor from the same list.
			robotSensors[placedOn.GetObjectColor()].Add(this);
		
		}


		//*** Functions ***//
		public override void Reset()
		{
			placedOn.source = false;
			active = false;

			hitFixture = null;
		}

		public override void Destroy()
		{
			placedOn.source = false;
			decal.Remove();
			robotSensors[placedOn.GetObjectColor()].Remove(this);
			base.Destroy();
		}

		public override void FixedUpdate()
		{
			hitFixture = null;

			// The ray runs from the sensor's centre to the centre of the tile it faces.
			Game.world.RayCast(RayCastCallback, collider.Position, lookingAt);

			// Play sound when signal changes
			if (received != active)
			{
				active = received;
				placedOn.source = received;
				AudioManager.PlayEffect(SoundEffects.sensor);
			}

			// SetActive must be called again before the next tick, or the sensor turns off.
			received = false;
		}

		public void SetActive()
		{
			received = true;
		}

		public Fixture GetSensorFixture()
		{
			return hitFixture;
		}

		float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
		{
			// Sensor fixtures are skipped, and clipping at fraction leaves the closest solid
			// fixture in hitFixture.
			if (fixture.IsSensor)
			{
				return -1;
			}

			hitFixture = fixture;
			return fraction;
		}
	}
}
