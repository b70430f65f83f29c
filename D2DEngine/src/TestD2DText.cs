/*
 * Draws a fixed sample string through a custom DirectWrite text renderer and reports the laid-out
 * size. The constructor builds the format and layout once; only the text alignment comes from the
 * given properties. Draw hands the layout to the renderer, which paints through the device's
 * Direct2D context. GetDimensions rounds the layout metrics and caps them for the caller.
 */
using System;
using GraphicsEngine;
using SharpDX.DirectWrite;

namespace D2DEngine;

public class TestD2DText : GraphicsText
{
    private TextLayout m_Layout;

    private TextFormat m_TextFormat;

    private CustomTextRenderer customTextRenderer;

    public string FontFamilyName { get; set; }

    public float FontSize { get; set; }

    public string FontText { get; set; }

    public TestD2DText(GraphicsTextProperties prop, D2D1Device dev)
        : base(prop)
    {
        // The family, size and text are fixed here, and the layout below is built from these
        // values once, so setting the properties later does not change what is drawn.
        FontFamilyName = "Gabriola";
        FontSize = 72f;
        FontText = "Client Drawing Effect Example!";
        m_TextFormat = new TextFormat(dev.DWFactory, FontFamilyName, FontSize)
        {
            TextAlignment = prop.TextAlign switch
            {
                GraphicsTextAlign.Right => TextAlignment.Trailing,
                GraphicsTextAlign.Center => TextAlignment.Center,
                GraphicsTextAlign.Justified => TextAlignment.Justified,
                _ => TextAlignment.Leading
            },
            ParagraphAlignment = ParagraphAlignment.Center
        };
        // The text wraps and aligns within a 200 by 100 box, centred vertically by the format.
        m_Layout = new TextLayout(dev.DWFactory, FontText, m_TextFormat, 200f, 100f);
        customTextRenderer = new CustomTextRenderer(dev.Factory, dev.D2Context);
    }

    public void Draw(float x, float y)
    {
        m_Layout.Draw((TextRenderer)customTextRenderer, x, y);
    }

    public override GraphicsVector2 GetDimensions()
    {
        TextMetrics metrics = m_Layout.Metrics;
        GraphicsVector2 result = default(GraphicsVector2);
        // Rounding is to even and then one is added, so 123.5 becomes 125, and so does 124.5.
        result.X = (float)(Math.Round(metrics.WidthIncludingTrailingWhitespace, MidpointRounding.ToEven) + 1.0);
        result.Y = (float)(Math.Round(metrics.Height, MidpointRounding.ToEven) + 1.0);
        // Each dimension is capped at 8192.
        if (result.X > 8192f)
        {
            result.X = 8192f;
        }
        if (result.Y > 8192f)
        {
            result.Y = 8192f;
        }
        return result;
    }
}
