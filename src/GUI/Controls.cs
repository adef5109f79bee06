/*
 * Concrete widgets built on GUIElement. Each overrides Draw to paint into the screen rectangle it
 * is given through GUI's Fill, Frame, Text and Draw helpers, tinted by its own Color; some also
 * override AutoSize to size themselves from their text, and Click or Drag to take input. CheckBox
 * and RadioButton share CheckElement's box-then-text layout and keep their state in its IsChecked.
 * Their Checked setters, like ScrollBar's Value, raise change events only when the value really
 * changes, whether it is set by input or by code.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public class Button : GUIElement
    {
        public string Text = "";

        internal override void Draw(GUI _Gui, Rectangle _R)
        {
            // A dark translucent fill and a grey frame, both tinted by Color; the text is centred
            // by subtracting half its measured size from the centre.
            _Gui.Fill(_R, GUI.Tint(new Color(40, 40, 40, 200), Color));
            _Gui.Frame(_R, GUI.Tint(Color.Gray, Color));
            _Gui.Text(Text, _R.Center.ToVector2() - GUI.Font.MeasureString(Text) / 2f, Color);
        }
    }

    public class Lable : GUIElement
    {
        public string Text = "";

        internal override Vector2 AutoSize()
        {
            return GUI.Font.MeasureString(Text);
        }

        internal override void Draw(GUI _Gui, Rectangle _R)
        {
            _Gui.Text(Text, _R.Location.ToVector2(), Color);
        }
    }

    public class Image : GUIElement
    {
        public Texture2D Texture;

        internal override void Draw(GUI _Gui, Rectangle _R)
        {
            _Gui.Draw(Texture, _R, Color);
        }
    }

    // A box, filled when checked, then the text: what CheckBox and RadioButton share
    public class CheckElement : GUIElement
    {
        public string Text = "";
        protected bool IsChecked;

        internal override Vector2 AutoSize()
        {
            // A square box one line high, half a line of gap, then the text; for example,
            // LineSpacing 20 and text 100 wide give 130 by 20.
            return new Vector2(GUI.Font.LineSpacing * 1.5f + GUI.Font.MeasureString(Text).X, GUI.Font.LineSpacing);
        }

        internal override void Draw(GUI _Gui, Rectangle _R)
        {
            Rectangle box = new Rectangle(_R.X, _R.Y, _R.Height, _R.Height);
            _Gui.Frame(box, Color);
            // Shrinking by a quarter of the height on each side leaves the inner half: a 20-pixel
            // box fills a 10-by-10 square set 5 pixels in.
            box.Inflate(-_R.Height / 4, -_R.Height / 4);
            if (IsChecked)
                _Gui.Fill(box, Color);
            // The text starts 1.5 heights from the left, matching AutoSize.
            _Gui.Text(Text, new Vector2(_R.X + _R.Height * 1.5f, _R.Y), Color);
        }
    }

    public class CheckBox : CheckElement
    {
        public delegate void CheckedChange(CheckBox _CheckBox, bool _Checked);
        public event CheckedChange CheckedChangeEvent;

        // Raises CheckedChangeEvent when the value changes, by a click or by code
        public bool Checked
        {
            get { return IsChecked; }
            set
            {
                // Setting the current value again returns early, so it raises no event.
                if (value == IsChecked)
                    return;
                IsChecked = value;
                if (CheckedChangeEvent != null)
                    CheckedChangeEvent(this, value);
            }
        }

        internal override void Click()
        {
            // The toggle goes through the property so that CheckedChangeEvent fires; base.Click
            // then raises ClickLeftEvent.
            Checked = !Checked;
            base.Click();
        }
    }

    public class RadioButton : CheckElement
    {
        public delegate void CheckedChange(RadioButton _RadioButton, bool _Checked);
        public event CheckedChange CheckedChangeEvent;

        // Checking one first unchecks the other radio buttons of the same parent; each change raises its event
        public bool Checked
        {
            get { return IsChecked; }
            set
            {
                if (value == IsChecked)
                    return;
                // Each sibling is cleared through its own setter, so siblings raise their false
                // events before this one raises true; only radio buttons in the same
                // Parent.Elements are affected, and without a parent no other button changes.
                if (value && Parent != null)
                    foreach (GUIElement e in Parent.Elements)
                        if (e is RadioButton r && r != this)
                            r.Checked = false;
                IsChecked = value;
                if (CheckedChangeEvent != null)
                    CheckedChangeEvent(this, value);
            }
        }

        internal override void Click()
        {
            // Clicking an already-checked button changes nothing and raises no change event, but
            // ClickLeftEvent still fires.
            Checked = true;
            base.Click();
        }
    }

    public class ScrollBar : GUIElement
    {
        public delegate void ValueChange(ScrollBar _ScrollBar, float _Value);
        public event ValueChange ValueChangeEvent;
        float CurrentValue;

        // 0..1 along the long side; raises ValueChangeEvent when it changes, by the pointer or by code
        public float Value
        {
            get { return CurrentValue; }
            set
            {
                // The setter stores any value; only Drag clamps it to 0..1.
                if (value == CurrentValue)
                    return;
                CurrentValue = value;
                if (ValueChangeEvent != null)
                    ValueChangeEvent(this, value);
            }
        }

        // A press or a drag on the bar puts the value at the pointer
        internal override void Drag(Vector2 _Pointer, Vector2 _Delta)
        {
            Rectangle r = GetScreenRectangle();
            // The bar's longer side sets its direction; for example, a vertical bar at y 100 and
            // 200 high with the pointer at y 150 gives 0.25. Base Drag is not called, so the bar
            // itself never moves.
            Value = MathHelper.Clamp(r.Height > r.Width ? (_Pointer.Y - r.Y) / r.Height : (_Pointer.X - r.X) / r.Width, 0f, 1f);
        }

        // The track, and a square thumb at the value
        internal override void Draw(GUI _Gui, Rectangle _R)
        {
            _Gui.Fill(_R, GUI.Tint(new Color(40, 40, 40, 200), Color));
            bool v = _R.Height > _R.Width;
            // The thumb's side is the bar's short side and it travels the long side minus that;
            // for example, a 200-by-20 bar at value 0.5 gives a 20-pixel thumb 90 pixels in.
            int s = Math.Min(_R.Width, _R.Height), p = (int)(Value * (Math.Max(_R.Width, _R.Height) - s));
            _Gui.Fill(v ? new Rectangle(_R.X, _R.Y + p, s, s) : new Rectangle(_R.X + p, _R.Y, s, s), Color);
        }
    }
}
