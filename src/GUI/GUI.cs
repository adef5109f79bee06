using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace GUI
{
    public class GUI
    {
        // Side of the lower right corner that a drag resizes from, in pixels
        const int Corner = 16;

        internal static SpriteFont Font;
        public GraphicsDevice GraphicsDevice;
        public SpriteBatch SpriteBatch;
        public Texture2D Pixel;
        public GUIElement MainElement;

        GUIElement Pressed;
        bool WasPressed, Resizing;
        Vector2 LastPointer;

        public GUI(GraphicsDevice _GraphicsDevice, SpriteBatch _SpriteBatch, SpriteFont _Font, Texture2D _Pixel)
        {
            GraphicsDevice = _GraphicsDevice;
            SpriteBatch = _SpriteBatch;
            Font = _Font;
            Pixel = _Pixel;
            Reset();
        }

        // Empties the screen: a new root that covers the viewport and never moves
        public void Reset()
        {
            MainElement = new GUIElement();
            MainElement.Rectangle.Width.Units = MainElement.Rectangle.Height.Units = GUIValueUnits.Pixel;
            MainElement.Mover.Moveble = MainElement.Resizer.Resizeble = false;
            Fit();
        }

        void Fit()
        {
            MainElement.Rectangle.Size = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        }

        // The first touch, or else the mouse's left button
        public void Update()
        {
            TouchCollection t = TouchPanel.GetState();
            MouseState m = Mouse.GetState();
            if (t.Count > 0)
                Update(t[0].Position, t[0].State != TouchLocationState.Released);
            else
                Update(new Vector2(m.X, m.Y), m.LeftButton == ButtonState.Pressed);
        }

        // One pointer step. A press takes the topmost visible element under the pointer; a drag resizes it
        // from its lower right corner, or else moves it (a scroll bar takes the value); a release on the
        // same element clicks it.
        public void Update(Vector2 _Pointer, bool _Pressed)
        {
            Fit();
            if (_Pressed && !WasPressed)
            {
                Pressed = MainElement.Find(_Pointer) ?? MainElement;
                Rectangle r = Pressed.GetScreenRectangle();
                Resizing = Pressed.Resizer.Resizeble && _Pointer.X >= r.Right - Corner && _Pointer.Y >= r.Bottom - Corner;
                if (!Resizing)
                    Pressed.Drag(_Pointer, Vector2.Zero);
            }
            else if (_Pressed)
            {
                if (Resizing)
                    Pressed.Resize(_Pointer - LastPointer);
                else
                    Pressed.Drag(_Pointer, _Pointer - LastPointer);
            }
            else if (WasPressed && MainElement.Find(_Pointer) == Pressed)
                Pressed.Click();
            WasPressed = _Pressed;
            LastPointer = _Pointer;
        }

        public void Draw()
        {
            Fit();
            SpriteBatch.Begin();
            Draw(MainElement);
            SpriteBatch.End();
        }

        void Draw(GUIElement _Element)
        {
            if (!_Element.Visible)
                return;
            _Element.Draw(this, _Element.GetScreenRectangle());
            foreach (GUIElement e in _Element.Elements)
                Draw(e);
        }

        // Component-wise product of two colours
        internal static Color Tint(Color _A, Color _B)
        {
            return new Color(_A.ToVector4() * _B.ToVector4());
        }

        // Colours are given with straight alpha; SpriteBatch blends premultiplied
        internal void Draw(Texture2D _Texture, Rectangle _Rectangle, Color _Color)
        {
            SpriteBatch.Draw(_Texture, _Rectangle, Color.FromNonPremultiplied(_Color.R, _Color.G, _Color.B, _Color.A));
        }

        internal void Fill(Rectangle _Rectangle, Color _Color)
        {
            Draw(Pixel, _Rectangle, _Color);
        }

        internal void Frame(Rectangle _R, Color _Color)
        {
            Fill(new Rectangle(_R.X, _R.Y, _R.Width, 2), _Color);
            Fill(new Rectangle(_R.X, _R.Bottom - 2, _R.Width, 2), _Color);
            Fill(new Rectangle(_R.X, _R.Y, 2, _R.Height), _Color);
            Fill(new Rectangle(_R.Right - 2, _R.Y, 2, _R.Height), _Color);
        }

        internal void Text(string _Text, Vector2 _Position, Color _Color)
        {
            SpriteBatch.DrawString(Font, _Text, new Vector2((int)_Position.X, (int)_Position.Y), Color.FromNonPremultiplied(_Color.R, _Color.G, _Color.B, _Color.A));
        }
    }
}
