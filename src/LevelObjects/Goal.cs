/*
 * Marks a tile the player must stand on to win. Each goal adds one to the shared maxScore, and a
 * player touching its small sensor adds one to score and checks for a win. Leaving or destroying
 * the goal takes that point back.
 */
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Dynamics;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace CircuitCracker.LevelObjects
{
	class Goal : LevelObject
	{
		private bool active;

		public Goal(LevelTile placedOn, int id) : base(placedOn, id, Sprites.Goal)
		{
			maxScore++;
			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
			collider = Game.world.CreateCircle(0.01f, 1, pos);
			collider.SetIsSensor(true);

			collider.OnCollision += OnCollision;
			collider.OnSeparation += OnSeparation;
		}


		public override void Destroy()
		{
			if (active)
			{
				score--;
				active = false;
			}

			maxScore--;
			base.Destroy();
		}

		public override void Reset()
		{
			completed = false;
			base.Reset();
		}


		private bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{
			// The active flag keeps one player contact from counting twice, and the 0.01 radius
			// means the player's body must reach the tile's centre.
			if (!active && fixtureB.Body.Tag is Player)
			{
				score++;
				active = true;
				CheckWin(false);
			}

			return true;
		}

		private void OnSeparation(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{
			if (active && fixtureB.Body.Tag is Player)
			{
				score--;
				active = false;
			}
		}
	}
}
