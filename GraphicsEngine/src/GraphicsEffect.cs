/*
 * Describes an image effect as a bag of named properties and turns it into a device resource. Each
 * typed accessor reads or writes one entry that the constructor registers, so an accessor needs
 * that AddProperty call to have run first. GraphicsEffectProperties is the plain value form of the
 * same settings. ToProperties snapshots the bag into it, and FromProperties writes one back.
 * CreateResource hands the snapshot to the composition's device, and Clone copies an effect by
 * going through both.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Effect", true)]
    public class GraphicsEffect : GraphicsResourceProperties
    {
        /// <summary>
        /// Keys into the property bag; the constructor and each accessor use the same constant, so
        /// reads and writes reach one entry.
        /// </summary>
        public const string TYPE_PROPERTY = "Type";
        public const string BLUR_AMOUNT_PROPERTY = "BlurAmount";
        public const string COLOR_PROPERTY = "Color";
        public const string OFFSET_PROPERTY = "Offset";
        public const string MODE_PROPERTY = "Mode";
        public const string ANGLE_PROPERTY = "Angle";
        public const string CENTER_OFFSET_PROPERTY = "CenterOffset";
        public const string DEPTH_PROPERTY = "Depth";

        public GraphicsEffectMode Mode
        {
            // The stored value goes through Conversions.ToInteger before the enum cast, so a boxed
            // enum or a plain number both read back as a mode.
            get { return (GraphicsEffectMode)Conversions.ToInteger(GetProperty(MODE_PROPERTY).Value); }
            set { GetProperty(MODE_PROPERTY).Value = value; }
        }

        public GraphicsVector2 Offset
        {
            // A null entry reads as default(GraphicsVector2); any other value must already be a
            // boxed GraphicsVector2 or the cast throws.
            get { object o = GetProperty(OFFSET_PROPERTY).Value; if (o == null) return default(GraphicsVector2); return (GraphicsVector2)o; }
            set { GetProperty(OFFSET_PROPERTY).Value = value; }
        }

        public GraphicsVector2 Angle
        {
            get { object o = GetProperty(ANGLE_PROPERTY).Value; if (o == null) return default(GraphicsVector2); return (GraphicsVector2)o; }
            set { GetProperty(ANGLE_PROPERTY).Value = value; }
        }
		public GraphicsVector2 CenterOffset
		{
			get { object o = GetProperty(CENTER_OFFSET_PROPERTY).Value; if (o == null) return default(GraphicsVector2); return (GraphicsVector2)o; }
			set { GetProperty(CENTER_OFFSET_PROPERTY).Value = value; }
		}
        public GraphicsEffectType Type
        {
            get { return (GraphicsEffectType)Conversions.ToInteger(GetProperty(TYPE_PROPERTY).Value); }
            set { GetProperty(TYPE_PROPERTY).Value = value; }
        }

        public float BlurAmount
        {
            get { return Conversions.ToSingle(GetProperty(BLUR_AMOUNT_PROPERTY).Value); }
            set { GetProperty(BLUR_AMOUNT_PROPERTY).Value = value; }
        }

        public ColorF Color
        {
            get { object o = GetProperty(COLOR_PROPERTY).Value; if (o == null) return default(ColorF); return (ColorF)o; }
            set { GetProperty(COLOR_PROPERTY).Value = value; }
        }
		public float Depth
		{
			// Unlike the other accessors, Depth goes through the base class's single-precision
			// helpers instead of GetProperty.
			get { return GetPropertySingle(DEPTH_PROPERTY); }
			set { SetPropertySingle(DEPTH_PROPERTY, value); }
		}

        #region Construction and Destruction
        public GraphicsEffect(GraphicsCompositionBase c)
            : base(c)
        {
            // Every entry except Type starts from Defaults(); Type is seeded with None explicitly.
            GraphicsEffectProperties props = GraphicsEffectProperties.Defaults();

            AddProperty(TYPE_PROPERTY, GraphicsEffectType.None);
            AddProperty(BLUR_AMOUNT_PROPERTY, props.BlurAmount);
            AddProperty(COLOR_PROPERTY, props.Color);
            AddProperty(OFFSET_PROPERTY, props.Offset);
            AddProperty(MODE_PROPERTY, props.Mode);
            AddProperty(ANGLE_PROPERTY, props.Angle);
            AddProperty(CENTER_OFFSET_PROPERTY, props.CenterOffset);
			AddProperty(DEPTH_PROPERTY, props.Depth);
        }
        #endregion



        #region Implementation
        protected override GraphicsResource CreateResource()
        {
            // The struct passed to the device is a copy taken now; it does not follow later
            // changes to the bag.
            GraphicsEffectProperties props = ToProperties();
            return m_Composition.Device.CreateEffect(props);
        }

        public void FromProperties(GraphicsEffectProperties p)
        {
            Type = p.Type;
            BlurAmount = p.BlurAmount;
            Color = p.Color;
            Mode = p.Mode;
            Offset = p.Offset;
            Angle = p.Angle;
            CenterOffset = p.CenterOffset;
            Depth = p.Depth;
        }

        public GraphicsEffectProperties ToProperties()
        {
            GraphicsEffectProperties p = new GraphicsEffectProperties();
            p.Type = Type;
            p.BlurAmount = BlurAmount;
            p.Color = Color;
            p.Mode = Mode;
            p.Offset = Offset;
            p.Angle = Angle;
            p.CenterOffset = CenterOffset;
            p.Depth = Depth;
            return p;
        }
        public override string ToString()
        {
            // Labels the effect by its type name, e.g. None for a freshly built effect.
            return Type.ToString();
        }

        public override object Clone()
        {
            // The copy shares this effect's composition but gets its own property bag, filled
            // through the struct round trip.
            GraphicsEffect c = new GraphicsEffect(this.m_Composition);
            GraphicsEffectProperties _exp = this.ToProperties();
            c.FromProperties(_exp);
            return c;
        }
        #endregion
    }
}
