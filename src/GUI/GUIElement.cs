/*
 * Lays out and hit-tests a tree of GUI elements. Each element's GUIRectangle holds X, Y, Width and
 * Height as GUIValues, each in pixels or as a fraction of the parent's size, and each position
 * anchored at the start, the centre or the end. Bounds resolves them recursively up the parent
 * chain on every call, so screen rectangles are never cached and always follow the current values.
 * Find picks the element under the pointer; Click, Drag and Resize turn pointer input into events
 * or into edits of the values in their own units.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public enum GUIValueTypes { Begin, Center, BeforeEnd }
    public enum GUIValueUnits { Relative, Pixel }

    public class GUIValue
    {
        public float Value;
        public GUIValueTypes Type;
        public GUIValueUnits Units;

        // The value in pixels: Relative is a fraction of the parent's size
        public float Pixels(float _ParentSize)
        {
            // For example, Relative 0.25 of an 800-pixel parent is 200 pixels.
            return Units == GUIValueUnits.Pixel ? Value : Value * _ParentSize;
        }

        // _Pixels in this value's units
        public float ToUnits(float _Pixels, float _ParentSize)
        {
            // The inverse of Pixels; a zero parent size makes a Relative result infinite or NaN.
            return Units == GUIValueUnits.Pixel ? _Pixels : _Pixels / _ParentSize;
        }

        // Offset of an element _Size long inside a parent _ParentSize long
        public float Offset(float _ParentSize, float _Size)
        {
            // With a parent 800 long, an element 200 long and a value of 10 pixels: Begin gives
            // 10, Center 310, BeforeEnd 590.
            float p = Pixels(_ParentSize);
            if (Type == GUIValueTypes.Center)
                return (_ParentSize - _Size) / 2f + p;
            if (Type == GUIValueTypes.BeforeEnd)
                return _ParentSize - _Size - p;
            return p;
        }
    }

    public class GUIRectangle
    {
        public GUIValue X = new GUIValue(), Y = new GUIValue(), Width = new GUIValue(), Height = new GUIValue();
        /// <summary>
        /// Position and Size read and write only the Value parts, leaving each value's type and
        /// units.
        /// </summary>
        public Vector2 Position { get { return new Vector2(X.Value, Y.Value); } set { X.Value = value.X; Y.Value = value.Y; } }
        public Vector2 Size { get { return new Vector2(Width.Value, Height.Value); } set { Width.Value = value.X; Height.Value = value.Y; } }
    }

    public class Mover { public bool Moveble = true; }
    public class Resizer { public bool Resizeble = true; }

    public class GUIElement
    {
        public delegate void ClickEvent(GUIElement _Element);
        public event ClickEvent ClickLeftEvent;
        public GUIRectangle Rectangle = new GUIRectangle();
        public Mover Mover = new Mover();
        public Resizer Resizer = new Resizer();
        public List<GUIElement> Elements = new List<GUIElement>();
        public GUIElement Parent;
        public bool Visible = true;
        public Color Color = Color.White;

        public void Add(GUIElement _Element)
        {
            // Setting Parent is what lets Bounds, Drag, Resize and RadioButton reach the parent.
            _Element.Parent = this;
            Elements.Add(_Element);
        }

        // Pixel size used when the rectangle sets no size
        internal virtual Vector2 AutoSize()
        {
            return Vector2.Zero;
        }

        // Screen position and size in pixels
        void Bounds(out Vector2 _Position, out Vector2 _Size)
        {
            Vector2 pp = Vector2.Zero, ps = Vector2.Zero;
            if (Parent != null)
                Parent.Bounds(out pp, out ps);
            // When both size values are zero, the AutoSize pixels are used as they are, not scaled
            // to the parent. A root element has a parent size of zero, so its Relative values
            // resolve to zero.
            _Size = Rectangle.Size == Vector2.Zero ? AutoSize() : new Vector2(Rectangle.Width.Pixels(ps.X), Rectangle.Height.Pixels(ps.Y));
            _Position = pp + new Vector2(Rectangle.X.Offset(ps.X, _Size.X), Rectangle.Y.Offset(ps.Y, _Size.Y));
        }

        public Rectangle GetScreenRectangle()
        {
            Vector2 p, s;
            Bounds(out p, out s);
            // Each of the four numbers is rounded to the nearest pixel.
            return new Rectangle((int)Math.Round(p.X), (int)Math.Round(p.Y), (int)Math.Round(s.X), (int)Math.Round(s.Y));
        }

        Vector2 ParentSize()
        {
            Vector2 p, s;
            // Needs a parent, so Drag and Resize only work on elements that have one.
            Parent.Bounds(out p, out s);
            return s;
        }

        // Topmost visible element under the pointer: children lie over their parent, later ones over earlier ones
        public GUIElement Find(Vector2 _Pointer)
        {
            if (!Visible)
                return null;
            // Children are tested before the element itself, and later ones first, so a child that
            // sticks out of its parent can still be hit; a hidden element hides its whole subtree.
            for (int i = Elements.Count - 1; i >= 0; i--)
            {
                GUIElement e = Elements[i].Find(_Pointer);
                if (e != null)
                    return e;
            }
            return GetScreenRectangle().Contains(_Pointer) ? this : null;
        }

        internal virtual void Click()
        {
            if (ClickLeftEvent != null)
                ClickLeftEvent(this);
        }

        // The pointer pressed on the element (_Delta zero) or dragged by _Delta pixels
        internal virtual void Drag(Vector2 _Pointer, Vector2 _Delta)
        {
            if (!Mover.Moveble)
                return;
            Vector2 ps = ParentSize();
            GUIValue x = Rectangle.X, y = Rectangle.Y;
            // A BeforeEnd value measures in from the far edge, so moving right lowers it; for
            // example, a Relative X in an 800-pixel parent dragged 40 pixels changes by 0.05.
            x.Value += x.ToUnits(x.Type == GUIValueTypes.BeforeEnd ? -_Delta.X : _Delta.X, ps.X);
            y.Value += y.ToUnits(y.Type == GUIValueTypes.BeforeEnd ? -_Delta.Y : _Delta.Y, ps.Y);
        }

        internal void Resize(Vector2 _Delta)
        {
            Vector2 p, s, ps = ParentSize();
            Bounds(out p, out s);
            // The new size is the current pixel size plus the delta, converted back; a Relative
            // width of 0.5 in 800 pixels dragged by 40 becomes 0.55. An auto-sized element gets an
            // explicit size this way.
            Rectangle.Width.Value = Rectangle.Width.ToUnits(s.X + _Delta.X, ps.X);
            Rectangle.Height.Value = Rectangle.Height.ToUnits(s.Y + _Delta.Y, ps.Y);
        }

        internal virtual void Draw(GUI _Gui, Rectangle _R)
        {
        }
    }
}
