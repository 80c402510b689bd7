/*
 * Pushes objects along a tile while any of the tile's four signal channels is on. A sensor body
 * adds overlapping Moveable bodies to a list and drops them on separation, and each active fixed
 * tick adds the facing direction to every listed entity and scrolls the sprite. One looping sound
 * is shared by all conveyors, with a static count setting its volume.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using tainicom.Aether.Physics2D.Dynamics;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace CircuitCracker.LevelObjects
{
	class Conveyor : LevelObject
	{
		private static int nSoundsActive = 0;	// Static as to have only 1 instance of this effect playing at one time
		/// <summary>
		/// True while this conveyor is counted in nSoundsActive, so each conveyor adds or removes
		/// at most one from the shared count.
		/// </summary>
		private bool soundActive = false;

		public const float speed = 2;
		private Vector2 direction;
		private List<Moveable> moveables = new List<Moveable>();

		private Rectangle movedSprite;


		public Conveyor(LevelTile placedOn, int id) : base(placedOn, id, Sprites.Conveyor)
		{
			float radians = placedOn.ObjFacing * facing2rad;

			direction = FacingDirection();

			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
			// A 0.5 by 0.9 sensor turned to the tile's facing, so overlaps only fire the callbacks
			// and push nothing apart.
			collider = Game.world.CreateRectangle(0.5f, 0.9f, 1, pos, radians);
			collider.SetIsSensor(true);
			collider.OnCollision += OnCollision;
			collider.OnSeparation += OnSeparation;
			movedSprite = Sprites.Conveyor;
		}


		public override void Reset()
		{
			SoundOff();
			sprite.rect = Sprites.Conveyor;
			movedSprite = Sprites.Conveyor;
		}


		public override void Destroy()
		{
			SoundOff();
			base.Destroy();
		}


		public override void FixedUpdate()
		{
			for (int i = 0; i < 4; i++)
			{
				if (placedOn.signalStrength[i] != 0)
				{
					Move();
					SoundOn();
					return;
				}
			}

			SoundOff();
		}

		private void Move()
		{
			foreach (var entity in moveables)
			{
				if (entity == null)
				{
					moveables.Remove(entity);
				}
				else
				{
					entity.conveyorDirection += direction;
					// Adding 0.5 and truncating rounds each coordinate, so only an entity centred
					// on this tile is flagged, e.g. x 3.4 gives 3 and x 3.6 gives 4.
					if ((int)(entity.position.X + 0.5f) == placedOn.pos.X && (int)(entity.position.Y + 0.5f) == placedOn.pos.Y)
					{
						entity.onActiveConveyor = true;
					}
				}
			}

			// Moves the source rectangle down one pixel per active tick and wraps to the first
			// frame once Y reaches 192.
			if (movedSprite.Y >= 192) movedSprite.Y = Sprites.Conveyor.Y;
			else movedSprite.Y++;

			sprite.rect = movedSprite;
		}

		private bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{
			if (fixtureB.Body.Tag is Moveable m)
				moveables.Add(m);
			return true;
		}

		private void OnSeparation(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{
			if (fixtureB.Body.Tag is Moveable m)
				moveables.Remove(m);
		}



		private void SoundOn()
		{
			if (!soundActive)
			{
				// Volume rises with the number already playing: with 8 active it is 0.1 + 8/80 =
				// 0.2, and from 64 on it is fixed at 0.9.
				float volume = nSoundsActive >= 64 ? 0.9f : 0.1f + (nSoundsActive / 80f);
				nSoundsActive++;
				AudioManager.PlayEffect(SoundEffects.conveyor, volume, false, true);
				soundActive = true;
			}
		}

		private void SoundOff()
		{
			if (soundActive)
			{
				nSoundsActive--;
				float volume = nSoundsActive >= 64 ? 0.9f : 0.1f + (nSoundsActive / 80f);

				// The last conveyor to stop ends the sound, otherwise it is played again at the
				// volume for the lowered count.
				if (nSoundsActive == 0)
				{
					AudioManager.StopEffect(SoundEffects.conveyor);
				}
				else
				{
					AudioManager.PlayEffect(SoundEffects.conveyor, volume, false, true);
				}

				soundActive = false;
			}
		}
	}
}
