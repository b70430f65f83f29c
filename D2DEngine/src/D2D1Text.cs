/*
 * Lays out and draws a string with DirectWrite and Direct2D for the GraphicsText base, and while
 * editing it also draws a selection highlight or a caret. CreateTextFormat turns the text
 * properties into a TextFormat once, in the constructor. Each OnTextChanged then builds a new
 * TextLayout from the current text, can shrink its font to fit, and swaps it into m_Layout.
 * Drawing, hit testing, caret movement and measuring all read that layout, and the overhang offset
 * computed with it shifts every draw origin. m_SyncRoot keeps the layout swap, drawing and
 * disposal from overlapping, and measuring runs the same draw path through the renderer in a test
 * mode.
 */
using System;
using D2DEngine;
using GraphicsEngine;

namespace D2DEngine
{
    public class D2D1Text : GraphicsText
    {
        private D2D1Device m_Device;
        private SharpDX.DirectWrite.TextFormat m_Format;
        private SharpDX.DirectWrite.TextLayout m_Layout;
        private D2DEngine.DWriteTextRenderer m_Renderer;
        /// <summary>
        /// Offset added to every draw origin so that glyph ink DirectWrite reports outside the
        /// layout box is pulled back in. It is recomputed from the layout whenever the layout
        /// changes.
        /// </summary>
        private GraphicsVector2 m_Overhang;
        /// <summary>
        /// Lock shared by drawing, layout replacement, measuring and disposal. Monitor locks are
        /// reentrant, so CalculateDimensions can lock again while OnTextChanged already holds the
        /// lock on the same thread.
        /// </summary>
        private object m_SyncRoot;

        /// <summary>
        /// The two selection brushes and the caret stroke style are made lazily by
        /// CreateSelectionResources on first use and released in DisposeInternal.
        /// </summary>
        private D2D1Brush m_BackgroundBrush;
        private D2D1Brush m_ForegroundBrush;
        private D2D1StrokeStyle m_StrokeStyle;
        /// <summary>
        /// Size reported by GetDimensions. It is only assigned in OnTextChanged, and only when
        /// AutoSize is Width, Height or WidthAndHeight.
        /// </summary>
        private GraphicsVector2 m_Dimensions;

