/*
 * Keeps a named set of GraphicsProperty values for one object and turns them to and from XML.
 * Properties are added at construction and then read and written through GetProperty and typed
 * helpers. A changed property calls its owner's OnPropertyChanged, which forwards to the owner's
 * own parent and then to PropertyChanged subscribers, so changes in nested objects and lists
 * travel up the chain. FromXML and ToXML share one layout: scalars become attributes, nested
 * objects and lists become child elements named type name, dot, property name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.VisualBasic.CompilerServices;
using static GraphicsEngine.GraphicsXML;

namespace GraphicsEngine
{
    public abstract class GraphicsProperties : GraphicsBase, IChangeEvent
    {
        /// <summary>
        /// Keyed by property name; also the lock object for adding, looking up and disposing
        /// properties.
        /// </summary>
        private Dictionary<string, GraphicsProperty> m_Properties;
        protected GraphicsXMLAttribute m_XMLAttribute;
        protected string m_TypeName;
        /// <summary>
        /// Next link in the change chain, for example a GraphicsProperty or GraphicsPropertiesList
        /// holding this object as its value.
        /// </summary>
        private IChangeEvent m_Parent;

        public GraphicsXMLAttribute XMLAttribute
        {
            get { return m_XMLAttribute; }
        }
        /// <summary>
        /// Gets number of properties contained
        /// </summary>
        [Browsable(false)]
        public int PropertyCount
        {
            get
            {
                if (m_Properties != null)
                {
                    return m_Properties.Count;
                }
                return 0;
            }
        }

        [Browsable(false)]
        public GraphicsProperty PropertyItem(int index)
        {
            // Indexes into the dictionary's Values in enumeration order; an index past the end
            // returns null instead of throwing.
            return m_Properties.Values.ElementAtOrDefault(index);
        }

        public GraphicsProperties()
        {
            m_Properties = new Dictionary<string, GraphicsProperty>();
            // Its TypeName becomes m_TypeName, which ToXML uses as the element name and as the
            // prefix of nested property elements.
            m_XMLAttribute = GraphicsXMLAttribute.GetAttribute(this);
            m_TypeName = m_XMLAttribute.TypeName;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate name. The value must not be null, since the
        /// GraphicsProperty constructor takes its type from it; that value, cloned when ICloneable,
        /// becomes the default. No change event is raised.
        /// </summary>
        protected void AddProperty(string name, object value)
        {
            lock (m_Properties)
            {
                GraphicsProperty p = new GraphicsProperty(this, name, value);
                m_Properties.Add(name, p);
            }
        }

        /// <summary>
        /// For properties with no initial value: the value starts null with no default, so
        /// IsDefault is true only while the value stays null.
        /// </summary>
        protected void AddProperty(string name, Type t)
        {
            lock (m_Properties)
            {
                GraphicsProperty p = new GraphicsProperty(this, name, t);
                m_Properties.Add(name, p);
            }
        }

        public GraphicsProperty GetProperty(string name)
        {
            lock (m_Properties)
            {
                if (m_Properties.ContainsKey(name))
                {
                    return m_Properties[name];
                }
            }
            // Unknown names give null; GetPropertySingle, SetPropertySingle and SetPropertyVector
            // dereference the result and throw for a name never added.
            return null;
        }

        public float GetPropertySingle(string name)
        {
            return Conversions.ToSingle(GetProperty(name).Value);
        }

        public void SetPropertySingle(string name, float value)
        {
            // Goes through the static SetValue path, so the event fires only when the new value
            // differs from the current one.
            GetProperty(name).Value = value;
        }

        public GraphicsVector GetPropertVector(string name)
        {
            // A missing property or null value yields a new GraphicsVector instead of failing; any
            // other value must already be a GraphicsVector.
            object v = GetProperty(name)?.Value;
            if (v == null)
                return new GraphicsVector();
            return (GraphicsVector)v;
        }

        public void SetPropertyVector(string name, GraphicsVector value)
        {
            GetProperty(name).Value = value;
        }

        /// <summary>
        /// Occurs when any of the properties value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void PropertyChangedEventHandler(object sender, GraphicsPropertyEventArgs e);

        /// <summary>
        /// Handles the property changed event
        /// </summary>
        /// <param name="e">Event info about changed property.</param>
        protected virtual void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            // The parent is told before local subscribers, so a change bubbles up the whole chain
            // before handlers on this object run.
            if (m_Parent != null)
            {
                m_Parent.OnPropertyChanged(e);
            }
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        void IChangeEvent.OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            OnPropertyChanged(e);
        }

        public void SetParent(IChangeEvent e)
        {
            m_Parent = e;
        }

        void IChangeEvent.SetParent(IChangeEvent e)
        {
            SetParent(e);
        }

        protected void OnSubPropertyChanged(GraphicsProperty p, GraphicsPropertyEventArgs e)
        {
            // Wraps e under p so nested changes carry a path: a change to X inside a point held by
            // property Center gives GetSourceName "Center.X".
            OnPropertyChanged(new GraphicsPropertyEventArgs(p, e));
        }

        /// <summary>
        /// Gets all properties as array
        /// </summary>
        /// <returns>Array with properties.</returns>
        public GraphicsProperty[] GetProperties()
        {
            return m_Properties.Values.ToArray();
        }

        /// <summary>
        /// Overridable property that provides context for creating certain objects during parse time
        /// </summary>
        protected virtual GraphicsCompositionBase GetCompositionForProperty(GraphicsProperty p)
        {
            // The base supplies no composition, so nested objects and list items are created with
            // a null composition unless a subclass overrides this.
            return null;
        }

        /// <summary>
        /// A property with no matching attribute or element keeps its current value; typeName lets
        /// callers use another prefix for nested element names.
        /// </summary>
        public virtual void FromXML(XmlNode n, GraphicsProperty[] excludedProperties = null, string typeName = null)
        {
            if (typeName == null)
            {
                typeName = m_TypeName;
            }
            GraphicsProperty[] props = GetProperties();
            foreach (GraphicsProperty p in props)
            {
                // Check if property is in exclude list
                bool skipProperty = false;
                if (excludedProperties != null)
                {
                    for (int i = 0; i <= excludedProperties.Length - 1; i++)
                    {
                        // This == is GraphicsProperty's overload, so a match means the same Name
                        // and an equal Value, not necessarily the same instance.
                        if (excludedProperties[i] == p)
                        {
                            skipProperty = true;
                            break;
                        }
                    }
                }
                if (skipProperty == false)
                {
                    // The when guards are tried in order: GraphicsProperties subclasses first,
                    // then a list type matched by name, and anything else is read as an attribute.
                    switch (true)
                    {
                        case object _ when p.Type.IsSubclassOf(typeof(GraphicsProperties)):
                            {
                                XmlNode propNode = n.SelectSingleNode(typeName + "." + p.Name);
                                if (propNode != null)
                                {
                                    // GraphicsProperties was added as the first sub element only
                                    XmlNode dataPoint = propNode.ChildNodes[0];
                                    if (dataPoint != null)
                                    {
                                        // Create using reflection
                                        var targetComposition = GetCompositionForProperty(p);
                                        // The child element's name picks the class to create, so
                                        // the result may be another subclass than the current
                                        // value; a null result leaves the property unchanged.
                                        GraphicsProperties item = (GraphicsProperties)GraphicsXML.CreateByName(dataPoint.Name, targetComposition);
                                        if (item != null)
                                        {
                                            // Load contents
                                            item.FromXML(dataPoint);
                                            if (item is GraphicsCompositionLayer)
                                            {
                                                // Replace XML with actual object
                                                // !!WARNING-Potential memory leak if disposable subobjects
                                                // !!are not disposed
                                                if (p.Value != null)
                                                    ((GraphicsProperties)p.Value).Dispose();
                                                // A layer takes this object as owner, which requires
                                                // this to be a GraphicsObject, then imports its
                                                // objects from the same XML node; the old value was
                                                // disposed just before.
                                                var comp = (GraphicsCompositionLayer)item;
                                                comp.SetOwner((GraphicsObject)this);
                                                comp.ImportObjects(dataPoint);
                                            }
                                            // Static assignment: raises a change event if the
                                            // value differs and keeps the old value as
                                            // PreviousValue.
                                            p.Value = item;
                                        }
                                    }
                                }

                                break;
                            }
                        // Matches the type name text with a case-sensitive compare, so any type
                        // whose Name equals GraphicsPropertiesList's is read as a list.
                        case object _ when Operators.CompareString(p.Type.Name, typeof(GraphicsPropertiesList).Name, false) == 0:
                            {
                                XmlNode propNode = n.SelectSingleNode(typeName + "." + p.Name);
                                if (propNode != null)
                                {
                                    var targetComposition = GetCompositionForProperty(p);
                                    // Always a fresh list filled from the element, replacing the
                                    // previous list rather than merging into it.
                                    var list = new GraphicsPropertiesList();
                                    list.FromXML(propNode, targetComposition);
                                    p.Value = list;
                                }
                                break;
                            }

                        default:
                            {
                                // For a Point this reads attributes such as X="3.5";
                                // CreateFromString turns the text into the property's type.
                                XmlAttribute propValue = (XmlAttribute)n.Attributes.GetNamedItem(p.Name);
                                if (propValue != null)
                                {
                                    Type pt = p.Type;
                                    p.Value = GraphicsXML.CreateFromString(pt, propValue.InnerText);
                                }
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Writes StaticValue, so a value set only through a change source is not saved; null
        /// values are never written, and without IncludeDefault only non-default values are.
        /// </summary>
        public virtual XmlNode ToXML(XmlDocument x, GraphicsXMLFlags flags = GraphicsXMLFlags.None)
        {

            XmlNode node = x.CreateElement(m_TypeName);
            // Save default properties if forced
            bool saveDefaults = false;
            if ((flags & GraphicsXMLFlags.IncludeDefault) == GraphicsXMLFlags.IncludeDefault)
                saveDefaults = true;
            GraphicsProperty[] props = GetProperties();
            foreach (GraphicsProperty p in props)
            {
                // Only save non default 
                if (saveDefaults || p.IsDefault() == false)
                {
                    var obj = p.StaticValue;
                    if (obj != null)
                    {
                        {
                            if (obj is GraphicsProperties)
                            {
                                var pNode = x.CreateElement(m_TypeName + "." + p.Name);
                                var dataPoint = ((GraphicsProperties)obj).ToXML(x, flags);
                                pNode.AppendChild(dataPoint);
                                // An empty nested element is dropped unless defaults are forced,
                                // so a nested object whose properties are all default leaves no
                                // wrapper element.
                                if (dataPoint.Attributes.Count > 0 | dataPoint.ChildNodes.Count > 0 | saveDefaults)
                                {
                                    node.AppendChild(pNode);
                                }
                            }
                            else if (obj is GraphicsPropertiesList)
                            {
                                var dataPoint = ((GraphicsPropertiesList)obj).ToXML(x, m_TypeName + "." + p.Name);
                                if (dataPoint.Attributes.Count > 0 | dataPoint.ChildNodes.Count > 0 | saveDefaults)
                                {
                                    node.AppendChild(dataPoint);
                                }
                            }
                            else
                            {
                                // ObjectToString here and CreateFromString in FromXML must agree
                                // on the text format for a value to round-trip.
                                var pAttr = x.CreateAttribute(p.Name);
                                pAttr.InnerText = GraphicsXML.ObjectToString(obj);
                                node.Attributes.Append(pAttr);
                            }
                        }
                    }
                }
            }
            return node;
        }

        public string ToXMLText(GraphicsXMLFlags flags = GraphicsXMLFlags.None)
        {
            var xDoc = new XmlDocument();
            // save props
            var node = ToXML(xDoc, flags);
            // if node isnt created, return default blak string
            if (node == null)
                return "";
            xDoc.AppendChild(node);
            // Convert to XML text
            var builder = new StringBuilder();
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineHandling = NewLineHandling.Replace;
            using (var writer = XmlWriter.Create(builder, settings))
            {
                xDoc.Save(writer);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Compares two property lists for inequality.
        /// </summary>
        /// <param name="x">First property list.</param>
        /// <param name="y">Second property list.</param>
        /// <returns>True if lists are not equal, false otherwise.</returns>
        public static bool operator !=(GraphicsProperties x, GraphicsProperties y)
        {
            if (x == y)
                return false;
            return true;
        }

        /// <summary>
        /// Compares two property lists for equality.
        /// </summary>
        /// <param name="x">First property list.</param>
        /// <param name="y">Second property list.</param>
        /// <returns>True if lists are equal, false otherwise.</returns>
        public static bool operator ==(GraphicsProperties x, GraphicsProperties y)
        {
            // is null avoids calling this overload recursively.
            if (x is null & y is null)
                return true;
            if (x is null & y is not null)
                return false;
            if (y is null & x is not null)
                return false;
            // Compared position by position with GraphicsProperty's ==, which checks Name and
            // current Value; the same properties in another enumeration order compare unequal.
            if (x.PropertyCount == y.PropertyCount)
            {
                for (int i = 0; i <= x.PropertyCount - 1; i++)
                {
                    var p1 = x.PropertyItem(i);
                    var p2 = y.PropertyItem(i);
                    if (p1 != p2)
                        return false;
                }
                return true;
            }
            return false;
        }

        protected override void DisposeInternal()
        {
            if (m_Properties != null)
            {
                lock (m_Properties)
                {
                    // Each property disposes its current, previous and default values; after the
                    // clear GetProperty returns null, so the typed accessors throw on a disposed
                    // object.
                    foreach (GraphicsProperty p in m_Properties.Values)
                    {
                        p.Dispose();
                    }
                    m_Properties.Clear();
                }
            }
            base.DisposeInternal();
        }
    }

}
