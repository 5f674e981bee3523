/*
 * Draws a rotary knob and turns vertical drag, the mouse wheel and double-click into value
 * changes. Setting Value in code only clamps and repaints, while user input goes through
 * SetValueFromUser, which also raises UserChanged. Painting maps the value's fraction of the range
 * to the angle 135 + 270 × fraction degrees, measured the GDI+ way, clockwise from three o'clock.
 * Overridden switches the accent arc from blue to orange.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MidiOrganize
{
    /// <summary>
    /// Small rotary slider in the spirit of FL's knobs. North-facing, sweeping
    /// 270 degrees (7 o'clock to 5 o'clock). Bipolar knobs fill outward from
    /// north; others from the left stop. Drag vertically to change, hold Shift
    /// for fine control, double-click to reset to the default.
    /// </summary>
    public class MixerKnob : Control
    {
        /// <summary>
        /// Raised only from user input, so assigning Value in code never fires it.
        /// </summary>
        public event EventHandler UserChanged;

        int minimum = 0;
        int maximum = 127;
        int value = 64;
        int defaultValue = 64;
        bool overridden = false;
        bool bipolar = false;

        bool dragging = false;
        int dragStartY;
        int dragStartValue;

        public MixerKnob()
        {
            // Double buffering with all painting in WM_PAINT avoids flicker while dragging, and
            // ResizeRedraw repaints on resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(30, 30);
            Cursor = Cursors.SizeNS;
            BackColor = Color.Transparent;
        }

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; Invalidate(); }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; Invalidate(); }
        }

        /// <summary>
        /// Not clamped or repainted here; double-click is the only thing that uses it.
        /// </summary>
        public int DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        public bool Bipolar
        {
            get { return bipolar; }
            set { bipolar = value; Invalidate(); }
        }

        public bool Overridden
        {
            get { return overridden; }
            set
            {
                if (overridden == value) return;
                overridden = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Clamps into Minimum..Maximum and raises no event.
        /// </summary>
        public int Value
        {
            get { return value; }
            set
            {
                int v = Math.Max(minimum, Math.Min(maximum, value));
                if (v == this.value) return;
                this.value = v;
                Invalidate();
            }
        }

        /// <summary>
        /// Raises UserChanged only when the clamped value differs from the current one.
        /// </summary>
        void SetValueFromUser(int v)
        {
            v = Math.Max(minimum, Math.Min(maximum, v));
            if (v == value) return;
            value = v;
            Invalidate();
            if (UserChanged != null)
                UserChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Capturing the mouse keeps move events arriving when the pointer leaves the control. Each
        /// move measures from the stored start point, so rounding does not pile up.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            Focus();
            dragging = true;
            dragStartY = e.Y;
            dragStartValue = value;
            Capture = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!dragging)
                return;
            // Dragging up 10 px adds 10. With Shift held it adds 10/4 = 2, because integer
            // division truncates toward zero.
            int per = (ModifierKeys & Keys.Shift) == Keys.Shift ? 4 : 1;
            SetValueFromUser(dragStartValue + (dragStartY - e.Y) / per);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
            Capture = false;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel message moves the value by 2, whatever the size of its delta.
            SetValueFromUser(value + (e.Delta > 0 ? 2 : -2));
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            // At the default value it still raises UserChanged, so a double-click always notifies
            // the listener.
            if (value != defaultValue)
                SetValueFromUser(defaultValue);
            else if (UserChanged != null)
                UserChanged(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The 4 px margin keeps the 3 px arc pen inside the control, and r is the largest
            // centred square.
            int d = Math.Min(Width, Height) - 4;
            Rectangle r = new Rectangle((Width - d) / 2, (Height - d) / 2, d, d);

            // A zero-width range gives fraction 0 instead of dividing by zero.
            float fraction = maximum == minimum ? 0 : (value - minimum) / (float)(maximum - minimum);

            // The background arc marks the pointer's full travel.
            using (Pen pen = new Pen(Color.FromArgb(70, 70, 70), 3))
            {
                // Runs from 135° (lower left) clockwise through 270° (top) to 45° (lower right).
                g.DrawArc(pen, r, 135, 270);
            }

            Color accent = overridden ? Color.FromArgb(255, 160, 40) : Color.FromArgb(80, 170, 255);
            using (Pen pen = new Pen(accent, 3))
            {
                if (bipolar)
                {
                    // Draws from whichever of north and the pointer angle comes first. For 64 in
                    // 0..127, current ≈ 271.1° and the sweep is about 1°. The 1° minimum keeps a
                    // mark visible at centre.
                    float north = 270;
                    float current = 135 + 270 * fraction;
                    float start = Math.Min(north, current);
                    float sweep = Math.Abs(current - north);
                    if (sweep < 1) sweep = 1;
                    g.DrawArc(pen, r, start, sweep);
                }
                else if (fraction > 0)
                {
                    // At the minimum value, fraction is 0 and no accent arc is drawn.
                    g.DrawArc(pen, r, 135, 270 * fraction);
                }
            }

            // The body sits 5 px inside the arc; the 90° gradient runs light at the top to dark at
            // the bottom.
            Rectangle body = Rectangle.Inflate(r, -5, -5);
            using (LinearGradientBrush brush = new LinearGradientBrush(body, Color.FromArgb(110, 110, 110), Color.FromArgb(45, 45, 45), 90))
            {
                g.FillEllipse(brush, body);
            }
            using (Pen pen = new Pen(Color.FromArgb(25, 25, 25)))
            {
                g.DrawEllipse(pen, body);
            }

            // Because screen y grows downward, cos and sin of this angle point the same way as the
            // clockwise GDI+ arc angles.
            double pa = (135 + 270 * fraction) * Math.PI / 180;
            float cx = body.X + body.Width / 2f;
            float cy = body.Y + body.Height / 2f;
            float ir = body.Width / 2f - 1;
            using (Pen pen = new Pen(Color.White, 2))
            {
                g.DrawLine(pen, cx, cy, cx + (float)(Math.Cos(pa) * ir), cy + (float)(Math.Sin(pa) * ir));
            }

            if (Focused)
                ControlPaint.DrawFocusRectangle(g, ClientRectangle);
        }

        /// <summary>
        /// Repaints so the focus rectangle appears or disappears.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
    }
}