        /// <summary>
        /// Builds a TextFormat from the properties; a customSize of 0 means props.FontSize is used,
        /// and any other value overrides it. The auto-size rules write back into props before the
        /// switches read VerticalAlign, TextAlign and WordWrapping, so the caller's property object
        /// is changed as a side effect. A value matched by no case leaves that TextFormat setting
        /// at its DirectWrite default.
        /// </summary>
        public static SharpDX.DirectWrite.TextFormat CreateTextFormat(D2D1Device dev, GraphicsTextPropertiesBase props, float customSize = 0f)
        {
            if (customSize == 0f)
            {
                customSize = props.FontSize;
            }

            var f = new SharpDX.DirectWrite.TextFormat(dev.DWFactory, props.FontFamily, (SharpDX.DirectWrite.FontWeight)props.FontWeight, (SharpDX.DirectWrite.FontStyle)props.FontStyle, (SharpDX.DirectWrite.FontStretch)props.FontStretch, customSize);

            //auto size modifies our text properties first so all those properties are set properly later
            if (props.AutoSize == GraphicsAutoSize.Height || props.AutoSize == GraphicsAutoSize.WidthAndHeight)
            {
                // With height auto sizing, the paragraph is forced to Near alignment by the switch
                // below.
                props.VerticalAlign = GraphicsVerticalAlign.Top;
            }

            if (props.AutoSize == GraphicsAutoSize.Width || props.AutoSize == GraphicsAutoSize.WidthAndHeight)
            {
                // Width auto sizing sets Right for right-to-left text and Left otherwise; the
                // switch below maps these to Trailing and Leading.
                if (props.ReadingDirection == GraphicsReadingDirection.RightToLeft)
                {
                    props.TextAlign = GraphicsTextAlign.Right;
                }
                else
                {
                    props.TextAlign = GraphicsTextAlign.Left;
                }
            }

            if (props.AutoSize == GraphicsAutoSize.WidthAndHeight)
            {
                props.WordWrapping = GraphicsWordWrapping.NoWrap;
            }

            switch (props.VerticalAlign)
            {
                case GraphicsVerticalAlign.Top:
                    f.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Near;
                    break;
                case GraphicsVerticalAlign.Bottom:
                    f.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Far;
                    break;
                case GraphicsVerticalAlign.Center:
                    f.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Center;
                    break;
            }

            switch (props.TextAlign)
            {
                case GraphicsTextAlign.Left:
                    f.TextAlignment = SharpDX.DirectWrite.TextAlignment.Leading;
                    break;
                case GraphicsTextAlign.Right:
                    f.TextAlignment = SharpDX.DirectWrite.TextAlignment.Trailing;
                    break;
                case GraphicsTextAlign.Center:
                    f.TextAlignment = SharpDX.DirectWrite.TextAlignment.Center;
                    break;
                case GraphicsTextAlign.Justified:
                    f.TextAlignment = SharpDX.DirectWrite.TextAlignment.Justified;
                    break;
            }

            switch (props.WordWrapping)
            {
                case GraphicsWordWrapping.NoWrap:
                    f.WordWrapping = SharpDX.DirectWrite.WordWrapping.NoWrap;
                    break;
                case GraphicsWordWrapping.Wrap:
                    f.WordWrapping = SharpDX.DirectWrite.WordWrapping.Wrap;
                    break;
            }

            switch (props.ReadingDirection)
            {
                case GraphicsReadingDirection.LeftToRight:
                    f.ReadingDirection = SharpDX.DirectWrite.ReadingDirection.LeftToRight;
                    break;
                case GraphicsReadingDirection.RightToLeft:
                    f.ReadingDirection = SharpDX.DirectWrite.ReadingDirection.RightToLeft;
                    break;
            }

            // Uniform spacing uses LineSpacing for both the line height and the baseline. Zero or
            // a negative value keeps the font's default spacing.
            if (props.LineSpacing > 0)
            {
                f.SetLineSpacing(SharpDX.DirectWrite.LineSpacingMethod.Uniform, props.LineSpacing, props.LineSpacing);
            }

            return f;
        }

        public D2D1Text(GraphicsTextProperties props, D2D1Device dev) : base(props)
        {
            m_SyncRoot = new object();
            m_Device = dev;

            m_Format = CreateTextFormat(dev, props);

            // The stroke brush resource becomes the renderer's front brush and the fill brush its
            // back brush. Any resource that comes back null is passed on as null.
            D2D1Brush strokeBrush = (D2D1Brush)m_Properties.StrokeBrush.GetResource();
            D2D1Brush fillBrush = (D2D1Brush)m_Properties.FillBrush.GetResource();
            D2D1StrokeStyle strokeStyle = (D2D1StrokeStyle)m_Properties.StrokeStyle.GetResource();

            D2D1Brush backBrush = null;
            D2D1Brush frontBrush = null;
            D2D1StrokeStyle style = null;

            if (strokeBrush is object) frontBrush = strokeBrush;
            if (fillBrush is object) backBrush = fillBrush;
            if (strokeStyle is object) style = strokeStyle;

            //Create Decorations
            var underline = default(DWRITE_TEXT_DECORATION_FORMAT);
            var strikethrough = default(DWRITE_TEXT_DECORATION_FORMAT);
            // Both decoration structs start as defaults, which leaves enabled false. Only the
            // locations found in m_Properties.Decorations overwrite them.
            CreateDecorations(m_Properties, ref underline, ref strikethrough);

            // The renderer receives the device factory, the context and these resources once; each
            // later layout is handed to it through SetLayout.
            m_Renderer = new DWriteTextRenderer(m_Device.Factory, m_Device.D2Context, frontBrush, backBrush, m_Properties.StrokeThickness, style, underline, strikethrough);
        }

