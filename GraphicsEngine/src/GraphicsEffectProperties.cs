/*
 * Plain value form of an effect's settings, copied by value between GraphicsEffect and the device.
 */
using System.Drawing;

namespace GraphicsEngine
{
    public struct GraphicsEffectProperties
    {
        public GraphicsEffectType Type;
        public float BlurAmount;
        public ColorF Color;
        public GraphicsVector2 Offset;
        public GraphicsEffectMode Mode;
        public GraphicsVector2 Angle;
        public GraphicsVector2 CenterOffset;
        public float Depth;

        /// <summary>
        /// Sets every field except Type, which keeps the enum's zero value; for example Angle
        /// starts at (30, 0) and Depth at 0.5.
        /// </summary>
        public static GraphicsEffectProperties Defaults()
        {
            return new GraphicsEffectProperties()
            {
                BlurAmount = 0.0f,
                Color = ColorF.Black,
                Offset = GraphicsVector2.Zero,
                Mode = GraphicsEffectMode.Replace,
                Angle = new GraphicsVector2(30.0f, 0.0f),
                CenterOffset = GraphicsVector2.Zero,
				Depth = 0.5f
            };
        }
    }
}
