/*
 * Opens a door while any signal channel is on and closes it when signals stop. A solid body blocks
 * passage and a smaller sensor counts overlapping fixtures. State moves one of four frames per
 * fixed tick, so a full open or close takes three ticks.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using tainicom.Aether.Physics2D.Dynamics;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace CircuitCracker.LevelObjects
{
	class Door : LevelObject
	{
		private Body sensor;
		private static readonly Rectangle[] doorSprites = { Sprites.Door0, Sprites.Door1, Sprites.Door2, Sprites.Door3 };
		private int doorState;	// Between 0 and 3
		private int nOfObjects = 0;
		private int maxState;

		public Door(LevelTile placedOn, int id) : base(placedOn, id, doorSprites[0])
		{
			maxState = doorSprites.Length - 1;	// Maximum door state, i.e. fully open

			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
			collider = Game.world.CreateRectangle(1, 1, 1, pos);
			collider.Tag = this;

			// A 0.6 by 0.6 sensor on the same spot tracks what is standing in the doorway.
			sensor = Game.world.CreateRectangle(0.6f, 0.6f, 1, pos, placedOn.ObjFacing * facing2rad);
			sensor.SetIsSensor(true);

			sensor.OnCollision += OnCollision;
			sensor.OnSeparation += OnSeparation;
		}

		public override void Reset()
		{
			collider.Enabled = true;
			doorState = 0;
			sprite.rect = doorSprites[0];
		}

		public override void Destroy()
		{
			Game.world.Remove(sensor);
			base.Destroy();
		}

		public override void FixedUpdate()
		{
			for (int i = 0; i < 4; i++)
			{
				// Open the door if any of its signals are on
				if (placedOn.signalStrength[i] != 0)
				{
					if (doorState < maxState)
					{
						if (doorState == 0)	// Door started opening, play sound
						{
							AudioManager.PlayEffect(SoundEffects.doorOpen);
						}
						// The solid body is disabled on the first opening step, so objects can
						// pass before the door is fully open.
						collider.Enabled = false;
						doorState++;
						sprite.rect = doorSprites[doorState];
					}
					return;
				}
			}

			// No signal, close door if open and no objects on it
			if (doorState > 0 && nOfObjects <= 0)
			{
				if (doorState == maxState)
				{
					AudioManager.PlayEffect(SoundEffects.doorClose);
				}
				// Closing waits until no fixture overlaps the sensor and re-enables the solid body
				// on the first step down, so nothing is shut inside the door.
				collider.Enabled = true;
				doorState--;
				sprite.rect = doorSprites[doorState];
			}
		}


		bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{
			// Counts every fixture that touches the sensor, of any kind, and OnSeparation takes it
			// back off.
			nOfObjects++;
			return true;
		}

		void OnSeparation(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{
			nOfObjects--;
		}
	}
}