        /// <summary>
        /// Fills at most one underline and one strikethrough from the decoration list. When several
        /// entries share a location the last one wins, and entries with any other location are
        /// built but discarded. A null brush or style resource leaves that field at its default,
        /// while thickness is always copied.
        /// </summary>
        internal static void CreateDecorations(GraphicsTextPropertiesBase t, ref DWRITE_TEXT_DECORATION_FORMAT underline, ref DWRITE_TEXT_DECORATION_FORMAT strikethrough)
        {
            if (t.Decorations is null) return;

            foreach (GraphicsTextDecorationProperties d in t.Decorations)
            {
                var e = default(DWRITE_TEXT_DECORATION_FORMAT);
                e.enabled = true;
                e.location = d.Location;

                if (d.FillBrush is object)
                {
                    var fill = (D2D1Brush)d.FillBrush.GetResource();
                    if (fill is object) e.fill = fill;
                }

                if (d.StrokeBrush is object)
                {
                    var stroke = (D2D1Brush)d.StrokeBrush.GetResource();
                    if (stroke is object) e.stroke = stroke;
                }

                if (d.StrokeStyle is object)
                {
                    var ss = (D2D1StrokeStyle)d.StrokeStyle.GetResource();
                    if (ss is object) e.style = ss;
                }

                e.thickness = d.StrokeThickness;

                if (e.location == GraphicsTextDecorationLocation.Strikethrough)
                {
                    strikethrough = e;
                }
                else if (e.location == GraphicsTextDecorationLocation.Underline)
                {
                    underline = e;
                }
            }
        }

        /// <summary>
        /// Creates each of the three resources only when its field is null, so repeated calls from
        /// every draw reuse them. The highlight colour is the inverse of the fill colour, replaced
        /// by mid grey when the inverse is pure white or pure black. For example, a black fill
        /// inverts to white and becomes (0.5, 0.5, 0.5, 1). The caret brush uses the fill colour
        /// itself, drawn with a solid stroke style.
        /// </summary>
        protected void CreateSelectionResources()
        {
            GraphicsBrushProperties b;
            GraphicsStrokeStyleProperties ss;

            if (m_BackgroundBrush is null)
            {
                b = new GraphicsBrushProperties();
                b.Type = GraphicsBrushType.Color;
                ColorF c = ColorF.Invert(m_Properties.FillBrush.Color);
                if(c == ColorF.White | c == ColorF.Black)
                {
                    c = new ColorF(0.5f, 0.5f, 0.5f, 1f);
                }

                b.Color = c;

                m_BackgroundBrush = (D2D1Brush)m_Device.CreateBrush(b);
            }

            if (m_StrokeStyle is null)
            {
                ss = new GraphicsStrokeStyleProperties();
                ss.DashStyle = GraphicsDashStyle.Solid;
                m_StrokeStyle = (D2D1StrokeStyle)m_Device.CreateStrokeStyle(ss);
            }

            if (m_ForegroundBrush is null)
            {
                b = new GraphicsBrushProperties();
                b.Type = GraphicsBrushType.Color;
                b.Color = m_Properties.FillBrush.Color;
                m_ForegroundBrush = (D2D1Brush)m_Device.CreateBrush(b);
            }
        }

        /// <summary>
        /// Draws the current layout with its selection or caret at (x, y). The lock stops
        /// OnTextChanged or DisposeInternal from replacing or disposing m_Layout during the draw.
        /// </summary>
        public void Draw(float x, float y)
        {
            lock (m_SyncRoot)
            {
                DrawInternal(m_Layout, x, y, true);
            }
        }

