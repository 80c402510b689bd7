/*
 * Base for dynamic, rotation-locked physics objects that can be pushed, conveyed, dissolved or
 * materialized. The static Update reads keyboard and gamepad input once into the shared movedir
 * and speedModifier for subclasses to use. Each instance's FixedUpdate either advances an effect
 * counter that fades the sprite in or out through a shader, or applies conveyor velocity and
 * copies the body's position to the sprite. Reset parks the object at its tile with the collider
 * disabled until Enable turns it back on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker.LevelObjects
{
	abstract class Moveable : LevelObject
	{
		public bool Pushable { get; protected set; }
		public Vector2 position;
		public Vector2 conveyorDirection;
		public bool onActiveConveyor = false;
		/// <summary>
		/// Shared by all instances and rewritten by Update each frame; each axis ends up as -1, 0
		/// or 1.
		/// </summary>
		protected static Vector2 movedir = Vector2.Zero;
		protected static float speedModifier = 1;
		protected Shader defaultShader;
		private System.Action callback;

		/// <summary>
		/// Effects last 16 fixed ticks: effect counts down from 16 for dissolve or teleport and up
		/// from -16 for materialize, with 0 meaning idle.
		/// </summary>
		private const int maxEffect = 16;
		private int effect = 0;
		/// <summary>
		/// x, y and radius go into the sprite colour's red, green and blue channels while an effect
		/// runs.
		/// </summary>
		private float x;
		private float y;
		private float radius;


		public Moveable(LevelTile placedOn, int id, Rectangle rect, Vertices verts, float density)
			: base(placedOn, id, rect)
		{
			var pos = new Vector2(placedOn.pos.X, placedOn.pos.Y);
			collider = Game.world.CreatePolygon(verts, density, pos, 0, BodyType.Dynamic);
			collider.Tag = this;
			// High damping with zero friction and fixed rotation makes the body stop quickly once
			// pushing ends, rather than sliding or spinning.
			collider.LinearDamping = 25;
			collider.FixedRotation = true;
			collider.SetFriction(0);
		}



		private static bool sprinting;
		public static void Update()
		{
			bool toggleSprintButton = Input.GetButtonDown(Keys.Space) || Input.GetButtonDown(Keys.LeftShift) || Input.GetButtonDown(Buttons.X);
			bool sprintButton = Input.GetButton(Keys.Space) || Input.GetButton(Keys.LeftShift) || Input.GetButton(Buttons.X); 
			int sprintmode = Game.settings.sprintMode;
			// Mode 2 flips sprinting on each press. Other modes follow the held button, and mode 1
			// inverts it, so sprinting is the default and holding the button slows down.
			if (sprintmode == 2 && toggleSprintButton)
			{
				sprinting = !sprinting;
			}
			else if (sprintmode != 2)
			{
				sprinting = sprintButton ^ (sprintmode == 1);
			}
			speedModifier = sprinting ? 1 : 0.6f;

			// Opposite directions cancel: holding A and D gives -1 + 1 = 0.
			movedir.X = Input.GetButton(Keys.A) || Input.GetButton(Keys.Left) || Input.GetButton(Buttons.DPadLeft) || Input.GetButton(Buttons.LeftThumbstickLeft) ? -1 : 0;
			movedir.X += Input.GetButton(Keys.D) || Input.GetButton(Keys.Right) || Input.GetButton(Buttons.DPadRight) || Input.GetButton(Buttons.LeftThumbstickRight) ? 1 : 0;
			movedir.Y = Input.GetButton(Keys.W) || Input.GetButton(Keys.Up) || Input.GetButton(Buttons.DPadUp) || Input.GetButton(Buttons.LeftThumbstickUp) ? -1 : 0;
			movedir.Y += Input.GetButton(Keys.S) || Input.GetButton(Keys.Down) || Input.GetButton(Buttons.DPadDown) || Input.GetButton(Buttons.LeftThumbstickDown) ? 1 : 0;
		}

		public void SetTransform(Point pos, int facing)
		{
			SetTransform(new Vector2(pos.X, pos.Y), facing * facing2rad);
		}

		public virtual void SetTransform(Vector2 position, float rotation)
		{
			this.position = position;
			collider.SetTransform(position, rotation);
			sprite.position = position;
			sprite.rotation = rotation;
		}

		public override void Reset()
		{
			SetTransform(placedOn.pos, placedOn.ObjFacing);
			// Left disabled and asleep after Reset; Enable turns the collider back on.
			collider.Enabled = false;
			collider.Awake = false;
			effect = 0;
			sprite.color = Microsoft.Xna.Framework.Color.White;
			sprite.SetShader(defaultShader);
			sprite.SetEnabled(true);
			base.Reset();
		}

		public override void Enable()
		{
			collider.Enabled = true;
			base.Enable();
		}

		public override void FixedUpdate()
		{
			if (effect > 0)
			{
				// Delete animation
				sprite.color = new Microsoft.Xna.Framework.Color(x, y, radius, 1 - (effect / (float)maxEffect));
				if (effect == maxEffect)
				{
					// Collision is dropped on the first effect tick, so the fading object no
					// longer blocks others.
					collider.Enabled = false;
				}
				else if (effect == 1)
				{
					// On the last tick enabled is cleared and the sprite is hidden.
					enabled = false;
					sprite.SetEnabled(false);

				}
				effect--;
			}
			else if (effect < 0)
			{
				// Materialize animation
				sprite.color = new Microsoft.Xna.Framework.Color(x, y, radius, 1 + (effect / (float)maxEffect));
				if (effect == -1)
				{
					// On the final tick the callback runs and normal rendering is restored; effect
					// then reaches 0 and physics syncing resumes.
					callback?.Invoke();
					sprite.color = Microsoft.Xna.Framework.Color.White;
					sprite.SetShader(defaultShader);
				}
				effect++;
			}
			else
			{
				if (onActiveConveyor)
				{
					// A conveyor must set onActiveConveyor every tick, because the flag and
					// direction are cleared here. The push therefore stops one tick after contact
					// ends. Any non-zero direction is normalized, so the push always has magnitude
					// Conveyor.speed.
					if (conveyorDirection != Vector2.Zero)
					{
						conveyorDirection = Vector2.Normalize(conveyorDirection) * Conveyor.speed;
						collider.LinearVelocity += conveyorDirection;
					}
					onActiveConveyor = false;
				}
				conveyorDirection = Vector2.Zero;

				// Position is synced from the body only while no effect runs.
				position = collider.Position;
				sprite.position = position;
			}
		}

		protected void Dissolve(float radius)
		{
			sprite.SetShader(Shader.Dissolve);
			effect = maxEffect;
			SetShaderParams(radius);
		}

		protected void Materialize(float radius, System.Action callback = null)
		{
			sprite.SetShader(Shader.Materialize);
			effect = -maxEffect;
			SetShaderParams(radius, callback);
		}

		protected void Teleport(float radius)
		{
			sprite.SetShader(Shader.Teleport);
			effect = maxEffect;
			SetShaderParams(radius);
		}

		private void SetShaderParams(float radius, System.Action callback = null)
		{
			// The sprite rect's X and Y are divided by 256 before being passed on through the
			// colour.
			x = sprite.rect.X / 256f;
			y = sprite.rect.Y / 256f;
			this.radius = radius;
			this.callback = callback;
		}
	}
}
