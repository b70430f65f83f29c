/*
 * Holds a brush's settings (solid color, linear or radial gradient, or bitmap) as named entries in
 * a property bag and exposes them as typed accessors. The constructor registers every entry with
 * its default, and the accessors read and write those same entries by key. ToProperties copies the
 * current values into a plain GraphicsBrushProperties object. CreateResource passes that copy to
 * the composition's device to build the rendered brush, or returns null when the brush cannot be
 * drawn. FromProperties writes such a copy back into a brush, and Clone uses the two together to
 * duplicate a brush within the same composition.
 */
using System;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Brush", true)]
    public class GraphicsBrush : GraphicsResourceProperties
    {
        /// <summary>
        /// These keys are used twice: the constructor registers each entry under its key, and the
        /// accessor of the same name looks it up by that key, so both uses must stay in step.
        /// </summary>
        public const string TYPE_PROPERTY = "Type";
        public const string COLOR_PROPERTY = "Color";
        public const string STARTPOINT_PROPERTY = "StartPoint";
        public const string ENDPOINT_PROPERTY = "EndPoint";
        public const string STOPS_PROPERTY = "Stops";
        public const string CENTER_PROPERTY = "Center";
        public const string CENTER_OFFSET_PROPERTY = "CenterOffset";
        public const string RADIUS_PROPERTY = "Radius";
        public const string WRAP_X_PROPERTY = "WrapX";
        public const string WRAP_Y_PROPERTY = "WrapY";
        public const string OFFSET_PROPERTY = "Offset";
        public const string BITMAP_PROPERTY = "Bitmap";
        public const string BITMAP_SIZEMODE_PROPERTY = "BitmapSizeMode";
        public const string BITMAP_SCALE_PROPERTY = "BitmapScale";

        public GraphicsVector2 BitmapScale
        {
            get
            {
                // A null stored value reads back as default(GraphicsVector2) instead of failing on
                // the unboxing cast; the color and every other vector accessor below handle null
                // the same way.
                var v = GetProperty(BITMAP_SCALE_PROPERTY).Value;
                if (v == null)
                    return default(GraphicsVector2);
                return (GraphicsVector2)v;
            }
            set
            {
                GetProperty(BITMAP_SCALE_PROPERTY).Value = value;
            }
        }

        public GraphicsBrushType Type
        {
            get
            {
                // Conversions.ToInteger accepts a boxed enum as well as other numeric forms, and
                // the resulting int is then cast back to the enum.
                return (GraphicsBrushType)Conversions.ToInteger(GetProperty(TYPE_PROPERTY).Value);
            }
            set
            {
                GetProperty(TYPE_PROPERTY).Value = value;
            }
        }

        public ColorF Color
        {
            get
            {
                var v = GetProperty(COLOR_PROPERTY).Value;
                if (v == null)
                    return default(ColorF);
                return (ColorF)v;
            }
            set
            {
                GetProperty(COLOR_PROPERTY).Value = value;
            }
        }

        public float GradientAngle
        {
            get
            {
                // The angle is not stored; it is computed each time from StartPoint and EndPoint,
                // so setting either point also changes the angle read back here.
                var s = this.StartPoint;
                var e = this.EndPoint;
                return GraphicsHelper.PointsToAngle(s.X, s.Y, e.X, e.Y);
            }
            set
            {
                // C# float remainder keeps the sign of the value, so 370 becomes 10, 720 becomes
                // 0, and -30 stays -30 when it is passed on.
                value %= 360;
                // The four numbers returned are read as start X and Y, then end X and Y.
                var p = GraphicsHelper.AngleToPoints(value);
                var s = new GraphicsVector2(p[0], p[1]);
                var e = new GraphicsVector2(p[2], p[3]);
                // The angle exists only through these two points, so both must be written for a
                // later read of GradientAngle to reflect the new value.
                this.StartPoint = s;
                this.EndPoint = e;
            }
        }

        public GraphicsVector2 StartPoint
        {
            get
            {
                var v = GetProperty(STARTPOINT_PROPERTY).Value;
                if (v == null)
                    return default(GraphicsVector2);
                return (GraphicsVector2)v;
            }
            set
            {
                GetProperty(STARTPOINT_PROPERTY).Value = value;
            }
        }

        public GraphicsVector2 EndPoint
        {
            get
            {
                var v = GetProperty(ENDPOINT_PROPERTY).Value;
                if (v == null)
                    return default(GraphicsVector2);
                return (GraphicsVector2)v;
            }
            set
            {
                GetProperty(ENDPOINT_PROPERTY).Value = value;
            }
        }

        public GraphicsPropertiesList Stops
        {
            get
            {
                // The value is cast without a null check; the constructor seeds an empty list, so
                // a fresh brush always returns a list here.
                return (GraphicsPropertiesList)GetProperty(STOPS_PROPERTY).Value;
            }
            set
            {
                GetProperty(STOPS_PROPERTY).Value = value;
            }
        }

        public GraphicsVector2 Center
        {
            get
            {
                var v = GetProperty(CENTER_PROPERTY).Value;
                if (v == null)
                    return default(GraphicsVector2);
                return (GraphicsVector2)v;
            }
            set
            {
                GetProperty(CENTER_PROPERTY).Value = value;
            }
        }

        public GraphicsVector2 CenterOffset
        {
            get
            {
                var v = GetProperty(CENTER_OFFSET_PROPERTY).Value;
                if (v == null)
                    return default(GraphicsVector2);
                return (GraphicsVector2)v;
            }
            set
            {
                GetProperty(CENTER_OFFSET_PROPERTY).Value = value;
            }
        }

        public GraphicsVector2 Radius
        {
            get
            {
                var v = GetProperty(RADIUS_PROPERTY).Value;
                if (v == null)
                    return default(GraphicsVector2);
                return (GraphicsVector2)v;
            }
            set
            {
                GetProperty(RADIUS_PROPERTY).Value = value;
            }
        }

        public GraphicsBitmap Bitmap
        {
            get
            {
                return (GraphicsBitmap)GetProperty(BITMAP_PROPERTY).Value;
            }
            set
            {
                GetProperty(BITMAP_PROPERTY).Value = value;
            }
        }

        public GraphicsWrap WrapX
        {
            get
            {
                return (GraphicsWrap)Conversions.ToInteger(GetProperty(WRAP_X_PROPERTY).Value);
            }
            set
            {
                GetProperty(WRAP_X_PROPERTY).Value = value;
            }
        }

        public GraphicsWrap WrapY
        {
            get
            {
                return (GraphicsWrap)Conversions.ToInteger(GetProperty(WRAP_Y_PROPERTY).Value);
            }
            set
            {
                GetProperty(WRAP_Y_PROPERTY).Value = value;
            }
        }

        public GraphicsVector2 Offset
        {
            get
            {
                var v = GetProperty(OFFSET_PROPERTY).Value;
                if (v == null)
                    return default(GraphicsVector2);
                return (GraphicsVector2)v;
            }
            set
            {
                GetProperty(OFFSET_PROPERTY).Value = value;
            }
        }

        public GraphicsSizeMode BitmapSizeMode
        {
            get
            {
                return (GraphicsSizeMode)Conversions.ToInteger(GetProperty(BITMAP_SIZEMODE_PROPERTY).Value);
            }
            set
            {
                GetProperty(BITMAP_SIZEMODE_PROPERTY).Value = value;
            }
        }

        public GraphicsBrush(GraphicsCompositionBase c) : base(c)
        {
            // Defaults give a solid-color brush with a transparent color, a gradient running from
            // (0,0) to (0,1), center and radius of 0.5, mirrored wrapping on both axes, stretch
            // sizing and a scale of (1,1).
            AddProperty(TYPE_PROPERTY, GraphicsBrushType.Color);
            AddProperty(COLOR_PROPERTY, ColorF.Transparent);
            AddProperty(STARTPOINT_PROPERTY, new GraphicsVector2(0, 0));
            AddProperty(ENDPOINT_PROPERTY, new GraphicsVector2(0, 1));
            AddProperty(STOPS_PROPERTY, new GraphicsPropertiesList());
            AddProperty(CENTER_PROPERTY, new GraphicsVector2(0.5F, 0.5F));
            AddProperty(CENTER_OFFSET_PROPERTY, new GraphicsVector2(0, 0));
            AddProperty(RADIUS_PROPERTY, new GraphicsVector2(0.5F, 0.5F));
            // The Bitmap entry is registered with a type rather than a value, and is given a
            // GraphicsBitmapSource instance just below.
            AddProperty(BITMAP_PROPERTY, typeof(GraphicsBitmapSource));
            AddProperty(WRAP_X_PROPERTY, GraphicsWrap.Mirror);
            AddProperty(WRAP_Y_PROPERTY, GraphicsWrap.Mirror);
            AddProperty(BITMAP_SIZEMODE_PROPERTY, GraphicsSizeMode.Stretch);
            AddProperty(OFFSET_PROPERTY, GraphicsVector2.Zero);
            AddProperty(BITMAP_SCALE_PROPERTY, new GraphicsVector2(1, 1));
            // The assignment must come after AddProperty, because the Bitmap setter looks the
            // entry up by key; the new source is created in the same composition.
            this.Bitmap = new GraphicsBitmapSource(c);
        }

        public void CreateDefaultStops()
        {
            var color = this.Color;
            // Two transparent stops would give a gradient that draws nothing, so a transparent
            // color is replaced by a fixed fallback color for the first stop.
            if (color == ColorF.Transparent)
                color = ColorF.FromARGB(1, 1, 0, 0);
            // Any existing stops are discarded, so the list ends with exactly two stops: the color
            // at offset 0 fading to transparent at offset 1.
            this.Stops.Clear();
            this.Stops.Add(GraphicsGradientStop.Create(0, color));
            this.Stops.Add(GraphicsGradientStop.Create(1, ColorF.Transparent));
        }

        protected override GraphicsResource CreateResource()
        {
            try
            {
                // A transparent brush needs no device object, so it returns null before any
                // properties are built.
                if (this.Type == GraphicsBrushType.Transparent)
                    return null;
                // One copy is built here, used for the checks below, and passed to the device, so
                // the device sees the same values that were checked.
                var p = this.ToProperties();
                if (this.Type == GraphicsBrushType.LinearGradient)
                {
                    // A gradient with no stops returns null instead of being passed to the device;
                    // the radial case below follows the same rule.
                    if (p.Stops.Length == 0)
                        return null;
                }
                else if (this.Type == GraphicsBrushType.RadialGradient)
                {
                    if (p.Stops.Length == 0)
                        return null;
                }
                else if (this.Type == GraphicsBrushType.Bitmap)
                {

                    // A bitmap brush is only built once its bitmap has a resource of its own;
                    // until then there is no brush.
                    if (this.Bitmap.GetResource() == null)
                       return null;
                }
                return this.m_Composition.Device.CreateBrush(p);
            }
            catch (Exception ex)
            {
                // Any exception during the checks or in the device call also yields null, so
                // callers see the same result as for a brush that cannot be drawn.
                return null;
            }
        }

        public GraphicsBrushProperties ToProperties()
        {
            // Value-type fields are copied, but the Stops array holds the same stop objects as the
            // list and Bitmap is the same instance, so the result shares both with this brush.
            var p = new GraphicsBrushProperties();
            p.Type = this.Type;
            p.Color = this.Color;
            p.Stops = (GraphicsGradientStop[])this.Stops.ToArray<GraphicsGradientStop>();
            p.StartPoint = StartPoint;
            p.EndPoint = EndPoint;
            p.Radius = Radius;
            p.Center = Center;
            p.CenterOffset = CenterOffset;
            p.Bitmap = Bitmap;
            p.WrapX = WrapX;
            p.WrapY = WrapY;
            p.Offset = Offset;
            p.BitmapSizeMode = BitmapSizeMode;
            p.BitmapScale = BitmapScale;

            return p;
        }

        public void FromProperties(GraphicsBrushProperties b)
        {
            this.Type = b.Type;
            this.Color = b.Color;
            // Stops are cleared and then filled with clones, so afterwards this brush does not
            // share stop objects with b.
            this.Stops.Clear();
            foreach (var p in b.Stops)
            {
                this.Stops.Add((GraphicsProperties)p.Clone());
            }
            this.StartPoint = b.StartPoint;
            this.EndPoint = b.EndPoint;
            this.Radius = b.Radius;
            this.Center = b.Center;
            this.CenterOffset = b.CenterOffset;
            // The bitmap is cloned rather than shared; b.Bitmap must not be null, because Clone is
            // called on it.
            this.Bitmap = (GraphicsBitmap)b.Bitmap.Clone();
            WrapX = b.WrapX;
            WrapY = b.WrapY;
            Offset = b.Offset;
            this.BitmapSizeMode = b.BitmapSizeMode;
            BitmapScale = b.BitmapScale;
        }

        public override string ToString()
        {
            // Returns only the brush type name, for example "LinearGradient", and none of its
            // colors or points.
            return Type.ToString();
        }

        public override object Clone()
        {
            // The round trip through ToProperties and FromProperties gives the copy its own clones
            // of the stops and the bitmap, in the same composition.
            var brush = new GraphicsBrush(this.m_Composition);
            brush.FromProperties(this.ToProperties());
            return brush;
        }
    }

    /// <summary>
    /// A plain set of fields holding one brush's values: ToProperties fills it, the device's
    /// CreateBrush receives it, and a GraphicsBrushResource keeps it.
    /// </summary>
    public class GraphicsBrushProperties
    {
        public GraphicsBrushType Type;
        public ColorF Color;

        public GraphicsVector2 StartPoint;
        public GraphicsVector2 EndPoint;
        public GraphicsGradientStop[] Stops;

        public GraphicsVector2 Center;
        public GraphicsVector2 CenterOffset;

        public GraphicsWrap WrapX;
        public GraphicsWrap WrapY;
        public GraphicsVector2 Offset;

        public GraphicsVector2 Radius;

        public GraphicsBitmap Bitmap;
        public GraphicsSizeMode BitmapSizeMode;

        public GraphicsVector2 BitmapScale;
    }

    public class GraphicsBrushResource : GraphicsResource
    {
        /// <summary>
        /// The resource stores the object it is given, not a copy, so later changes to that object
        /// are seen through Properties.
        /// </summary>
        protected GraphicsBrushProperties m_Properties;

        public GraphicsBrushProperties Properties { get { return m_Properties; } }

        public GraphicsBrushResource(GraphicsBrushProperties props) : base()
        {
            m_Properties = props;
        }
    }
}
