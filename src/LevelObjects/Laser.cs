/*
 * Drives a laser emitter that charges while its tile carries a signal and fires a physics ray once
 * fully charged. FixedUpdate raises powerLevel one step every powerIncreaseTicks ticks and swaps
 * the sprite frame. At the top level it starts the looping sound and calls RaycastLaser each tick,
 * which stretches a red beam sprite to the nearest non-sensor fixture and notifies that fixture's
 * owner through ILaserhitable. Losing the signal hides the beam, stops the sound and drains power
 * one level per period.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
	class Laser : LevelObject
	{
		private const int powerIncreaseTicks = 12;	// Ticks before the laser loads another level
		private int ticks = 0;
		private static readonly Rectangle[] laserSprites = {Sprites.Laser0, Sprites.Laser1, Sprites.Laser2, Sprites.Laser3};
		private int powerLevel;	// Between 0 and 3
		private int maxPowerLevel;
		private bool active;

		private static int nSoundsActive = 0;	// Static as to have only 1 instance of this effect playing at one time
		private bool soundActive;

		// Points where the laser is to be raycasted
		private Vector2 point1;
		private Vector2 point2;

		private Sprite beamSprite;

		// Laser hit detection
		private Fixture hitFixture;
		private Vector2 hitPoint;


		public Laser(LevelTile placedOn, int id) : base(placedOn, id, laserSprites[0])
		{
			float radians = placedOn.ObjFacing * facing2rad;

			Vector2 dir = FacingDirection();

			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
			point1 = pos + dir * 0.4f;
			point2 = pos + dir * 40;	// Some absurdly far away position

			collider = Game.world.CreateRectangle(0.4f, 0.8f, 1, pos, radians);
			collider.Tag = this;

			// With four frames maxPowerLevel is 3, so a full charge from zero takes 3 × 12 = 36
			// signalled ticks.
			maxPowerLevel = laserSprites.Length - 1;

			beamSprite = new Sprite(Sprites.Box, placedOn.pos);
			beamSprite.color = Microsoft.Xna.Framework.Color.Red;
			beamSprite.SetEnabled(false);
		}


		public override void Reset()
		{
			SoundOff();
			active = false;
			ticks = 0;
			powerLevel = 0;
			sprite.rect = laserSprites[0];
			beamSprite.SetEnabled(false);
		}
		public override void Destroy()
		{
			SoundOff();
			beamSprite.Remove();
			base.Destroy();
		}


		public override void FixedUpdate()
		{
			for (int i = 0; i < 4; i++)
			{
				// Any one of the four signal channels being non-zero counts as powered, and the
				// return below skips the power-down branch.
				if (placedOn.signalStrength[i] != 0)
				{
					if (powerLevel < maxPowerLevel)
					{
						ticks++;
						if (ticks >= powerIncreaseTicks)
						{
							ticks = 0;
							powerLevel++;
							sprite.rect = laserSprites[powerLevel];

							// Play sound when the laser becomes active
							if (powerLevel >= maxPowerLevel)
							{
								SoundOn();
								RaycastLaser();
							}
						}
					}
					else
					{
						RaycastLaser();
					}
					return;
				}
			}

			if (active)
			{
				SoundOff();
				active = false;
				beamSprite.SetEnabled(false);
			}

			// Draining starts from whatever ticks holds: right after a full charge ticks is 0, so
			// the first unpowered tick gives -1 and drops a level at once, then each further level
			// takes 12 ticks.
			if (powerLevel > 0)
			{
				ticks--;
				if (ticks <= 0)
				{
					ticks = powerIncreaseTicks;
					powerLevel--;
					sprite.rect = laserSprites[powerLevel];
				}
			}
		}

		private void RaycastLaser()
		{
			active = true;
			// Cleared so that a ray hitting nothing leaves hitFixture null and the beam sprite is
			// not repositioned.
			hitFixture = null;

			// Get overlapping stuff
			Game.world.RayCast(RayCastCallback, point1, point2);

			// Hit something
			if (hitFixture != null)
			{
				Vector2 center = (point1 + hitPoint) / 2;
				beamSprite.SetEnabled(true);
				beamSprite.position = center;
				// Scale spans the gap on each axis plus 0.04, divided by 32: point1 (0.4,0) and
				// hit (3,0) give centre (1.7,0) and scale (2.64/32, 0.04/32).
				beamSprite.scale = new Vector2(Math.Abs(point1.X - hitPoint.X) + 0.04f, Math.Abs(point1.Y - hitPoint.Y) + 0.04f) / 32;

				// Body.Tag holds the owning level object, since the constructors set collider.Tag
				// = this.
				if (hitFixture.Body.Tag is ILaserhitable laserhitable) laserhitable.LaserHit();
			}

		}

		/// <summary>
		/// Returning -1 makes the world skip sensor fixtures, and returning fraction clips the ray
		/// there, so after the cast hitFixture and hitPoint hold the closest solid hit.
		/// </summary>
		private float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
		{
			if (fixture.IsSensor)
			{
				return -1;
			}
			else
			{
				hitFixture = fixture;
				hitPoint = point;
				return fraction;
			}
		}



		private void SoundOn()
		{
			if (!soundActive)
			{
				// nSoundsActive counts sounding lasers across all instances, and soundActive keeps
				// each laser from counting itself twice.
				nSoundsActive++;
				AudioManager.PlayEffect(SoundEffects.laserStart);
				AudioManager.PlayEffect(SoundEffects.laser, 1f, false, true);
				soundActive = true;
			}
		}

		private void SoundOff()
		{
			if (soundActive)
			{
				nSoundsActive--;
				// The shared looping effect stops only when the last sounding laser turns off.
				if (nSoundsActive == 0)
				{
					AudioManager.StopEffect(SoundEffects.laser);
				}
				soundActive = false;
			}
		}
	}
}
