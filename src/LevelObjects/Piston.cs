/*
 * Models a piston as a static base body and a dynamic head joined by a prismatic joint along the
 * facing direction. The joint motor drives the head out to a translation of 1 while any signal
 * reaches the tile, and back to 0 otherwise. A sound plays on each change of direction, and the
 * head sprite is copied from the head body every tick.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using tainicom.Aether.Physics2D.Dynamics.Joints;
using tainicom.Aether.Physics2D.Dynamics.Contacts;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
	class Piston : LevelObject
	{
		private const float motorSpeed = 4;
		private const float maxMotorForce = 200;

		private Sprite headSprite;
		private Body pistonHead;
		private PrismaticJoint pistonJoint;
		private bool active = false;

		public Piston(LevelTile placedOn, int id) : base(placedOn, id, Sprites.PistonBody)
		{
			Vector2 dir = FacingDirection();

			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
			collider = Game.world.CreateRectangle(1, 1, 1, pos);
			collider.Tag = this;

			pistonHead = Game.world.CreateRectangle(0.96f, 0.96f, 2, pos, 0, BodyType.Dynamic);
			pistonHead.Tag = this;

			// Both local anchors are zero, so translation measures how far the head's origin has
			// moved from the base's origin along dir.
			pistonJoint = JointFactory.CreatePrismaticJoint(Game.world, collider, pistonHead, pos, dir, false);
			pistonJoint.LocalAnchorA = Vector2.Zero;
			pistonJoint.LocalAnchorB = Vector2.Zero;
			// Base and head overlap when retracted, so collision between the two is turned off.
			pistonJoint.CollideConnected = false;
			pistonJoint.LimitEnabled = true;
			// Translation is clamped to the range 0 to 1 along dir.
			pistonJoint.SetLimits(0, 1);
			pistonJoint.MotorEnabled = true;
			pistonJoint.MaxMotorForce = maxMotorForce;
			// The negative speed makes the piston start retracted.
			pistonJoint.MotorSpeed = -motorSpeed;

			// The head draws at sort order 0.75, above the body at 0.74.
			sprite.SetSortOrder(0.74f);
			headSprite = new Sprite(Sprites.PistonHead, placedOn.pos, placedOn.ObjFacing, 0.75f, Microsoft.Xna.Framework.Color.Transparent);
		}


		public override void Reset()
		{
			active = false;
			pistonJoint.MotorSpeed = -motorSpeed;
			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);

			// Only the head's position and sprite are moved back here.
			pistonHead.Position = pos;
			headSprite.position = pos;
		}

		public override void Destroy()
		{
			headSprite.Remove();
			Game.world.Remove(pistonJoint);
			Game.world.Remove(pistonHead);
			base.Destroy();
		}

		public override void FixedUpdate()
		{
			headSprite.position = pistonHead.Position;

			for (int i = 0; i < 4; i++)
			{
				if (placedOn.signalStrength[i] != 0)
				{
					if (!active)
					{
						active = true;
						pistonJoint.MotorSpeed = motorSpeed;
						AudioManager.PlayEffect(SoundEffects.piston);
					}
					return;
				}
			}

			if (active)
			{
				active = false;
				pistonJoint.MotorSpeed = -motorSpeed;
				AudioManager.PlayEffect(SoundEffects.piston);
			}
		}
	}
}