        /// <summary>
        /// Shared by Draw and CalculateDimensions; when measuring, selection is false so no
        /// highlight or caret reaches the device context. SetLayout runs before drawing, and the
        /// selection is painted before the glyphs so the text lands on top of the highlight. Both
        /// use the origin shifted by m_Overhang.
        /// </summary>
        private void DrawInternal(SharpDX.DirectWrite.TextLayout t, float x, float y, bool selection)
        {
            if (t is null) return;

            var r = m_Renderer;
            if (r is object && t is object)
            {
                m_Renderer.SetLayout(t);

                if (selection)
                {
                    DrawSelection(x + m_Overhang.X, y + m_Overhang.Y, t);
                }

                t.Draw(r, x + m_Overhang.X, y + m_Overhang.Y);
            }
        }

        /// <summary>
        /// Maps a point in layout coordinates to a caret index. When IsThreadSTA is true, the call
        /// is passed to GraphicsDispatcher.Current.Invoke, which runs this method again inside the
        /// callback and stores its result in r before returning. With no layout the answer is 0.
        /// </summary>
        protected override int HitTestPosition(GraphicsVector2 v)
        {
            if (GraphicsDispatcher.IsThreadSTA())
            {
                int r = 0;
                GraphicsDispatcher.Current.Invoke((a) =>
                {
                    r = HitTestPosition(v);
                });

                return r;
            }
            else
            {
                if (m_Layout is object)
                {
                    var result = m_Layout.HitTestPoint(v.X, v.Y, out _, out SharpDX.Mathematics.Interop.RawBool isTrailingHit);

                    int cp = result.TextPosition;

                    // A leading hit moves past the character whenever X is at or right of its left
                    // edge, and a trailing hit does so only past the character's midpoint. With
                    // Left 10 and Width 8, a trailing hit at X 15 (beyond 14) gives TextPosition +
                    // 1, while X 12 keeps TextPosition.
                    if (!isTrailingHit)
                    {
                        if (v.X >= result.Left)
                        {
                            cp += 1;
                        }
                    }
                    else
                    {
                        if (v.X > result.Left + (result.Width / 2))
                        {
                            cp += 1;
                        }
                    }

                    return cp;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns at once unless Editing. With a non-empty selection, HitTestTextRange gets the
        /// draw origin, so its rectangles are already in target coordinates and are filled with the
        /// highlight brush. With an empty selection it draws a caret 2 units wide at
        /// SelectionStart, spanning the line height, and skips it while m_CursorBlink is set.
        /// </summary>
        private void DrawSelection(float x, float y, SharpDX.DirectWrite.TextLayout t)
        {
            if (!Editing) return;

            int p = SelectionStart;
            int l = SelectionLength;
            float xx, yy;
            SharpDX.DirectWrite.HitTestMetrics hm;

            if (l > 0)
            {
                var r = t.HitTestTextRange(p, l, x, y);
                if (r is object)
                {
                    CreateSelectionResources();
                    for (int i = 0; i < r.Length; i++)
                    {
                        var rr = new SharpDX.Mathematics.Interop.RawRectangleF();
                        rr.Left = r[i].Left;
                        rr.Top = r[i].Top;
                        rr.Right = r[i].Left + r[i].Width;
                        rr.Bottom = r[i].Top + r[i].Height;

                        m_Device.D2Context.FillRectangle(rr, m_BackgroundBrush.Brush);
                    }
                }
            }
            else
            {
                if (m_CursorBlink) return;
                xx = 0;
                yy = 0;
                // Passing false asks for the leading edge of the character at p, so the caret sits
                // just before that character.
                hm = t.HitTestTextPosition(p, false, out xx, out yy);
                CreateSelectionResources();
                var r1 = new SharpDX.Mathematics.Interop.RawVector2();
                r1.X = hm.Left + x;
                r1.Y = hm.Top + y;
                var r2 = new SharpDX.Mathematics.Interop.RawVector2();
                r2.X = hm.Left + x;
                r2.Y = hm.Top + hm.Height + y;

                // A caret at X 0 is moved to 2, because half of a 2-wide line centred on 0 would
                // fall left of the origin.
                if (r1.X == 0) r1.X = 2;
                if (r2.X == 0) r2.X = 2;

                m_Device.D2Context.DrawLine(r1, r2, m_ForegroundBrush.Brush, 2, m_StrokeStyle.StrokeStyle);
            }
        }

        /// <summary>
        /// Moves the caret one line up or down. On the STA path the call is queued with BeginInvoke
        /// and this call returns at once, so the move happens later. The caret point at
        /// SelectionStart is shifted by the height of its own line, hit tested, and the result
        /// collapses the selection to that index.
        /// </summary>
        public override void MoveUpDown(bool up)
        {
            if (GraphicsDispatcher.IsThreadSTA())
            {
                GraphicsDispatcher.Current.BeginInvoke((a) =>
                {
                    MoveUpDown(up);
                });

                return;
            }

            var t = m_Layout;

            if (t is null) return;

            int cp = SelectionStart;
            float x = 0, y = 0;

            var hm = t.HitTestTextPosition(cp, false, out x, out y);
            // Example: a caret point at y 40 on a 20-high line probes y 60 going down or y 20
            // going up, which lands inside the neighbouring line.
            y = !up ? y + hm.Height : y - hm.Height;
            int cp2 = HitTestPosition(new GraphicsVector2(x, y));
            // The check only runs on upward moves that land on an earlier, non-zero index; the
            // landing point's y is compared with the probe before the adjustment below.
            if (up && cp2 < cp && cp2 > 0)
            {
                var yy = 0f;
                hm = t.HitTestTextPosition(cp2, false, out x, out yy);
                if (yy > y)
                {
                    //This is a super hacky way to fix the previous line not displaying correctly.
                    //All it does is move back one character and to get the correct next line position.
                    cp2 -= 1;
                }
            }
            SetSelection(cp2, 0);
        }

        /// <summary>
        /// Rebuilds the layout for the current text within bounds from the properties, and is
        /// marshalled through Invoke in the same way as HitTestPosition. After the layout is
        /// swapped in, the overhang and, for auto-size modes, the reported dimensions are
        /// refreshed.
        /// </summary>
        protected override void OnTextChanged()
        {
            if (GraphicsDispatcher.IsThreadSTA())
            {
                GraphicsDispatcher.Current.Invoke((a) =>
                {
                    OnTextChanged();
                });

                return;
            }

            float width = m_Properties.Width;
            float height = m_Properties.Height;
            bool autoSize = false;

            // The else-if means WidthAndHeight only ever takes this branch: width becomes unbounded but
            // height keeps the property value.
            if (m_Properties.AutoSize == GraphicsAutoSize.Width | m_Properties.AutoSize == GraphicsAutoSize.WidthAndHeight)
            {
                // An unbounded width lets lines run to their natural length before they are
                // measured.
                width = float.MaxValue;
                autoSize = true;
            }
            else if (m_Properties.AutoSize == GraphicsAutoSize.Height | m_Properties.AutoSize == GraphicsAutoSize.WidthAndHeight)
            {
                height = float.MaxValue;
                autoSize = true;
            }

            var l = base.Text;

            // The layout is built outside the lock and swapped in under it, so Draw keeps using
            // the old layout until the new one is complete.
            var i = new SharpDX.DirectWrite.TextLayout(m_Device.DWFactory, l, m_Format, width, height);
            if (i is object)
            {
                lock (m_SyncRoot)
                {
                    // Shrink mode lowers the font one point at a time across the whole text until
                    // the measured size plus padding fits. Width overflow only counts with NoWrap,
                    // while height overflow always counts, and the loop stops once the size is 2
                    // or less. Example: FontSize 12 measuring 130 wide in a width of 100 with
                    // NoWrap tries 11, then 10, and so on until it fits.
                    if (m_Properties.AutoSize == GraphicsAutoSize.Shrink)
                    {
                        //We need to scale our font.
                        var fontSize = m_Properties.FontSize;

                        // StartPosition stays 0 and Length is int.MaxValue, so the size change
                        // covers every character.
                        var r = new SharpDX.DirectWrite.TextRange();
                        r.Length = int.MaxValue;

                        while (true)
                        {
                            // Refreshed on each pass because CalculateDimensions draws through
                            // DrawInternal, which offsets by m_Overhang.
                            m_Overhang = CalculateOverhang(i, m_Properties);

                            GraphicsVector2 d = CalculateDimensions(i, true);
                            GraphicsVector2 padding = GetPadding(i, m_Properties);
                            d.X += padding.X;
                            d.Y += padding.Y;

                            if (!((d.X > width & m_Properties.WordWrapping == GraphicsWordWrapping.NoWrap) | d.Y > height) || fontSize <= 2f)
                            {
                                break;
                            }

                            //Scale.
                            fontSize -= 1;
                            i.SetFontSize(fontSize, r);
                        }
                    }

                    // The old layout is disposed only once the replacement exists, and under the
                    // lock, so no draw can be using it.
                    m_Layout?.Dispose();
                    m_Layout = i;
                    m_Overhang = CalculateOverhang(i, m_Properties);

                    // Only Width, Height and WidthAndHeight set autoSize; Shrink and the other
                    // modes leave m_Dimensions as it was.
                    if (autoSize)
                    {
                        m_Dimensions = LimitAndRoundDimensions(CalculateDimensions(m_Layout, false));
                    }
                }
            }

            // The base is notified after the swap, so anything it triggers sees the new layout.
            base.OnTextChanged();
        }

        /// <summary>
        /// DirectWrite overhang is negative when ink stops short of a layout edge. For the edge
        /// matching the vertical alignment and the actual horizontal alignment, that gap comes back
        /// as a positive padding. Example: Top alignment with OverhangMetrics.Top of -4 gives Y 4,
        /// and centred alignments give 0.
        /// </summary>
        private GraphicsVector2 GetPadding(SharpDX.DirectWrite.TextLayout l, GraphicsTextProperties props)
        {
            var v = GraphicsVector2.Zero;
            var o = l.OverhangMetrics;

            if (props.VerticalAlign == GraphicsVerticalAlign.Bottom & o.Bottom < 0)
            {
                v.Y = -o.Bottom;
            }
            else if (props.VerticalAlign == GraphicsVerticalAlign.Top & o.Top < 0)
            {
                v.Y = -o.Top;
            }

            if (props.GetActualTextAlign() == GraphicsTextAlign.Right & o.Right < 0)
            {
                v.X = -o.Right;
            }
            else if (props.GetActualTextAlign() == GraphicsTextAlign.Left & o.Left < 0)
            {
                v.X = -o.Left;
            }

            return v;
        }

        /// <summary>
        /// Computes the draw offset: Top pushes down by o.Top, Bottom pulls up by o.Bottom, and
        /// Left and Right work the same way horizontally. Without IgnoreOverhang only positive
        /// overhang (ink beyond the box) is corrected; with it, negative overhang is applied too,
        /// so ink sits flush with the edge. Example: Top with o.Top of 3 gives Y 3 either way,
        /// while o.Top of -2 gives 0 normally and -2 with IgnoreOverhang. Centre and justified
        /// alignments leave 0.
        /// </summary>
        private GraphicsVector2 CalculateOverhang(SharpDX.DirectWrite.TextLayout l, GraphicsTextProperties props)
        {
            var v = GraphicsVector2.Zero;
            var o = l.OverhangMetrics;
            var align = props.GetActualTextAlign();

            switch (props.VerticalAlign)
            {
                case GraphicsVerticalAlign.Top:
                    if (props.IgnoreOverhang)
                    {
                        v.Y = o.Top;
                    }
                    else if (o.Top > 0)
                    {
                        v.Y = o.Top;
                    }
                    break;
                case GraphicsVerticalAlign.Bottom:
                    if (props.IgnoreOverhang)
                    {
                        v.Y = -o.Bottom;
                    }
                    else if (o.Bottom > 0)
                    {
                        v.Y = -o.Bottom;
                    }
                    break;
            }

            switch (align)
            {
                case GraphicsTextAlign.Left:
                    if (props.IgnoreOverhang)
                    {
                        v.X = o.Left;
                    }
                    else if (o.Left > 0)
                    {
                        v.X = o.Left;
                    }
                    break;
                case GraphicsTextAlign.Right:
                    if (props.IgnoreOverhang)
                    {
                        v.X = -o.Right;
                    }
                    else if (o.Right > 0)
                    {
                        v.X = -o.Right;
                    }
                    break;
            }

            return v;
        }

        /// <summary>
        /// Each axis becomes one more than its integer part and is capped at 8192. For example
        /// 120.4 gives 121, 120 also gives 121, and 9000.7 gives 8192.
        /// </summary>
        private GraphicsVector2 LimitAndRoundDimensions(GraphicsVector2 d)
        {
            d.X = (float)(Math.Truncate(d.X) + 1);
            d.Y = (float)(Math.Truncate(d.Y) + 1);

            if (d.X > 8192) d.X = 8192;
            if (d.Y > 8192) d.Y = 8192;

            return d;
        }

        /// <summary>
        /// Measures a layout by drawing it through the renderer in test mode at (0, 0) with no
        /// selection, then taking the larger value per axis of that result and the DirectWrite
        /// metrics. With textAreaOnly the metrics' Left and Top are ignored; otherwise they are
        /// added, so a width of 80 with Left 10 counts as 90.
        /// </summary>
        private GraphicsVector2 CalculateDimensions(SharpDX.DirectWrite.TextLayout l, bool textAreaOnly)
        {
            GraphicsVector2 d = GraphicsVector2.Zero;
            lock (m_SyncRoot)
            {
                // EndTest sits in finally so the renderer always leaves test mode, even if drawing
                // throws.
                m_Renderer.BeginTest();
                try
                {
                    DrawInternal(l, 0f, 0f, false);
                }
                finally
                {
                    d = m_Renderer.EndTest(textAreaOnly);
                }

                GraphicsVector2 td = GraphicsVector2.Zero;
                var m = l.Metrics;

                if (textAreaOnly)
                {
                    td.X = m.WidthIncludingTrailingWhitespace;
                    td.Y = m.Height;
                }
                else
                {
                    td.X = m.WidthIncludingTrailingWhitespace + m.Left;
                    td.Y = m.Height + m.Top;
                }

                if (td.X > d.X) d.X = td.X;
                if (td.Y > d.Y) d.Y = td.Y;
            }

            return d;
        }

        /// <summary>
        /// Releases the format, the layout and the lazily made selection resources under the lock,
        /// so no Draw runs during the release. With m_Layout null, later Draw calls return without
        /// drawing.
        /// </summary>
        protected override void DisposeInternal()
        {
            lock (m_SyncRoot)
            {
                m_Format?.Dispose();
                m_Format = null;
                m_Layout?.Dispose();
                m_Layout = null;

                m_BackgroundBrush?.Dispose();
                m_BackgroundBrush = null;
                m_StrokeStyle?.Dispose();
                m_StrokeStyle = null;
                m_ForegroundBrush?.Dispose();
                m_ForegroundBrush = null;
            }

            base.DisposeInternal();
        }

        /// <summary>
        /// Returns the last auto-size measurement without measuring again.
        /// </summary>
        public override GraphicsVector2 GetDimensions()
        {
            return m_Dimensions;
        }
    }
}
