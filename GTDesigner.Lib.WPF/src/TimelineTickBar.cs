/*
 * Draws a scrolling timeline ruler inside a ScrollViewer, on a scale of 10 pixels per unit: a
 * short tick for each unit, a labelled long tick every 10 units, and an orange playhead at Value.
 * On load it takes the ScrollViewer from its property, follows that viewer's scroll events and
 * sets Maximum and ScrollableWidth from MaxValue. Clicking or dragging in the top 25-pixel strip
 * moves the playhead. Each Value change redraws the bar and, outside a click, scrolls the viewer
 * so the playhead stays visible. The ScrollViewer property must be set before the Loaded event.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using GTDesigner.Lib.WPF.Helpers;

namespace GTDesigner.Lib.WPF
{

    public class TimelineTickBar : TickBar
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double),
            typeof(TimelineTickBar),
            new FrameworkPropertyMetadata(0.0,
                delegate (DependencyObject ss, DependencyPropertyChangedEventArgs dd)
                {
                    // The callback is registered for this type only, so the cast gives a
                    // TimelineTickBar.
                    var o = ss as TimelineTickBar;
                    o.OnValueChanged((double)dd.NewValue);

                }));


        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int),
            typeof(TimelineTickBar),
            new FrameworkPropertyMetadata(6000, FrameworkPropertyMetadataOptions.AffectsRender,
                delegate (DependencyObject dd, DependencyPropertyChangedEventArgs ee)
                {
                    var o = dd as TimelineTickBar;
                    var size = (int)ee.NewValue;
                    // The ruler is 10 pixels per unit, so the default 6000 gives a ScrollableWidth
                    // of 60000.
                    o.Maximum = size;
                    o.ScrollableWidth = size * 10.0;
                })
            );



        public static readonly DependencyProperty ScrollViewerProperty = DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer),
            typeof(TimelineTickBar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));


        public static readonly DependencyProperty ScrollableWidthProperty = DependencyProperty.Register("ScrollableWidth", typeof(double),
            typeof(TimelineTickBar),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None));


        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            // Only this CLR setter clamps the value; bindings and direct SetValue calls store the
            // value unchanged.
            set { SetValue(ValueProperty, Math.Min(MaxValue - 1, value)); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            // Values below 100 are raised: 50 becomes 100.
            set { SetValue(MaxValueProperty, Math.Max(100, value)); }
        }

        public ScrollViewer ScrollViewer { get { return (ScrollViewer)GetValue(ScrollViewerProperty); } set { SetValue(ScrollViewerProperty, value); } }

        public double ScrollableWidth
        {
            get { return (double)GetValue(ScrollableWidthProperty); }
            private set { SetValue(ScrollableWidthProperty, value); }
        }

        /// <summary>
        /// True from a left press in the ruler strip until the button is released; mouse moves then
        /// update Value.
        /// </summary>
        private bool m_IsCanDrag = false;
        /// <summary>
        /// Copy of the ScrollViewer property, taken on Loaded and cleared on Unloaded. Rendering
        /// and value handling do nothing while it is null.
        /// </summary>
        private ScrollViewer m_ScrollViewer = null;
        /// <summary>
        /// False only while a click sets Value, so a click does not scroll the view.
        /// </summary>
        private bool m_IsCanScrollable = true;
        private Typeface m_Typeface = new Typeface("Verdana");
        /// <summary>
        /// A fixed culture keeps the label format the same on every machine.
        /// </summary>
        private CultureInfo m_CultureInfo = CultureInfo.GetCultureInfo("en-us");

        public TimelineTickBar()
        {
            // Aliased edges keep the 1-pixel tick lines sharp.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            // Ticks at negative x or past the width are clipped to the bar.
            this.ClipToBounds = true;
            this.Loaded += CustomTickBar_Loaded;
        }


        public void SetValueFromMousePoint(Point point)
        {
            // This handles points below the 25-pixel ruler strip; clicks inside the strip go
            // through OnMouseLeftButtonDown.
            if(m_ScrollViewer == null || point.Y <= 25)
            {
                return;
            }

            // Adding HorizontalOffset turns the viewport x into a content x before it is converted
            // to a value.
            this.Value = LibHelper.PointX2Value(m_ScrollViewer.HorizontalOffset + point.X);
        }

        private void CustomTickBar_Loaded(object sender, RoutedEventArgs e)
        {
            // The Loaded and Unloaded handlers swap each other in, so the control keeps working
            // after it is unloaded and loaded again. Removing before adding prevents duplicate
            // subscriptions.
            this.Loaded -= CustomTickBar_Loaded;
            this.Unloaded -= TimelineTickBar_Unloaded;
            this.Unloaded += TimelineTickBar_Unloaded;

            this.m_ScrollViewer = this.ScrollViewer;
            this.m_ScrollViewer.ScrollChanged -= M_ScrollViewer_ScrollChanged;
            this.m_ScrollViewer.ScrollChanged += M_ScrollViewer_ScrollChanged;
            this.Maximum = this.MaxValue;
            double maxWidth = this.Maximum * 10;
            this.ScrollableWidth = maxWidth;
        }

        private void TimelineTickBar_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= TimelineTickBar_Unloaded;
            this.Loaded -= CustomTickBar_Loaded;
            this.Loaded += CustomTickBar_Loaded;

            if (m_ScrollViewer != null)
            {
                m_ScrollViewer.ScrollChanged -= M_ScrollViewer_ScrollChanged;
            }
            this.m_ScrollViewer = null;
        }

        private void OnValueChanged(double value)
        {
            if (m_ScrollViewer == null)
            {
                return;
            }
            if (m_IsCanScrollable)
            {
                double offset = m_ScrollViewer.HorizontalOffset;
                // Pixel x of the playhead in content space, e.g. Value 50 gives 528.
                double planeX = value * 10 + 12 + 16;

                // The playhead is at or past the left edge, so scroll to leave 36 pixels before
                // it.
                if (planeX - offset <= 26)
                {
                    m_ScrollViewer.ScrollToHorizontalOffset(planeX - 36);
                }
                else if (offset + m_ScrollViewer.ViewportWidth <= planeX)
                {
                    // The playhead is past the right edge, so scroll until it sits at that edge:
                    // offset 0, viewport 500 and planeX 528 scroll to 28.
                    m_ScrollViewer.ScrollToHorizontalOffset(planeX - m_ScrollViewer.ViewportWidth);
                }

                this.InvalidateVisual();
            }
            else
            {
                this.InvalidateVisual();
            }
        }

        private void M_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.InvalidateVisual();
        }



        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (m_ScrollViewer == null)
            {
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var point = e.GetPosition(this);

                // Only the ruler strip starts a drag.
                if(point.Y > 25)
                {
                    return;
                }

                m_IsCanScrollable = false;

                this.Value = LibHelper.PointX2Value(m_ScrollViewer.HorizontalOffset + point.X);

                // Scrolling is turned back on before the drag, so dragging past an edge scrolls
                // the view.
                m_IsCanScrollable = true;

                m_IsCanDrag = true;
                this.Cursor = Cursors.Hand;
                this.CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_IsCanDrag)
            {
                Point point = e.GetPosition(this);

                // The drag cannot go below Minimum.
                this.Value = Math.Max(LibHelper.PointX2Value(m_ScrollViewer.HorizontalOffset + point.X), Minimum);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            this.ReleaseMouseCapture();
            this.Cursor = Cursors.Arrow;
            m_IsCanDrag = false;
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (m_ScrollViewer == null)
            {
                return;
            }

            int val = (int)this.Value;
            int offset = (int)m_ScrollViewer.HorizontalOffset;
            Size size = new Size(this.ActualWidth, this.ActualHeight);

            double width_pane = size.Width;
            double height_pane = size.Height;

            if (width_pane <= 0 || height_pane <= 0)
            {
                return;
            }

            // A transparent fill still takes hit tests, so clicks anywhere in the 25-pixel strip
            // reach this control.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width_pane, 25));

            // The first tick just left of the viewport. Integer division truncates: offset 1000
            // gives (988)/10 = 98.
            double start = Math.Max((double)((offset - 12) / 10), Minimum);
            // The number of ticks that fit in the width, capped at Maximum: width 500 from start
            // 98 gives (148 - 98)/1 + 1 = 51 with TickFrequency 1.
            int count = (int)((Math.Min(start + (int)(width_pane / 10.0), Maximum) - start) / TickFrequency) + 1;

            double height = height_pane;
            Pen linePen = new Pen(this.Fill, 1);

            int planeX = -1;
            int planeY = -1;
            int X = -1;


            Point p1 = new Point(0, 20);
            Point p2 = new Point(0, 25);

            // With the example above, s is 150 and the loop covers 98 to 150.
            int s = (int)start + count + 1;
            if (s >= MaxValue)
            {
                // At the end of the range, all ticks move 10 pixels left and the loop stops at
                // MaxValue - 1.
                offset += 10;

                s = MaxValue - 1;
            }

            for (int i = (int)start; i <= s; i++)
            {
                // Converts content x to viewport x: i = 98 at offset 1000 lands at -8, just past
                // the left edge.
                planeX = 12 + 10 * i - offset;

                planeY = 2;
                // X stays -1 unless the playhead's tick is among those drawn, and then no marker
                // is drawn.
                if (val == i)
                {
                    X = planeX;
                }
                // Each tenth tick is a long, labelled tick. It receives i/10 as its label index.
                if (i % 10 == 0)
                {
                    int k = i / 10;
                    DrawBigItem(dc, linePen, ref k, ref height, ref planeX, ref planeY);
                }
                else
                {
                    // Short ticks run from y 20 to y 25.
                    p1.X = planeX;
                    p2.X = planeX;
                    dc.DrawLine(linePen, p1, p2);
                }

            }

            if (X > -1)
            {
                linePen = new Pen(Brushes.Orange, 1);

                p1.X = X;
                p1.Y = 15;
                p2.X = p1.X;
                p2.Y = height;
                dc.DrawLine(linePen, p1, p2);

                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    // A filled triangle 12 pixels wide and 6 tall, pointing down from y 15, forms
                    // the playhead head.
                    context.BeginFigure(new Point(p1.X - 6, p1.Y), true, false);
                    context.LineTo(new Point(p1.X + 6, p1.Y), true, false);
                    context.LineTo(new Point(p1.X, p1.Y + 6), true, true);
                    dc.DrawGeometry(Brushes.Orange, null, geometry);
                }
            }

        }

        private void DrawBigItem(DrawingContext dc, Pen linePen, ref int i, ref double height, ref int x, ref int y)
        {
            FormattedText text = null;
            // The index is shown as seconds. Large values use clock formats: 3600 and up gives
            // hh:mm:ss, 600 and up gives mm:ss, and above 60 gives m:ss, so 61 shows "1:01".
            // Smaller values show a plain count, so 60 shows "60s".
            if (i >= 3600)
            {
                TimeSpan ts = TimeSpan.FromSeconds(Minimum + i);
                text = new FormattedText(ts.ToString(@"hh\:mm\:ss"),
                        m_CultureInfo,
                        FlowDirection.LeftToRight, m_Typeface, 11, Fill);
            }
            else if (i >= 600)
            {
                TimeSpan ts = TimeSpan.FromSeconds(Minimum + i);
                text = new FormattedText(ts.ToString(@"mm\:ss"),
                        m_CultureInfo,
                        FlowDirection.LeftToRight, m_Typeface, 11, Fill);
            }
            else if (i > 60)
            {
                TimeSpan ts = TimeSpan.FromSeconds(Minimum + i);
                text = new FormattedText(ts.ToString(@"m\:ss"),
                        m_CultureInfo,
                        FlowDirection.LeftToRight, m_Typeface, 11, Fill);
            }
            else
            {
                text = new FormattedText(Convert.ToString(Convert.ToInt32(Minimum + TickFrequency * i), 10) + "s", m_CultureInfo, FlowDirection.LeftToRight, new Typeface("Verdana"), 11, Fill);
            }
            // The label is centred on the tick with its top at y.
            dc.DrawText(text, new Point(x - text.Width / 2, y));

            // The long tick runs from y 15 to the full height, under the label.
            dc.DrawLine(linePen, new Point(x, 15), new Point(x, ActualHeight));

        }
    }
}
