/*
 * The base of the UI tree. Each new element is attached to a shared, stretched, transparent root,
 * and UpdateAll and RenderAll walk the tree from there. Update marks the last matching visible
 * element in tree order as hovered; UpdateAll then sends enter and exit events and drives press,
 * select and drag for ISelectable elements. Each rect is recomputed from the parent's rect,
 * position, anchors and margin during rendering, so hit tests use the rects from the last render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CircuitCracker.UI
{
    public abstract class UIElement
    {
        /// <summary>
        /// Built during static initialization; the static constructor clears blocksMouse so the
        /// root never becomes hovered.
        /// </summary>
        private static readonly UIElement root = new Panel(Color.Transparent).Anchors(AnchorX.Stretch, AnchorY.Stretch);

        private static UIElement lastHovered;
        private static UIElement hovered;
        /// <summary>
        /// Set while a press that began on a selectable element is held, so no other element can
        /// take the hover and drag input keeps going to the pressed one.
        /// </summary>
        private static bool mouseCaptured;

        public int margin;
        protected UIElement parent;
        protected List<UIElement> children = new List<UIElement>();
        protected Rectangle rect;
        protected Point position;

        protected AnchorX anchorX;
        protected AnchorY anchorY;

        private bool visible = true;
        public bool Visible { get { return visible; } }

        private bool blocksMouse = true;
        /// <summary>
        /// True from a press on this element until the release.
        /// </summary>
        private bool selectStart;

        static UIElement()
        {
            root.blocksMouse = false;
        }

        internal UIElement()
        {
            parent = root;
            // The root is null only while the root itself is being built, so the root gets no
            // parent.
            if (root != null)
                root.children.Add(this);
        }

        public UIElement(UIElement[] children) : this()
        {
            // The given children are moved off the root and onto this element.
            if (children != null)
                foreach (var c in children)
                    c.SetParent(this);
        }

        public static bool IsMouseOverUI()
        {
            return hovered != null;
        }

        public static Rectangle RootRect()
        {
            return root.rect;
        }

        private void UpdateHovered(ISelectable selectable)
        {
            if (Input.GetButtonDown(MouseButton.Left))
            {
                selectable.PointerDown();
                selectStart = true;
                mouseCaptured = true;
            }
            if (selectStart && Input.GetButtonUp(MouseButton.Left))
            {
                // Select fires only if the release happens over the element; PointerUp runs either
                // way.
                if (rect.Contains(Input.GetMousePosition()))
                    selectable.Select();
                selectable.PointerUp();
                selectStart = false;
                mouseCaptured = false;
            }

            // Drag is called on every update while the press is held, including the frame of the
            // press.
            if (selectStart)
                selectable.Drag();
        }

        public static void UpdateAll(float deltaTime)
        {
            // hovered is rebuilt from scratch each call by the tree walk below.
            lastHovered = hovered;
            hovered = null;
            root.Update(deltaTime);
            if (lastHovered != hovered)
            {
                if (lastHovered is ISelectable)
                    (lastHovered as ISelectable).PointerExit();
                if (hovered is ISelectable)
                    (hovered as ISelectable).PointerEnter();
            }
            // Press handling reaches only the hovered element, which stays the pressed one while
            // selectStart holds.
            if (hovered is ISelectable)
                hovered.UpdateHovered(hovered as ISelectable);
        }

        protected virtual void Update(float deltaTime)
        {
            // A pressed element keeps the hover even when the mouse leaves it. Otherwise the
            // element must block the mouse and contain the pointer, and no press may be captured
            // elsewhere.
            if (selectStart || (!mouseCaptured && blocksMouse && rect.Contains(Input.GetMousePosition())))
                hovered = this;

            // Hidden elements and their whole subtrees are skipped.
            for (int i = 0; i < children.Count; i++)
                if (children[i].visible)
                    children[i].Update(deltaTime);
        }

        public static void RenderAll(SpriteBatch spriteBatch, Texture2D tex, Rectangle view)
        {
            spriteBatch.Begin();

            root.RenderBase(spriteBatch, tex, view);

            spriteBatch.End();
        }

        abstract internal void Render(SpriteBatch spriteBatch, Texture2D texture);

        internal virtual void RenderBase(SpriteBatch spriteBatch, Texture2D tex, Rectangle view)
        {
            if (visible)
            {
                CalcRect(view);

                Render(spriteBatch, tex);

                for (int i = 0; i < children.Count; i++)
                    children[i].RenderBase(spriteBatch, tex, rect);
            }
        }

        protected void CalcRect(Rectangle view)
        {
            // Starts at the view's origin plus position, then anchors add offsets. For example, a
            // view of 800 wide with width 200 gives X += 300 for Center, and X += 590 for Right
            // with margin 10.
            rect = new Rectangle(view.Location + position, new Point(Width(), Height()));

            switch (anchorX)
            {
                case AnchorX.Left:
                    rect.X += margin;
                    break;
                case AnchorX.Center:
                    rect.X += (view.Width - rect.Width) / 2;
                    break;
                case AnchorX.Right:
                    rect.X += view.Width - rect.Width - margin;
                    break;
                case AnchorX.Stretch:
                    rect.X += margin;
                    int newWidth = view.Width - 2 * margin;
                    // Stretch only widens; an element already wider than the view keeps its width.
                    if (rect.Width < newWidth) rect.Width = newWidth;
                    break;
            }
            switch (anchorY)
            {
                case AnchorY.Top:
                    rect.Y += margin;
                    break;
                case AnchorY.Center:
                    rect.Y += (view.Height - rect.Height) / 2;
                    break;
                case AnchorY.Bottom:
                    rect.Y += view.Height - rect.Height - margin;
                    break;
                case AnchorY.Stretch:
                    rect.Y += margin;
                    int newHeight = view.Height - 2 * margin;
                    if (rect.Height < newHeight) rect.Height = newHeight;
                    break;
            }
        }

        public void SetParent(UIElement element)
        {
            // A null parent means the root.
            if (element == null)
                element = root;
            parent.children.Remove(this);
            parent = element;
            parent.children.Add(this);
        }

        public void SetPosition(Point position)
        {
            this.position = position;
        }

        public void SetAnchors(AnchorX anchorX, AnchorY anchorY)
        {
            this.anchorX = anchorX;
            this.anchorY = anchorY;
        }

        public abstract int Width();

        public abstract int Height();

        public virtual void SetVisible(bool visible)
        {
            this.visible = visible;
        }

        public void Remove()
        {
            // Only detaches this element from its parent's list; the parent field still points to
            // the old parent.
            parent.children.Remove(this);
        }
    }
}
