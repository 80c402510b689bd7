/*
 * Reusable widgets and a static overlay manager for the game's screen-space UI. Button turns
 * pointer events into a border highlight, a one-pixel press offset and a callback, and Dropdown
 * builds on it to open an option list over a dimmed full-screen button. CommonUI keeps one
 * tooltip, one image tooltip and a queue of titles and dialog boxes. It shows the queued items one
 * at a time while the game is paused behind a dark blocker. HorizontalLayout sizes and places
 * children left to right, and Image draws a texture region.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace CircuitCracker.UI
{
    /// <summary>
    /// Clickable text box: Select runs the callback, and the pointer handlers change the border and
    /// offset only while animation is on.
    /// </summary>
    public class Button : TextBox, ISelectable
    {
        private Action callback;
        /// <summary>
        /// When false, PointerEnter, PointerDown and PointerUp leave the look and position
        /// untouched, but PointerExit still hides the border.
        /// </summary>
        private bool animate = true;

        public Button(string text, Action callback = null) : base(text, false) { SetCallback(callback); }
        public void SetCallback(Action callback) { this.callback = callback; }
        public void SetAnimation(bool active) { this.animate = active; }

        public virtual void Select() { callback?.Invoke(); }
        public void PointerEnter() { if (animate) ShowBorder(new Thickness(2), Color.White); }
        public void PointerExit() { HideBorder(); }
        /// <summary>
        /// Moves the button down-right by one pixel and thins its bottom and right border so it
        /// looks pressed; PointerUp restores the full border and moves it back by the same amount.
        /// </summary>
        public void PointerDown() { if (animate) { ShowBorder(new Thickness(2, 1, 1, 2), Color.White); position += new Point(1, 1); } }
        public void PointerUp() { if (animate) { ShowBorder(new Thickness(2), Color.White); position -= new Point(1, 1); } }
        public void Drag() { }
    }

    internal class CommonUI
    {
        /// <summary>
        /// Callback of the queued item now on screen; it runs when that title expires or that
        /// dialog box closes.
        /// </summary>
        static Action callback;
        /// <summary>
        /// Seconds left on the current title; Update counts down only while this is above zero.
        /// </summary>
        static float duration;
        /// <summary>
        /// True from the first queued item until the queue runs empty, which keeps HideBlocker from
        /// removing the dark overlay partway through a sequence.
        /// </summary>
        static bool showing;

        private enum QueueType { DialogBox, Title }
        private class QueueData
        {
            internal readonly Action callback;
            internal readonly QueueType type;
            internal readonly string text;
            internal readonly float duration;
            internal QueueData(string text, Action callback, QueueType type, float duration = 0)
            {
                this.text = text;
                this.callback = callback;
                this.type = type;
                this.duration = duration;
            }
        }

        static Queue<QueueData> queue = new Queue<QueueData>();

        static Panel blocker;

        static TextBox title;

        static TextBox tooltip;

        static VerticalLayout imageTooltip;
        static TextBox imageTooltipText;
        static Image imageTooltipImage;

        static VerticalLayout dialogBox;
        static TextBox dialogBoxText;

        /// <summary>
        /// Must run before any other member, since every element field starts null.
        /// </summary>
        public static void Init()
        {
            blocker = UIBuilder.Anchors(new Panel(new Color(Color.Black, 0.4f)), AnchorX.Stretch, AnchorY.Stretch);
            title = UIBuilder.Anchors(new TextBox("", true), AnchorX.Center, AnchorY.Center);
            tooltip = new TextBox("", false);
            tooltip.SetVisible(false);
            imageTooltipText = UIBuilder.Anchor(new TextBox("", false), AnchorX.Stretch);
            imageTooltipImage = UIBuilder.Anchor(new Image(Sprites.None, Color.White), AnchorX.Stretch);
            imageTooltip = new VerticalLayout(0, imageTooltipText, imageTooltipImage);
            imageTooltip.SetVisible(false);
            dialogBoxText = new TextBox("", false);
            // The Ok button closes the box through CloseDialogBox, the same path that Enter or the
            // A button take in Update.
            dialogBox = UIBuilder.Anchors(new VerticalLayout(5,
                dialogBoxText,
                UIBuilder.Anchor(new Button("Ok", CloseDialogBox), AnchorX.Right)), AnchorX.Center, AnchorY.Center);
            dialogBox.SetVisible(false);
        }

        public static void ShowTooltip(string text, Point position)
        {
            tooltip.SetText(text, false);
            tooltip.SetPosition(position);
            tooltip.SetVisible(true);
        }

        public static void HideTooltip()
        {
            tooltip.SetVisible(false);
            imageTooltip.SetVisible(false);
        }

        public static void ShowImageTooltip(string text, Texture2D texture, Rectangle sourceRect, Point pos, int altY)
        {
            imageTooltipText.SetText(text, false);
            imageTooltipImage.SetImage(texture, sourceRect, Color.White);

            //Clamp tooltip inside screen
            Rectangle rootRect = UIElement.RootRect();
            // Shifts the tooltip left by however much it would overflow the right edge; with a
            // root width of 320, a tooltip width of 100 and X at 260, it moves left by 40 to 220.
            pos.X -= Math.Max(0, pos.X + imageTooltip.Width() - rootRect.Width);
            // If it would run past the bottom, it is placed so that its bottom edge sits at altY
            // instead.
            if (pos.Y + imageTooltip.Height() > rootRect.Height) pos.Y = altY - imageTooltip.Height();

            imageTooltip.SetPosition(pos);
            imageTooltip.SetVisible(true);
        }

        public static void ShowBlocker() {
            blocker.SetVisible(true);
        }

        /// <summary>
        /// Ignored while queued titles or dialogs are showing, so the blocker stays up for them.
        /// </summary>
        public static void HideBlocker() {
            if (!showing) blocker.SetVisible(false);
        }
        
        /// <summary>
        /// The title waits its turn in the queue, hides after duration seconds of Update time, and
        /// then its callback runs.
        /// </summary>
        public static void ShowTitle(string text, float duration = 2, Action callback = null)
        {
            queue.Enqueue(new QueueData(text, callback, QueueType.Title, duration));
            TryShow();
        }

        public static void ShowDialogBox(string text, Action callback = null)
        {
            queue.Enqueue(new QueueData(text, callback, QueueType.DialogBox));
            TryShow();
        }

        /// <summary>
        /// Hides the box before running the callback, so a callback that queues another item has it
        /// shown by the ShowNext call that follows.
        /// </summary>
        static void CloseDialogBox()
        {
            dialogBox.SetVisible(false);
            callback?.Invoke();
            ShowNext();
        }

        /// <summary>
        /// Starts a sequence only when none is running; otherwise the new item just waits until
        /// ShowNext reaches it.
        /// </summary>
        static void TryShow()
        {
            if (!showing)
            {
                showing = true;
                blocker.SetVisible(true);
                Game.paused = true;
                ShowNext();
            }
        }

        /// <summary>
        /// Shows the next queued item, or ends the sequence by clearing showing, hiding the blocker
        /// and unpausing the game.
        /// </summary>
        static void ShowNext()
        {
            if (queue.Count > 0)
            {
                QueueData data = queue.Dequeue();
                // Overwrites the shared callback; every caller runs the previous item's callback
                // before reaching this.
                callback = data.callback;

                switch (data.type)
                {
                    case QueueType.DialogBox:
                        AudioManager.PlayEffect(SoundEffects.message, 1f, true, false);
                        dialogBoxText.SetText(data.text, false);
                        dialogBox.SetVisible(true);
                        break;
                    case QueueType.Title:
                        title.SetText(data.text, true);
                        title.SetVisible(true);
                        // Arms the countdown in Update; a dialog box leaves duration alone and
                        // waits for input instead.
                        duration = data.duration;
                        break;
                }
            }
            else
            {
                showing = false;
                blocker.SetVisible(false);
                Game.paused = false;
            }
        }

        /// <summary>
        /// Advances the title timer and closes the dialog box on Enter or A; both paths run the
        /// item's callback and then move on to the next item.
        /// </summary>
        public static void Update(float deltaTime)
        {
            if (duration > 0)
            {
                duration -= deltaTime;
                if (duration <= 0)
                {
                    title.SetVisible(false);
                    callback?.Invoke();
                    ShowNext();
                }
            }
            if (dialogBox.Visible)
            {
                if (Input.GetButtonDown(Microsoft.Xna.Framework.Input.Keys.Enter)
                    || Input.GetButtonDown(Microsoft.Xna.Framework.Input.Buttons.A))
                {
                    CloseDialogBox();
                }
            }
        }
    }

    /// <summary>
    /// Shows the current option as its text and, when selected, opens a list of option buttons laid
    /// over a dimmed full-screen button whose own selection just hides it.
    /// </summary>
    public class Dropdown : Button
    {
        VerticalLayout menu;
        Button blocker;
        /// <summary>
        /// Receives the chosen option index; this is separate from the base Button callback, which
        /// is left null.
        /// </summary>
        Action<int> callback;

        string[] options;
        int current;

        public Dropdown(string[] options, int selected = 0, Action<int> callback = null) : base("", null)
        {
            // Stretched over its whole area as a backdrop, with animation off so hovering it draws
            // no border.
            blocker = UIBuilder.Anchors(new Button("", Hide), AnchorX.Stretch, AnchorY.Stretch);
            blocker.SetBackgroundColor(Color.Black * 0.5f);
            blocker.SetAnimation(false);
            SetCallback(callback);
            SetOptions(options, selected);
        }

        public void SetOptions(string[] options, int selected = 0)
        {
            this.options = options;
            this.current = Utilities.Clamp(selected, 0, options.Length - 1);
            Button[] buttons = new Button[options.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                // Copies the loop index so that each lambda keeps its own value instead of sharing
                // the loop's final one.
                int j = i;
                buttons[i] = new Button(options[i], () => SetValue(j, true));
                buttons[i].SetAnchors(AnchorX.Stretch, AnchorY.Top);
            }
            menu?.Remove();
            menu = new VerticalLayout(2, buttons);
            menu.SetParent(blocker);
            SetValue(current, false);
        }

        public void SetCallback(Action<int> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Clamps value into the option range, so 7 with three options selects index 2; when a
        /// callback is requested it receives the clamped index.
        /// </summary>
        public void SetValue(int value, bool callback = false)
        {
            current = Utilities.Clamp(value, 0, options.Length - 1);
            if (callback && this.callback != null) this.callback(current);
            SetText(options[current], false);
            Hide();
        }

        /// <summary>
        /// Replaces the base behaviour: no Action callback runs, and the menu opens instead.
        /// </summary>
        public override void Select()
        {
            // Places the list one pixel left of the dropdown and one pixel below its bottom edge.
            menu.SetPosition(new Point(rect.X - 1, rect.Y + Height() + 1));
            blocker.SetVisible(true);
            blocker.SetParent(null);
        }

        void Hide()
        {
            blocker.SetVisible(false);
        }
    }

    public class HorizontalLayout : UIElement
    {
        readonly int spacing;

        public HorizontalLayout(int spacing, params UIElement[] children) : base(children)
        {
            this.spacing = spacing;
        }

        public override int Height()
        {
            int height = 0;
            foreach (UIElement child in children) height = Math.Max(height, child.Height());
            return height;
        }
        public override int Width()
        {
            // Starts at minus one spacing because spacing goes only between children; with spacing
            // 2, margin 1 and widths 10 and 20, the result is -2 + 14 + 24 = 36.
            int width = -spacing;
            foreach (UIElement child in children) width += child.Width() + child.margin * 2 + spacing;
            return width;
        }

        internal override void Render(SpriteBatch spriteBatch, Texture2D texture) { }

        internal override void RenderBase(SpriteBatch spriteBatch, Texture2D tex, Rectangle view)
        {
            if (Visible)
            {
                CalcRect(view);

                // Running X offset of the next child, advanced by the same amounts that Width
                // adds, so placement matches the reported width.
                int totalX = 0;
                for (int i = 0; i < children.Count; i++)
                {
                    int width = children[i].Width();
                    Rectangle cView = new Rectangle(rect.X + totalX, rect.Y, width, rect.Height);
                    children[i].RenderBase(spriteBatch, tex, cView);
                    totalX += width + spacing + children[i].margin * 2;
                }
            }
        }
    }

    /// <summary>
    /// Panel that draws a region of a texture; its size is that region's size.
    /// </summary>
    public class Image : Panel
    {
        Texture2D texture;
        Rectangle sourceRect;
        Color color;

        public Image(Texture2D texture, Color color) : this(texture, texture.Bounds, color) { }

        public Image(Texture2D texture, Rectangle sourceRect, Color color)
        {
            SetImage(texture, sourceRect, color);
        }

        public Image(Rectangle sourceRect, Color color)
        {
            SetImage(sourceRect, color);
        }

        public void SetImage(Texture2D texture, Rectangle sourceRect, Color color)
        {
            this.texture = texture;
            SetImage(sourceRect, color);
        }

        public void SetImage(Rectangle sourceRect, Color color)
        {
            this.sourceRect = sourceRect;
            this.color = color;
        }

        public override int Width()
        {
            return sourceRect.Width;
        }

        public override int Height()
        {
            return sourceRect.Height;
        }

        internal override void Render(SpriteBatch spriteBatch, Texture2D tex)
        {
            base.Render(spriteBatch, tex);
            // With its own texture, the region is drawn at its source size at the rect's top-left;
            // otherwise it is taken from the passed texture and stretched across the whole rect.
            if (texture != null)
                spriteBatch.Draw(texture, new Rectangle(rect.Location, sourceRect.Size), sourceRect, color);
            else spriteBatch.Draw(tex, rect, sourceRect, color);
        }
    }
}
