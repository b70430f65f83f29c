using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using NortaRix.Core;

namespace NortaRix.WinForm
{
    /// <summary>
    /// Base class for displaying an editable curve
    /// </summary>
    /// <remarks>
    /// This class is an abstract class for controls that display a 
    /// curve or curves (or multiple curves of a common sort)
    /// that a user can edit.The user can modify the curve by adding
    /// and removing points from the curve, and changing the position
    /// of those points.
    /// </remarks>
    public abstract class CurveControl :
        UserControl
    {
        #region Fields
        private System.ComponentModel.Container components;

        /// <summary>
        /// Abstract identifier for how this class is used. Derived class should return
        /// a specific transfer mode value.
        /// </summary>
        public abstract ColorTransferMode ColorTransferMode { get; }

        /// <summary>
        /// Gets or sets the control points
        /// </summary>
        /// <value>
        /// An array of key values that make up the control points for each
        /// channel.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Collections.Generic.SortedList<int, int>[] ControlPoints
        {
            // The setter reads controlPoints.Length, so the array must already exist (for example
            // from ResetControlPoints) before a value is assigned.
            get => this.controlPoints;
            set
            {
                // A null value is ignored and leaves the current curves in place.
                if (value == null)
                {
                    return;
                }

                // Only the channel count is checked. The lists themselves are not validated, so
                // each one needs the keys 0 and Entries - 1 for the drawing and editing code to
                // behave.
                if (value.Length != this.controlPoints.Length)
                {
                    throw new ArgumentException("value must have a matching channel count", "value");
                }

                // The caller's array is stored as is, so later mouse edits change the caller's
                // lists directly.
                this.controlPoints = value;
                this.Invalidate();
            }
        }

        private bool tracking;
        private Point[] ptSave;
        private int[] pointsNearMousePerChannel;
        private bool[] effectChannel; // indicates whether a channel should be updated when we mousedown on it
        #endregion

        /// <summary>
        /// Gets the number of channels of this CurveControl.
        /// </summary>
        public int Channels => this.channels;

        /// <summary>
        /// Gets the number of entries in the color transfer table this CurveControl controls
        /// </summary>
        public int Entries => this.entries;

        /// <summary>
        /// Gets the color to be used when visually representing the given channel
        /// </summary>
        /// <param name="channel">The channel identified</param>
        /// <returns>A Color</returns>
        public Color GetVisualColor(int channel)
        {
            return this.Enabled ? this.visualColors[channel] : Color.Gray;
        }

        /// <summary>
        /// Gets the human-readable name of the given channel
        /// </summary>
        /// <param name="channel">The channel identified</param>
        /// <returns>A human-readable channel name</returns>
        public string GetChannelName(int channel)
        {
            return this.channelNames[channel];
        }

        /// <summary>
        /// Changes the specified channel to be selected or not selected.
        /// </summary>
        /// <param name="channel">The channel identified</param>
        /// <param name="val">True to select (activate) the channel, false to deselect (deactivate) the channel.</param>
        /// <returns>True if the value of the channel changed.</returns>
        public bool SetSelected(int channel, bool val)
        {
            bool changed = this.mask[channel] != val;

            if (changed)
            {
                this.mask[channel] = val;
                this.Invalidate();
            }

            return changed;
        }

        /// <summary>
        /// Gets if the given channel is selected or not
        /// </summary>
        /// <param name="channel">The channel identified</param>
        /// <returns>True if channel is selected (activated), false if channel is not.</returns>
        public bool GetSelected(int channel)
        {
            return this.mask[channel];
        }

        private int[] curvesInvalidRange = new int[2] { int.MaxValue, int.MinValue };

        /// <summary>
        /// Negative coordinates mean the mouse is not over the control, and DrawToGraphics then
        /// skips the crosshair.
        /// </summary>
        private Point lastMouseXY = new Point(int.MinValue, int.MinValue);

        /// <summary>
        /// Fired when any control point on the control changes. This event is
        /// fired after each control point changes; thus, if the user drags a
        /// point around the control, this event will fire many times.
        /// </summary>
        public event EventHandler? ValueChanged;

        /// <summary>
        /// A virtual function to raise the ValueChanged event.
        /// </summary>
        /// <remarks>
        /// This method is the virtual method to raise the ValueChanged event.
        /// If you derive a new class, you may override this method to change
        /// the way events are handled (for example, block it from being raised at
        /// certain times).
        /// </remarks>
        protected virtual void OnValueChanged()
        {
            this.ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fired when the coordinates of the mouse change on the control.
        /// </summary>
        /// <remarks>
        /// This event is fired anytime the mouse moves on the control,
        /// and rounds its position to the nearest control grid point.
        /// Therefore, it may not fire as often as you would expect.
        /// </remarks>
        public event EventHandler<Point>? CoordinatesChanged;

        /// <summary>
        /// A virtual function to raise the CoordinatesChanged event.
        /// </summary>
        /// <remarks>
        /// This method is the virtual method to raise the CoordinatesChanged event.
        /// If you derive a new class, you may override this method to change
        /// the way events are handled (for example, block it from being raised at
        /// certain times).
        /// </remarks>
        protected virtual void OnCoordinatesChanged()
        {
            // Reports grid coordinates (entry index and value), not pixels. After the mouse
            // leaves, both are -1.
            this.CoordinatesChanged?.Invoke(this, new Point(this.lastKey, this.lastValue));
        }

        /// <summary>
        /// lastKey is the grid column from the last mouse event. While tracking, it is also the key
        /// of the point being dragged. -1 means none.
        /// </summary>
        private int lastKey = -1;
        private int lastValue = -1;

        /// <summary>
        /// Constructor for internal use only.
        /// </summary>
        /// <param name="channels">The number of channels.</param>
        /// <param name="entries">The number of entries.</param>
        protected internal CurveControl(int channels, int entries)
        {
            // ResizeRedraw makes the curves rescale on resize, and double buffering avoids flicker
            // while dragging.
            this.SetStyle(
                ControlStyles.ResizeRedraw |
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint,
                true);

            this.channels = channels;
            this.entries = entries;
            this.InitializeComponent();
            this.pointsNearMousePerChannel = new int[channels];
            for (int i = 0; i < channels; ++i)
            {
                // -1 means no control point of this channel is under the mouse.
                this.pointsNearMousePerChannel[i] = -1;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
                this.components = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Name = "CurveControl";
            this.TabStop = false;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Resets the control points back to the reset state (a diagonal line).
        /// </summary>
        public void ResetControlPoints()
        {
            // Each channel becomes the identity line, with only its two endpoints. For example,
            // with 256 entries the points are (0,0) and (255,255).
            this.controlPoints = new System.Collections.Generic.SortedList<int, int>[this.Channels];
            for (int i = 0; i < this.Channels; i++)
            {
                System.Collections.Generic.SortedList<int, int> sorted = new System.Collections.Generic.SortedList<int, int>();
                sorted.Add(0, 0);
                sorted.Add(this.Entries - 1, this.Entries - 1);
                this.controlPoints[i] = sorted;
            }

            this.Invalidate();
            // Raised even when the curves were already in the reset state.
            this.OnValueChanged();
        }

        /// <summary>
        /// Performs the paint operations for the control to the given graphics surface.
        /// </summary>
        /// <param name="g">Graphics surface</param>
        private void DrawToGraphics(Graphics g)
        {
            Color foreColor = this.ForeColor;

            // The crosshair uses ForeColor at alpha 96, and the dashed guides use alpha 128.
            Color c25 = Color.FromArgb(96, this.ForeColor);
            Color c50 = Color.FromArgb(128, this.ForeColor);

            Pen foreColorPen = new Pen(foreColor, 1);
            Pen pen50 = new Pen(c50, 1);
            Pen pen25 = new Pen(c25, 1);
            pen50.DashStyle = DashStyle.Dash;

            g.Clear(this.BackColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Rectangle r = this.ClientRectangle;
            // Shrinks by one pixel on each side so the guide lines stay inside the border.
            r.Inflate(-1, -1);

            // draw crosshairs at mouse position
            if (this.lastMouseXY.Y >= 0)
            {
                g.DrawLine(pen25, 0, this.lastMouseXY.Y, this.Width, this.lastMouseXY.Y);
            }

            if (this.lastMouseXY.X >= 0)
            {
                g.DrawLine(pen25, this.lastMouseXY.X, 0, this.lastMouseXY.X, this.Height);
            }

            // Draw dashed lines at 25% and 50% positions
            for (float pos = 0.25f; pos <= 0.75f; pos += 0.25f)
            {
                // The loop runs for 0.25, 0.5 and 0.75. These are exact in binary, so the float
                // step ends without drift.
                float f1 = Utility.Lerp(r.Left, r.Right, pos);
                float f2 = Utility.Lerp(r.Top, r.Bottom, pos);
                g.DrawLine(pen50, Point.Round(new PointF(f1, r.Top)), Point.Round(new PointF(f1, r.Bottom)));
                g.DrawLine(pen50, Point.Round(new PointF(r.Left, f2)), Point.Round(new PointF(r.Right, f2)));
            }

            // draw line from bottom left to top right
            g.DrawLine(pen50, r.Left, r.Bottom, r.Right, r.Top);

            float w = this.ClientRectangle.Width;
            float h = this.ClientRectangle.Height;

            // draw curves
            for (int ch = 0; ch < this.channels; ++ch)
            {
                System.Collections.Generic.SortedList<int, int> ct = this.controlPoints[ch];
                int k = ct.Count;
                Color fillColor = this.GetVisualColor(ch);
                float strokeWidth = this.mask[ch] ? 2 : 1;
                Pen curvePen = new Pen(fillColor, strokeWidth);
                fillColor = Color.FromArgb(128, fillColor);
                Pen curveSplinePen = new Pen(fillColor, strokeWidth);
                Brush curveBrush = new SolidBrush(fillColor);
                SolidBrush whiteBrush = new SolidBrush(Color.White);
                SplineInterpolator interpolator = new SplineInterpolator();

                System.Collections.Generic.IList<int> keys = ct.Keys;
                System.Collections.Generic.IList<int> values = ct.Values;

                // One sample per table entry, joined by straight segments.
                PointF[] pts = new PointF[this.Entries];

                for (int i = 0; i < k; ++i)
                {
                    interpolator.Add(keys[i], values[i]);
                }

                for (int i = 0; i < pts.Length; ++i)
                {
                    // Maps an entry index to a pixel. For example, with 256 entries and a width of
                    // 511, entry 100 lands at x = 200.
                    pts[i].X = i * (w - 1) / (this.entries - 1);
                    // The Y axis is flipped so that value Entries - 1 sits at the top. The clamp
                    // keeps spline overshoot inside the plot.
                    pts[i].Y =
                        (float)
                        Utility.Clamp(
                            (this.Entries - 1) - interpolator.Interpolate(i),
                            0,
                            this.Entries - 1) *
                        (h - 1) / (this.Entries - 1);
                }

                curveSplinePen.LineJoin = LineJoin.Round;
                g.DrawLines(curveSplinePen, pts);

                for (int i = 0; i < k; ++i)
                {
                    float cx = ct.Keys[i] * (w - 1) / (this.entries - 1);
                    float cy = ((this.entries - 1) - ct.Values[i]) * (h - 1) / (this.Entries - 1);
                    // The hot point is the one nearest the mouse on a selected channel. It is
                    // drawn larger and filled white.
                    bool isHotPoint = this.mask[ch] && (this.pointsNearMousePerChannel[ch] == i);
                    float sizeFactor = isHotPoint ? 4 : this.mask[ch] ? 3 : 2;
                    RectangleF r2 = Utility.RectangleFromCenter(new PointF(cx, cy), sizeFactor);
                    g.FillEllipse(isHotPoint ? whiteBrush : curveBrush, r2.X, r2.Y, r2.Width, r2.Height);
                    g.DrawEllipse(isHotPoint ? curvePen : curveSplinePen, r2.X, r2.Y, r2.Width, r2.Height);
                }

                curveSplinePen.Dispose();
            }

            foreColorPen.Dispose();
            pen50.Dispose();
            pen25.Dispose();
        }

        /// <summary>
        /// Fired when the control needs to be drawn
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            this.DrawToGraphics(e.Graphics);
            base.OnPaint(e);
        }

        /// <summary>
        /// The number of channels that may be modified
        /// </summary>
        protected int channels;

        /// <summary>
        /// The control points of the curves.
        /// </summary>
        protected System.Collections.Generic.SortedList<int, int>[] controlPoints;

        /// <summary>
        /// Gets the number of entries in the color tables
        /// </summary>
        protected int entries;

        /// <summary>
        /// Gets the set of colors to be used when visually representing the channels
        /// </summary>
        protected Color[] visualColors;

        /// <summary>
        /// Gets the human-readable names of the channels
        /// </summary>
        protected string[] channelNames;

        /// <summary>
        /// Gets the mask that determines if a particular channel should have changes 
        /// applied to it
        /// </summary>
        protected bool[] mask;

        #region Mouse Events
        /// <summary>
        /// Handles any time the mouse is pressed on this control.
        /// </summary>
        /// <param name="e">Information about the event</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            float w = this.ClientRectangle.Width;
            float h = this.ClientRectangle.Height;

            // Converts a pixel to the nearest grid column. Adding 0.5 and truncating rounds to
            // nearest once the result is clamped to be non-negative. For example, with 256 entries
            // and a width of 511, e.X = 101 gives 50.5 + 0.5, which becomes 51.
            int cx =
                (int)
                  Utility.Clamp(
                    0.5f +
                    (e.X * (this.entries - 1)) / (w - 1),
                    0,
                    this.Entries - 1);

            // Same as the X conversion, but inverted so the top edge maps to Entries - 1.
            int cy =
                (int)
                  Utility.Clamp(
                    0.5f +
                    (this.Entries - 1) -
                    (e.Y * (this.entries - 1)) / (h - 1),
                    0,
                    this.Entries - 1);

            // clear the saved points of all channels
            this.ptSave = new Point[this.channels];

            for (int i = 0; i < this.channels; ++i)
            {
                // X = -1 means this channel has no overwritten point saved.
                this.ptSave[i].X = -1;
            }

            if (e.Button != MouseButtons.None)
            {
                // Only the left button drags. Any button still runs the point removal below.
                this.tracking = e.Button == MouseButtons.Left;
                this.lastKey = cx;

                bool anyPointsNearMouse = false;
                this.effectChannel = new bool[this.channels];

                for (int ch = 0; ch < this.channels; ++ch)
                {
                    System.Collections.Generic.SortedList<int, int> ct = this.controlPoints[ch];
                    int k = this.pointsNearMousePerChannel[ch];

                    // k is -1 when no point of this channel is near the mouse
                    bool valid = k >= 0;
                    int x = valid ? ct.Keys[k] : k;
                    anyPointsNearMouse |= valid;
                    this.effectChannel[ch] = valid;

                    // Pressing on an interior point of a selected channel removes it. With the
                    // left button, the following OnMouseMove re-adds it at the cursor, so the
                    // point is picked up. With another button it stays removed. The endpoints 0
                    // and Entries - 1 are never removed.
                    if (this.mask[ch] && valid && x > 0 && x < this.entries - 1)
                    {
                        ct.RemoveAt(k);
                        this.OnValueChanged();
                    }
                }

                // if no points are near the mouse, every channel is affected
                if (!anyPointsNearMouse)
                {
                    for (int ch = 0; ch < this.channels; ++ch)
                    {
                        this.effectChannel[ch] = true;
                    }
                }
            }

            // Runs the move logic at once so the new or grabbed point appears where the button
            // went down.
            this.OnMouseMove(e);
        }

        /// <summary>
        /// Handles any time the mouse is released on this control.
        /// </summary>
        /// <param name="e">Information about the event</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if ((e.Button & MouseButtons.Left) != 0)
            {
                if (this.tracking)
                {
                    this.tracking = false;
                    this.lastKey = -1;
                }
            }
        }

        /// <summary>
        /// Handles any time the mouse is moved on this control.
        /// </summary>
        /// <param name="e">Information about the event</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            this.lastMouseXY = new Point(e.X, e.Y);

            float w = this.ClientRectangle.Width;
            float h = this.ClientRectangle.Height;

            int cx =
              (int)
                  Utility.Clamp(
                    0.5f +
                    (e.X * (this.entries - 1)) / (w - 1),
                    0,
                    this.Entries - 1);

            int cy =
              (int)
                  Utility.Clamp(
                    0.5f +
                    (this.Entries - 1) -
                    (e.Y * (this.entries - 1)) / (h - 1),
                    0,
                    this.Entries - 1);

            this.Invalidate();

            // The button was released without OnMouseUp reaching us, for example after capture was
            // lost, so the drag stops.
            if (this.tracking && e.Button == MouseButtons.None)
            {
                this.tracking = false;
            }

            if (this.tracking)
            {
                bool reallyTouched = false;
                for (int ch = 0; ch < this.channels; ++ch)
                {
                    System.Collections.Generic.SortedList<int, int> ct = this.controlPoints[ch];

                    // reset the points near the mouse
                    // so that if the tracking is lost between the mouse handlers
                    // for some reason, we won't try to update the value of the
                    // spline control points anymore
                    this.pointsNearMousePerChannel[ch] = -1;

                    if (this.mask[ch] && this.effectChannel[ch])
                    {
                        // k is the index of the point at the previous column, which is the point
                        // being dragged.
                        int k = ct.IndexOfKey(this.lastKey);

                        // restore the saved point if it was overwritten earlier
                        if (this.ptSave[ch].X >= 0 && this.ptSave[ch].X != cx)
                        {
                            // Puts back a point the drag had passed over, once the cursor leaves
                            // its column. This way, dragging across an existing point does not
                            // destroy it.
                            ct[this.ptSave[ch].X] = this.ptSave[ch].Y;
                            this.ptSave[ch].X = -1;
                            reallyTouched = true;
                        }
                        else if (this.lastKey > 0 && this.lastKey < this.Entries - 1 && k >= 0 && cx != this.lastKey)
                        {
                            // Moves the point instead of leaving a trail. Endpoint columns are
                            // excluded, so dragging from an endpoint adds a new point and leaves
                            // the endpoint in place.
                            ct.RemoveAt(k);
                        }

                        // add the new point
                        if (cx >= 0 && cx < this.Entries)
                        {
                            int value = Utility.Clamp(cy, 0, this.Entries - 1);
                            int k2 = ct.IndexOfKey(cx);

                            // save the point we are overwriting
                            if (k2 >= 0 && cx != this.lastKey)
                            {
                                // Only one overwritten point per channel is remembered at a time.
                                this.ptSave[ch].X = cx;
                                this.ptSave[ch].Y = ct.Values[k2];
                            }

                            // Counts as a change only when a point is added or its value differs,
                            // so holding still raises no ValueChanged.
                            if (k2 < 0 || ct[cx] != value)
                            {
                                ct[cx] = value;
                                reallyTouched = true;
                            }

                            // Keeps the dragged point highlighted.
                            this.pointsNearMousePerChannel[ch] = ct.IndexOfKey(cx);
                        }
                    }
                }

                if (reallyTouched)
                {
                    // Repaints synchronously before ValueChanged handlers run, so the curve keeps
                    // up with the drag.
                    this.Update();
                    this.OnValueChanged();
                }
            }
            else
            {
                this.pointsNearMousePerChannel = new int[this.channels];
                for (int ch = 0; ch < this.channels; ++ch)
                {
                    System.Collections.Generic.SortedList<int, int> ct = this.controlPoints[ch];
                    // Hover picks the closest point whose squared grid distance is below 30, which
                    // is about 5.5 entries. The pixel radius therefore grows as the control gets
                    // larger relative to Entries.
                    int minDist = 30;
                    int closest = -1;
                    if (this.mask[ch])
                    {
                        for (int i = 0; i < ct.Count; ++i)
                        {
                            // distx accumulates the squared distance, and disty is reused as the
                            // per-axis difference.
                            int distx = 0;
                            int disty = 0;
                            disty = ct.Keys[i] - cx;
                            distx += disty * disty;
                            disty = ct.Values[i] - cy;
                            distx += disty * disty;

                            if (distx < minDist)
                            {
                                minDist = distx;
                                closest = i;
                            }
                        }
                    }

                    this.pointsNearMousePerChannel[ch] = closest;
                }

                this.Update();
            }

            // Remembered so the next move can find and move the dragged point.
            this.lastKey = cx;
            this.lastValue = cy;

            this.OnCoordinatesChanged();
        }

        /// <summary>
        /// Handles any time the mouse leaves the control surface
        /// </summary>
        /// <param name="e">Information about the event</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            // Clears the grid position and hides the crosshair. Listeners receive (-1,-1).
            this.lastKey = -1;
            this.lastValue = -1;
            this.lastMouseXY = new Point(int.MinValue, int.MinValue);
            this.Invalidate();
            this.OnCoordinatesChanged();
            base.OnMouseLeave(e);
        }
        #endregion
    }
}
