/*
 * A pushable crate with an octagonal body that breaks when damaged or hit by a laser, and fades
 * out and back in when teleported, each effect lasting 0.4.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker.LevelObjects
{
	class Crate : Moveable, IDamageable, ILaserhitable, ITeleportable
	{
		public Crate(LevelTile placedOn, int id)
			: base(placedOn, id, Sprites.CrateNormal, new tainicom.Aether.Physics2D.Common.Vertices(Utilities.ConstructOctogonal(0.48f, 0.32f)), 0.6f)
		{
			sprite.SetSortOrder(0.76f);
			Pushable = true;
		}


		public void Damage()
		{
			AudioManager.PlayEffect(SoundEffects.crateDestroy);
			Dissolve(0.4f);
		}

		/// <summary>
		/// A laser hit goes through Damage, so it also plays the destroy sound.
		/// </summary>
		public void LaserHit()
		{
			Damage();
		}

		public void TeleportAdd()
		{
			Materialize(0.4f);
		}

		public void TeleportRemove()
		{
			Teleport(0.4f);
		}
	}
}
