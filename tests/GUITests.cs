/*
 * Checks the GUI library on its own: how nested elements are laid out in pixel and relative units,
 * how labels size themselves to their text, which element a click reaches, check boxes, radio
 * buttons, scroll bars and dragging. Each test builds a GUI on a TestGame's graphics device
 * through Make and hangs elements under MainElement with Add. It then feeds pointer positions to
 * GUI.Update, where a true second argument means the pointer is down. Results are read back from
 * GetScreenRectangle and from the elements' events and properties; nothing is drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GUI;
using Xunit;

namespace Tests
{
    public class GUITests
    {
        /// <summary>
        /// The GUI gets the test game's device, a new sprite batch, the "Font" content font and a
        /// 1×1 white texture. The text-size check loads the same font, so the two measurements
        /// agree.
        /// </summary>
        static GUI.GUI Make(TestGame _G)
        {
            Texture2D pixel = new Texture2D(_G.GraphicsDevice, 1, 1);
            pixel.SetData(new[] { Color.White });
            return new GUI.GUI(_G.GraphicsDevice, new SpriteBatch(_G.GraphicsDevice), _G.Content.Load<SpriteFont>("Font"), pixel);
        }

        /// <summary>
        /// A click is two updates at the same point, pressed then released. A drag instead sends
        /// more than one pressed update before the release.
        /// </summary>
        static void Click(GUI.GUI _Gui, Vector2 _At)
        {
            _Gui.Update(_At, true);
            _Gui.Update(_At, false);
        }

        static void Click(GUI.GUI _Gui, GUIElement _E)
        {
            Click(_Gui, _E.GetScreenRectangle().Center.ToVector2());
        }

        /// <summary>
        /// Position and size are set before Add, so the element is laid out with them from the
        /// start. Each value counts as pixels or as a fraction of the parent, depending on its
        /// GUIValue's Units. The element comes back with its own type, so callers can keep using
        /// it.
        /// </summary>
        static T Add<T>(GUIElement _Parent, T _E, float _X, float _Y, float _W, float _H) where T : GUIElement
        {
            _E.Rectangle.Position = new Vector2(_X, _Y);
            _E.Rectangle.Size = new Vector2(_W, _H);
            _Parent.Add(_E);
            return _E;
        }

        [Fact]
        public void Layout_RelativePixelCenterBeforeEndAndTextSize()
        {
            using var g = new TestGame();
            GUI.GUI gui = Make(g);
            GUIElement p = new GUIElement();
            // With pixel units on all four values, the parent sits at 100,50 with size 400×200.
            // Every child below is measured against that rectangle.
            foreach (GUIValue v in new[] { p.Rectangle.X, p.Rectangle.Y, p.Rectangle.Width, p.Rectangle.Height })
                v.Units = GUIValueUnits.Pixel;
            Add(gui.MainElement, p, 100, 50, 400, 200);

            // Relative units are fractions of the parent: x = 100 + 0.25·400 = 200, y = 50 +
            // 0.5·200 = 150, width 0.5·400 = 200 and height 0.25·200 = 50.
            Assert.Equal(new Rectangle(200, 150, 200, 50), Add(p, new GUIElement(), 0.25f, 0.5f, 0.5f, 0.25f).GetScreenRectangle());
            GUIElement px = new GUIElement();
            // Units are chosen per value. X = 10 px gives 110 and the width is 30 px, while Y and
            // height stay relative, giving 150 and 50.
            px.Rectangle.X.Units = px.Rectangle.Width.Units = GUIValueUnits.Pixel;
            Assert.Equal(new Rectangle(110, 150, 30, 50), Add(p, px, 10, 0.5f, 30, 0.25f).GetScreenRectangle());
            GUIElement c = new GUIElement();
            // Center counts from the centred position. A width of 200 centred in the parent starts
            // at 300 − 100 = 200, and adding 0.1·400 = 40 gives 240. A height of 100 centred gives
            // y = 150 − 50 = 100.
            c.Rectangle.X.Type = c.Rectangle.Y.Type = GUIValueTypes.Center;
            Assert.Equal(new Rectangle(240, 100, 200, 100), Add(p, c, 0.1f, 0, 0.5f, 0.5f).GetScreenRectangle());
            GUIElement e = new GUIElement();
            // BeforeEnd measures the gap from the parent's far edge: 500 − 100 − 40 = 360 and 250
            // − 50 − 20 = 180.
            e.Rectangle.X.Type = e.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            Assert.Equal(new Rectangle(360, 180, 100, 50), Add(p, e, 0.1f, 0.1f, 0.25f, 0.25f).GetScreenRectangle());

            // A text element with no size is as large as its text
            Lable l = Add(p, new Lable { Text = "Laps: 3" }, 0, 0, 0, 0);
            // MeasureString returns fractional sizes while screen rectangles are whole pixels,
            // hence the rounding.
            Vector2 t = g.Content.Load<SpriteFont>("Font").MeasureString(l.Text);
            Assert.Equal(new Point((int)Math.Round(t.X), (int)Math.Round(t.Y)), l.GetScreenRectangle().Size);
        }

        [Fact]
        public void Click_RaisesOnTopmostVisibleOnly()
        {
            using var g = new TestGame();
            GUI.GUI gui = Make(g);
            var hits = new List<string>();
            Button a = Add(gui.MainElement, new Button { Text = "A" }, 0.1f, 0.1f, 0.2f, 0.2f);
            Button b = Add(gui.MainElement, new Button { Text = "B" }, 0.5f, 0.1f, 0.2f, 0.2f);
            Button c = Add(gui.MainElement, new Button { Text = "C" }, 0.1f, 0.5f, 0.2f, 0.2f);
            // One shared handler records the sender's text, so hits lists which buttons fired and
            // in what order.
            foreach (Button x in new[] { a, b, c })
                x.ClickLeftEvent += _e => hits.Add(((Button)_e).Text);
            b.Visible = false;
            // The image is added after c and covers it completely. Being later in the parent's
            // list puts it on top, so it takes c's click even though it has no handler.
            Add(gui.MainElement, new Image(), 0.1f, 0.5f, 0.3f, 0.3f);

            Click(gui, a);
            Click(gui, b);
            Click(gui, c);
            // Only A is reached: b is hidden and c is covered.
            Assert.Equal(new[] { "A" }, hits);
        }

        [Fact]
        public void CheckBox_ClickTogglesAndRaises()
        {
            using var g = new TestGame();
            GUI.GUI gui = Make(g);
            var got = new List<bool>();
            // The box is given zero size and is clicked at the centre of whatever rectangle it
            // then reports.
            CheckBox cb = Add(gui.MainElement, new CheckBox { Text = "Trees" }, 0.1f, 0.1f, 0, 0);
            cb.CheckedChangeEvent += (_cb, _v) => got.Add(_v);
            Click(gui, cb);
            Assert.True(cb.Checked);
            Click(gui, cb);
            // Setting Checked in code raises the event too, which is where the third entry comes
            // from.
            cb.Checked = true;
            Assert.Equal(new[] { true, false, true }, got);
        }

        [Fact]
        public void RadioButtons_ExcludeEachOther()
        {
            using var g = new TestGame();
            GUI.GUI gui = Make(g);
            var r = new RadioButton[3];
            int chosen = -1;
            for (int i = 0; i < 3; i++)
            {
                // n copies i so that each handler keeps its own index rather than sharing the loop
                // variable.
                int n = i;
                r[i] = Add(gui.MainElement, new RadioButton { Text = "Type " + i }, 0.1f, 0.2f * i, 0, 0);
                // The handler ignores the new value, so chosen only tells which button raised an
                // event last.
                r[i].CheckedChangeEvent += (_rb, _v) => chosen = n;
            }
            r[0].Checked = true;
            // The click on r[2] must also uncheck r[0], which was checked in code.
            Click(gui, r[2]);
            Assert.Equal(new[] { false, false, true }, Array.ConvertAll(r, x => x.Checked));
            Assert.Equal(2, chosen);
        }

        [Fact]
        public void ScrollBar_ValueFollowsClickAndRaises()
        {
            using var g = new TestGame();
            GUI.GUI gui = Make(g);
            float got = -1;
            // A tall bar on the right edge. A click three quarters of the way down its height sets
            // Value to 0.75, so the value runs from 0 at the top to 1 at the bottom.
            ScrollBar sb = Add(gui.MainElement, new ScrollBar(), 0.95f, 0, 0.05f, 1);
            sb.ValueChangeEvent += (_sb, _v) => got = _v;
            Rectangle r = sb.GetScreenRectangle();
            Click(gui, new Vector2(r.Center.X, r.Y + r.Height * 0.75f));
            Assert.Equal(0.75f, sb.Value, 3);
            // The event carries the same value that the property holds.
            Assert.Equal(sb.Value, got);
        }

        [Fact]
        public void Moveable_FollowsDragOthersStay()
        {
            using var g = new TestGame();
            GUI.GUI gui = Make(g);
            GUIElement m = Add(gui.MainElement, new Image(), 0.1f, 0.1f, 0.2f, 0.2f);
            GUIElement f = Add(gui.MainElement, new Image(), 0.5f, 0.5f, 0.2f, 0.2f);
            // With Mover.Moveble off, f must stay put under the same drag that moves m.
            f.Mover.Moveble = false;
            foreach (GUIElement e in new[] { m, f })
            {
                Rectangle before = e.GetScreenRectangle();
                Vector2 at = before.Center.ToVector2();
                // Press at the centre, move by 40,20 while still pressed, then release at the new
                // point.
                gui.Update(at, true);
                gui.Update(at + new Vector2(40, 20), true);
                gui.Update(at + new Vector2(40, 20), false);
                // Offset changes before in place, so the expected rectangle is m's old one shifted
                // by the drag, or f's unchanged one.
                before.Offset(e == m ? new Point(40, 20) : Point.Zero);
                Assert.Equal(before, e.GetScreenRectangle());
            }
        }
    }
}
