/*
 * Turns a laser hit into a signal source on its tile. LaserHit only sets a flag, and FixedUpdate
 * switches the source and sprite when that flag differs from the current state, then clears it.
 */
using Microsoft.Xna.Framework;

namespace CircuitCracker.LevelObjects
{
	class Detector : LevelObject, ILaserhitable
	{
		private bool receivedThisTick;
		private bool active;

		public Detector(LevelTile placedOn, int id) : base(placedOn, id, Sprites.DetectorInactive)
		{
			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
			collider = Game.world.CreateCircle(0.2f, 1, pos);
			collider.Tag = this;
		}



		public override void Reset()
		{
			placedOn.source = false;
			active = false;
			sprite.rect = Sprites.DetectorInactive;
		}

		public override void Destroy()
		{
			placedOn.source = false;
			base.Destroy();
		}

		public override void FixedUpdate()
		{
			if (receivedThisTick && !active)
			{
				placedOn.source = true;
				active = true;
				sprite.rect = Sprites.DetectorActive;
			}
			else if (active && !receivedThisTick)
			{
				placedOn.source = false;
				active = false;
				sprite.rect = Sprites.DetectorInactive;
			}

			// Clearing the flag each tick means the detector turns off on the first fixed tick
			// with no LaserHit since the last one.
			receivedThisTick = false;
		}


		public void LaserHit()
		{
			receivedThisTick = true;
		}
	}
}
