/*
 * Holds one named, typed string value that belongs to a GraphicsDataImpl, plus attached interfaces
 * such as a font or object. Assigning a different string through Value notifies the owner, which
 * raises ItemChanged and may queue the item for rendering. SetInitialValue replaces the value
 * without any notification. Flags are pushed in by the owner from its object's DataFlags.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsDataItemImpl : IGraphicsDataItem
    {
        private string m_Name;
        private GraphicsDataType m_Type;
        private string m_Value;
        private GraphicsDataImpl m_Owner;
        private GraphicsDataFlags m_Flags;
        private List<IGraphicsInterface> m_Interfaces;

        public GraphicsDataType Type
        {
            get
            {
                return m_Type;
            }
        }

        /// <summary>
        /// Qualified by the owner's name when that is non-empty: owner "Title" and item "Text" give
        /// "Title.Text".
        /// </summary>
        public string Name
        {
            get
            {
                var ownerName = m_Owner.Name;
                string result;
                if (!string.IsNullOrEmpty(ownerName))
                {
                    result = ownerName + "." + m_Name;
                }
                else
                {
                    result = m_Name;
                }

                return result;
            }
        }

        public string Value
        {
            get
            {
                return m_Value;
            }

            // Case-sensitive ordinal comparison; assigning an equal string does nothing, so no
            // change reaches the owner.
            set
            {
                if (Operators.CompareString(value, m_Value, TextCompare: false) != 0)
                {
                    m_Value = value;
                    OnItemChanged();
                }
            }
        }

        public GraphicsDataFlags Flags
        {
            get
            {
                return m_Flags;
            }
        }

        public GraphicsDataItemImpl(GraphicsDataImpl owner, string szName, GraphicsDataType t, string initialValue)
        {
            m_Interfaces = new List<IGraphicsInterface>();
            m_Owner = owner;
            m_Name = szName;
            m_Type = t;
            m_Value = initialValue;
        }

        public void SetInitialValue(string value)
        {
            m_Value = value;
        }

        void IGraphicsDataItem.SetInitialValue(string value)
        {
            SetInitialValue(value);
        }

        protected void OnItemChanged()
        {
            m_Owner.OnItemChanged(this);
        }

        public void SetFlags(GraphicsDataFlags f)
        {
            m_Flags = f;
        }

        public void AddInterface(IGraphicsInterface i)
        {
            m_Interfaces.Add(i);
        }

        /// <summary>
        /// Returns the first attached interface, in attach order, whose runtime type is t or
        /// derives from or implements it; null if none matches.
        /// </summary>
        public IGraphicsInterface GetInterface(System.Type t)
        {
            foreach (var graphicsInterface in m_Interfaces)
            {
                var type = graphicsInterface.GetType();
                if (t.IsAssignableFrom(type))
                {
                    return graphicsInterface;
                }
            }

            return null;
        }

        IGraphicsInterface IGraphicsDataItem.GetInterface(System.Type t)
        {
            return GetInterface(t);
        }
	}
}
