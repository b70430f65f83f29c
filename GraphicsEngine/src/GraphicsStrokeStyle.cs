/*
 * Stroke style holding a dash style and dash cap, Solid and Square by default. It converts to
 * GraphicsStrokeStyleProperties for the device to create a stroke style. Each setter is a property
 * change, so the base rebuilds the device resource on the next GetResource.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("StrokeStyle", true)]
    public class GraphicsStrokeStyle : GraphicsResourceProperties
    {
        public const string DASH_STYLE = "DashStyle";
        public const string DASH_CAP = "DashCap";
        public GraphicsDashStyle DashStyle {
            get {
                // The stored value is converted to an integer and then cast to the enum.
                return (GraphicsDashStyle)Conversions.ToInteger(GetProperty(DASH_STYLE).Value);
            }
            set {
                GetProperty(DASH_STYLE).Value = value;
            }
        }
        public GraphicsDashCap DashCap {
            get {
                return (GraphicsDashCap)Conversions.ToInteger(GetProperty(DASH_CAP).Value);
            }
            set {
                GetProperty(DASH_CAP).Value = value;
            }
        }
        public GraphicsStrokeStyle(GraphicsCompositionBase c) : base(c)
        {
            AddProperty(DASH_STYLE, GraphicsDashStyle.Solid);
            AddProperty(DASH_CAP, GraphicsDashCap.Square);
        }
        public override object Clone()
        {
            GraphicsStrokeStyle obj = new GraphicsStrokeStyle(m_Composition);
            obj.FromProperties(ToProperties());
            return obj;
        }
        public void FromProperties(GraphicsStrokeStyleProperties p)
        {
            // Two setters raise two change events, but the resource is rebuilt only once, when it
            // is next requested.
            this.DashStyle = p.DashStyle;
            this.DashCap = p.DashCap;
        }
        public GraphicsStrokeStyleProperties ToProperties()
        {
            GraphicsStrokeStyleProperties p = new GraphicsStrokeStyleProperties();
            p.DashStyle = this.DashStyle;
            p.DashCap = this.DashCap;
            return p;
        }
        protected override GraphicsResource CreateResource()
        {
            GraphicsStrokeStyleProperties p = ToProperties();
            return m_Composition.Device.CreateStrokeStyle(p);
        }
        public override string ToString()
        {
            // Gives only the dash style's enum name; the cap is not included.
            return DashStyle.ToString();
        }
    }
}
