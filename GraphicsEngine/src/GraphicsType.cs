/*
 * Pairs a runtime Type with its GraphicsXMLAttribute, exposing the attribute's type name, its
 * DictNameAlias translation and editor visibility. CreateObject scans the public constructors and
 * invokes the first one found that has a single parameter named like GraphicsCompositionBase. It
 * returns null when none exists.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;
using System.Reflection;

namespace GraphicsEngine
{
	public class GraphicsType
	{
		private GraphicsXMLAttribute m_Attribute;
		private Type m_Type;

		public string DisplayName
		{
			get
			{
				return m_Attribute.TypeName;
			}
		}

		public string Alias { get; private set; }

		public bool EditorVisible
		{
			get
			{
				return m_Attribute.EditorVisible;
			}
		}

		public GraphicsXMLAttribute Attribute
		{
			get
			{
				return m_Attribute;
			}
		}

		public GraphicsType(Type t, GraphicsXMLAttribute a)
		{
			m_Type = t;
			m_Attribute = a;
			Alias = DictNameAlias.EnglishToChinese(m_Attribute.TypeName);
		}

		public GraphicsObject CreateObject(GraphicsCompositionBase c)
		{
			ConstructorInfo[] cii = m_Type.GetConstructors();
			foreach (ConstructorInfo ci in cii)
			{
				ParameterInfo[] pis = ci.GetParameters();
			
				// Matches on the short type name only, without the namespace.
				if ((pis.Length == 1 && Operators.CompareString(pis[0].ParameterType.Name, typeof(GraphicsCompositionBase).Name, false) == 0))
				{
					return (GraphicsObject)ci.Invoke(new object[] { c });
				}
			}
		
			return null;
		}
	}
}
