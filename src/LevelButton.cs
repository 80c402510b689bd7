/*
 * A one-tile button in the level: a sprite to draw plus a 1 by 1 rectangle body in Game.world
 * whose Tag points back at the button. The IClickable and IHoverable methods run the callbacks
 * passed in. Destroy must be called to take both the sprite and the body out.
 */
using System;
using CircuitCracker.LevelObjects;
using CircuitCracker.UI;
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Dynamics;

namespace CircuitCracker
{
    class LevelButton : IClickable, IHoverable
    {
        public readonly Point pos;

        private readonly Sprite sprite;
        private readonly Body body;
        private readonly string tooltip;
        private readonly Action onClick, onMouseEnter, onMouseExit;
        private bool disabled;

        public LevelButton(Point pos, Rectangle sprite, string tooltip, Action onClick, Action onMouseEnter = null, Action onMouseExit = null)
        {
            this.pos = pos;
            this.tooltip = tooltip;
            this.onClick = onClick;
            this.onMouseEnter = onMouseEnter;
            this.onMouseExit = onMouseExit;

            this.sprite = new Sprite(sprite, pos);
            body = Game.world.CreateRectangle(1, 1, 1, pos.ToVector2());
            body.Tag = this;
        }

        public void OnClick()
        {
            // A disabled button ignores only clicks; hovering still shows the tooltip and runs the
            // enter and exit callbacks.
            if (!disabled)
                onClick?.Invoke();
        }

        public void OnMouseEnter()
        {
            if (tooltip != null)
                CommonUI.ShowTooltip(tooltip, LevelRenderer.WorldToScreenPos(pos.ToVector2() + new Vector2(-0.5f, 0.75f)).ToPoint());
            onMouseEnter?.Invoke();
        }

        public void OnMouseExit()
        {
            CommonUI.HideTooltip();
            onMouseExit?.Invoke();
        }

        public void SetDisabled(bool disabled)
        {
            this.disabled = disabled;
            sprite.color = disabled ? Color.Gray : Color.White;
        }

        public void SetSpriteRect(Rectangle rect)
        {
            sprite.rect = rect;
        }

        public void Destroy()
        {
            sprite.Remove();
            Game.world.Remove(body);
        }
    }
}
