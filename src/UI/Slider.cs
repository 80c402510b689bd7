/*
 * A horizontal slider panel that holds a value from 0 to 1 and draws it as a white bar over a grey
 * track. UIElement's hover handling calls the pointer methods: hovering shows a border and widens
 * the track, and pressing shifts the slider down and right by one pixel. While the button is held,
 * Drag maps the mouse X to a new value and reports it through the callback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker.UI
{
    public class Slider : Panel, ISelectable
    {
        /// <summary>
        /// Inset of the track inside the panel; when hovered it shrinks to paddingHovered, so the
        /// track grows.
        /// </summary>
        private readonly int padding = 8;
        private readonly int paddingHovered = 4;
        private float percent;
        private Action<float> callback;

        private bool hovered;

        public Slider(Action<float> callback, int width, float value = 0) : this(callback, width, 25, value) { }

        public Slider(Action<float> callback, int width, int height, float value = 0) : base(width, height)
        {
            // The constructor only clamps the starting value and does not invoke the callback.
            percent = Utilities.Clamp(value, 0f, 1f);
            SetCallback(callback);
        }

        public void SetCallback(Action<float> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// The callback runs only when requested, and it receives the clamped value.
        /// </summary>
        public void SetValue(float value, bool callback = false)
        {
            percent = Utilities.Clamp(value, 0f, 1f);
            if (callback && this.callback != null)
                this.callback(percent);
        }

        public void PointerEnter()
        {
            ShowBorder(new Thickness(2), Color.White);
            hovered = true;
        }

        public void PointerExit()
        {
            HideBorder();
            hovered = false;
        }

        public void PointerDown()
        {
            ShowBorder(new Thickness(2, 1, 1, 2), Color.White);
            // Shifts by one pixel; PointerUp undoes it, so the two calls must stay paired.
            position += new Point(1, 1);
        }

        public void PointerUp()
        {
            ShowBorder(new Thickness(2), Color.White);
            position -= new Point(1, 1);
        }

        public void Select() { }

        public void Drag()
        {
            // Uses the hovered padding to match the track drawn while hovered. For example, with
            // rect X 100, width 208 and mouse X 154: (154-100-4)/200 = 0.25. SetValue clamps
            // positions outside the track.
            float percent = (float)(Input.GetMousePosition().X - rect.X - paddingHovered) / (rect.Width - 2 * paddingHovered);
            SetValue(percent, true);
        }

        internal override void Render(SpriteBatch spriteBatch, Texture2D tex)
        {
            base.Render(spriteBatch, tex);

            int p = hovered ? paddingHovered : padding;
            Point innerRect = new Point(rect.X + p, rect.Y + p);
            int width = rect.Width - p * 2;
            int height = rect.Height - p * 2;

            spriteBatch.Draw(tex, new Rectangle(innerRect, new Point(width, height)), Sprites.HalfBox, Color.DimGray);
            // The filled width is truncated to whole pixels.
            spriteBatch.Draw(tex, new Rectangle(innerRect, new Point((int)(percent * width), height)), Sprites.HalfBox, Color.White);
        }
    }
}
