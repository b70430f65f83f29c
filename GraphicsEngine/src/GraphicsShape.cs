/*
 * Shape described by a list of GraphicsPoint items. ToProperties turns the list into an array of
 * vectors for the device to build a shape from. Because the base is GraphicsResourceProperties,
 * any change to the list entry rebuilds the shape on the next GetResource.
 */
using Microsoft.VisualBasic.CompilerServices;
using System.Collections.Generic;

namespace GraphicsEngine
{
	[GraphicsXMLAttribute("Shape", true)]
	public class GraphicsShape : GraphicsResourceProperties
	{
		public const string POINTS_PROPERTY = "Points";
		public GraphicsPropertiesList Points {
			get	{
				return (GraphicsPropertiesList)GetProperty(POINTS_PROPERTY).Value;
			}
			set	{
				GetProperty(POINTS_PROPERTY).Value = value;
			}
		}
		public GraphicsShape(GraphicsCompositionBase c) : base(c)
		{
			AddProperty(POINTS_PROPERTY, new GraphicsPropertiesList());
		}
		public GraphicsShapeProperties ToProperties()
		{
			GraphicsShapeProperties p = new GraphicsShapeProperties();
		    List<GraphicsVector2> points = new List<GraphicsVector2>();
			var lst = this.Points;
			// A null list yields an empty point array, not null.
			if (lst != null)	{
                for (int i = 0; i <= lst.Count - 1; ++i) {
                    // Each item is cast to GraphicsPoint. Any other item type throws
                    // InvalidCastException.
                    GraphicsPoint o = (GraphicsPoint)lst[i];
                    GraphicsVector2 pt;
                    pt = new GraphicsVector2();
                    pt.X = o.X;
                    pt.Y = o.Y;
                    points.Add(pt);
                }
			}
		    p.Points = points.ToArray();
			return p;
		}
		public void FromProperties(GraphicsShapeProperties p)
		{
			var lst = new GraphicsPropertiesList();
			if (p.Points != null)	{
				GraphicsVector2[] points = p.Points;
				foreach (GraphicsVector2 pt in points)	{
					GraphicsPoint o = new GraphicsPoint();
					o.X = pt.X;
					o.Y = pt.Y;
					lst.Add(o);
				}
			}
			// Assigns the whole new list at once, so it raises one property change.
			Points = lst;
		}
		public override object Clone()
		{
			GraphicsShape obj = new GraphicsShape(m_Composition);
			// Round-trips through properties, so the copy gets its own new point objects.
			obj.FromProperties(this.ToProperties());
			return obj;
		}
		protected override GraphicsResource CreateResource()
		{
            return m_Composition.Device.CreateShape(ToProperties());
		}
	}
}
