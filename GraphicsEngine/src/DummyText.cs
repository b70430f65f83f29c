using System;

namespace GraphicsEngine
{
    /// <summary>
    /// Text layout of the hardware-free device: it keeps the text and edit state of the base class
    /// and estimates its size from the font size (half an em per character, 1.2 em per line),
    /// since no font is measured.
    /// </summary>
    public class DummyText : GraphicsText
    {
        public DummyText(GraphicsTextProperties props) : base(props)
        {
        }

        public override GraphicsVector2 GetDimensions()
        {
            string[] lines = (Text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines)
            {
                longest = Math.Max(longest, l.TrimEnd('\r').Length);
            }
            float size = m_Properties.FontSize;
            return new GraphicsVector2(longest * size * 0.5f, lines.Length * size * 1.2f);
        }
    }
}
