/*
 * Resolves a dot-separated path, stored as the "Property" entry, against the referenced object
 * m_Object and caches the resulting GraphicsProperty in m_Property. A change to that entry
 * re-resolves the path through OnPropertyChanged. GetSubProperty walks the path one segment at a
 * time. It steps into a nested GraphicsProperties value, or into a GraphicsVector by wrapping it
 * in GraphicsVectorProperties. RefreshObjectName searches a render composition for the referenced
 * object by reference and writes its current name back into Object.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;

namespace GraphicsEngine
{
	public class GraphicsPropertyReference : GraphicsObjectReference
	{
		public const string PROPERTY_PROPERTY = "Property";
		protected GraphicsProperty m_Property;
		public string Property {
			get	{
				return Conversions.ToString(GetProperty(PROPERTY_PROPERTY).Value);
			}
			set	{
				GetProperty(PROPERTY_PROPERTY).Value = value;
			}
		}
		public GraphicsProperty CurrentProperty {
			get	{
				return m_Property;
			}
		}
		public GraphicsPropertyReference(GraphicsCompositionBase c) : base(c)
		{
			AddProperty(PROPERTY_PROPERTY, "");
		}
		protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
		{
			base.OnPropertyChanged(e);
			// The base handler runs first. Only a change to the path entry re-resolves, and the
			// name comparison is case-sensitive.
			if (Operators.CompareString(e.Property.Name, PROPERTY_PROPERTY, false) == 0)	{
				RefreshProperty();
			}
		}
		public void RefreshProperty()
		{
			// With no resolved object, m_Property keeps whatever it held before.
			if (m_Object != null)	{
				string propString = this.Property;
				m_Property = GetSubProperty(m_Object, propString);
			}
		}
		public void RefreshObjectName()
		{
			if (m_Composition == null || !(m_Composition is GraphicsCompositionRenderBase))
				return;
			GraphicsCompositionRenderBase comproot = (GraphicsCompositionRenderBase)m_Composition;
			int i = 0;
			GraphicsObject obj;
			// Linear search by reference. If the object is not found, Object is left unchanged.
			while (i <= comproot.Count - 1)	{
			    obj = comproot[i];
			    if (obj == m_Object) {
			        Object = obj.Name;
			        return;
			    }
                i = i + 1;
			}
		}
		private GraphicsProperty GetSubProperty(GraphicsProperties properties, string path)
		{
			// For example, "Position.X" splits into ["Position", "X"] and looks up "Position". If
			// its value is a GraphicsVector, the remainder "X" is resolved against a
			// GraphicsVectorProperties wrapper. An empty path or a missing segment gives null.
			if (!string.IsNullOrEmpty(path))	{
				string[] paths = path.Split(new char[] {
					'.'
				});
				var prop = properties.GetProperty(paths[0]);
				// A single segment returns the lookup as is, including null when the name is
				// unknown.
				if (paths.Length == 1)	{
					return prop;
				}
				else if (prop != null && prop.Value != null)	{
					if (prop.Value is GraphicsProperties)	{
						// Drops the first segment and its dot, so "A.B.C" recurses with "B.C".
						path = path.Substring((paths[0].Length) + 1);
                        var props = (GraphicsProperties)prop.Value;
						return GetSubProperty(props, path);
					}
					else if (prop.Value is GraphicsVector)	{
						path = path.Substring((paths[0].Length) + 1);
						// A trailing dot, as in "Position.", leaves an empty remainder and falls
						// through to null.
						if (!string.IsNullOrEmpty(path))	{
							GraphicsVectorProperties vectorProperties = new GraphicsVectorProperties(prop);
							return GetSubProperty(vectorProperties, path);
						}
					}
				}
			}
			return null;
		}
	}
}
