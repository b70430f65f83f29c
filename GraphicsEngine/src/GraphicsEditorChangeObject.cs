/*
 * Records one undoable change to a graphics object: either a property value, or an object-level
 * add, remove, move, update, change or rename. Object-level states are kept as an XML snapshot
 * that also carries the z-index; a rename keeps the previous name. The object is found through a
 * reference holding its name and the root composition, plus a layer reference when the object sits
 * inside a layer. These references are refreshed before each use. HasChanged compares the saved
 * state with the live one. Apply restores the saved state and, where a recorder is given, first or
 * afterwards records the opposite change so it can be reapplied.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsEditorChangeObject : GraphicsEditorChange
    {
        /// <summary>
        /// Holds the object name and property name; the property name is null for the type-based
        /// constructor, so only CurrentObject is meaningful then.
        /// </summary>
        private GraphicsPropertyReferenceImpl m_Property;
        private GraphicsCompositionRenderBase m_Composition;
        /// <summary>
        /// Set only when the object's composition is owned by a layer; GetComposition uses it to
        /// reach that layer's inner composition.
        /// </summary>
        private GraphicsObjectReference m_Layer;
        /// <summary>
        /// Meaning depends on m_Type: the saved property value, an XmlNode "undo" snapshot from
        /// CreateUndoXML, or the previous name for RenameObject.
        /// </summary>
        private object m_Value;
        /// <summary>
        /// The two property constructors never assign this, so it stays at the enum's default value
        /// for them.
        /// </summary>
        private GraphicsEditorChangeType m_Type;
        /// <summary>
        /// Filled by Apply for RemoveObject with the saved z-index and the object recreated at it.
        /// </summary>
        private int m_ZIndex;
        private GraphicsObject m_ZObject;

        public override bool HasChanged
        {
            get
            {
                // PropertyValue and ChangeObject compare saved and live state; every other type
                // reports true unconditionally.
                switch (m_Type)
                {
                    case GraphicsEditorChangeType.PropertyValue:
                        {
                            RefreshProperty();
                            // Returns false when the object or property no longer resolves, as
                            // well as when the values are equal.
                            if (m_Property != null && m_Property.CurrentProperty != null && !GraphicsProperty.ValueEquals(m_Property.CurrentProperty.StaticValue, m_Value))
                            {
                                return true;
                            }

                            break;
                        }

                    case GraphicsEditorChangeType.ChangeObject:
                        {
                            var previous = (XmlNode)m_Value;
                            var current = CreateUndoXML(GetObject());
                            // The comparison covers the whole snapshot string, including the index
                            // attribute, so a z-order change alone also counts as changed.
                            if (previous.OuterXml != current.OuterXml)
                            {
                                return true;
                            }

                            break;
                        }

                    default:
                        {
                            return true;
                        }
                }

                return false;
            }
        }

        public GraphicsEditorChangeObject(GraphicsObject o, string propertyName)
        {
            SetFromProperty(o, propertyName);
            // Fails fast if the property name does not resolve on this object.
            if (m_Property.CurrentProperty == null)
            {
                throw new GraphicsException("Invalid Property: " + propertyName);
            }
            // Captures the value as it stands now, before the edit, so Apply can put it back.
            m_Value = m_Property.CurrentProperty.StaticValue;
            m_Name = o.Name;
        }

        private void SetFromProperty(GraphicsObject o, string p)
        {
            // Builds the reference against the root composition so the object is later looked up
            // by name from the top.
            m_Composition = (GraphicsCompositionRenderBase)o.OwnerComposition.GetRootComposition();
            m_Property = new GraphicsPropertyReferenceImpl(m_Composition);
            m_Property.Object = o.Name;
            m_Property.Property = p;
            // When the owner of the object's composition is a layer, the layer's name is
            // remembered too.
            var la = (LayerObject)o.OwnerComposition.GetOwner();
            if (la != null)
            {
                m_Layer = new GraphicsObjectReferenceImpl(m_Composition);
                m_Layer.Object = la.Name;
            }
        }

        /// <summary>
        /// Resolves the layer again by name and returns its composition; without a layer it falls
        /// back to the root composition. Apply uses this as the target for reinserting removed
        /// objects.
        /// </summary>
        private GraphicsCompositionRenderBase GetComposition()
        {
            if (m_Layer != null)
            {
                m_Layer.RefreshObject();
                return ((LayerObject)m_Layer.CurrentObject).Composition;
            }

            return m_Composition;
        }

        /// <summary>
        /// Same as the first constructor, but the value to restore is supplied instead of read from
        /// the property.
        /// </summary>
        public GraphicsEditorChangeObject(GraphicsObject o, string p, object value)
        {
            SetFromProperty(o, p);
            m_Value = value;
            m_Name = o.Name;
        }

        public GraphicsEditorChangeObject(GraphicsObject o, GraphicsEditorChangeType t, object value)
        {
            // No property name is given; only the object part of the reference is used for these
            // change types.
            SetFromProperty(o, null);
            m_Type = t;
            m_Value = value;
            m_Name = o.Name;
            // For these four types the passed value is discarded and replaced by a snapshot of the
            // object's current XML and z-index.
            if (t == GraphicsEditorChangeType.RemoveObject | t == GraphicsEditorChangeType.UpdateObject | t == GraphicsEditorChangeType.MoveObject | t == GraphicsEditorChangeType.ChangeObject)
            {
                m_Value = CreateUndoXML(o);
            }
            else if (t == GraphicsEditorChangeType.RenameObject)
            {
                // Save the previous name so we can undo it
                var p = o.GetProperty("Name");
                // The reference resolves by the current name, while m_Value holds the prior one
                // that Apply will assign back.
                m_Value = p.PreviousValue;
            }
        }

        /// <summary>
        /// Wraps the object's full XML in an "undo" element whose index attribute holds the
        /// z-index. For example, ZIndex 3 gives &lt;undo index="3"&gt; containing the object
        /// element. Apply reads the index attribute and ChildNodes[0]. The element is returned, not
        /// the document, although it remains owned by it.
        /// </summary>
        private XmlNode CreateUndoXML(GraphicsObject o)
        {
            var doc = new XmlDocument();
            var undo = doc.CreateElement("undo");
            var attIndex = doc.CreateAttribute("index");
            attIndex.InnerText = Conversions.ToString(o.ZIndex);
            undo.Attributes.Append(attIndex);
            var xml = o.ToXML(doc, GraphicsXMLFlags.IncludeAll);
            undo.AppendChild(xml);
            doc.AppendChild(undo);
            return undo;
        }

        /// <summary>
        /// Refreshes the reference and returns the live object by name, or null if there is no
        /// reference.
        /// </summary>
        public GraphicsObject GetObject()
        {
            if (m_Property != null)
            {
                m_Property.RefreshObject();
                return m_Property.CurrentObject;
            }

            return null;
        }

        private void RefreshProperty()
        {
            if (m_Property != null)
            {
                m_Property.RefreshObject();
                m_Property.RefreshProperty();
            }
        }

        public override void Apply(GraphicsEditorUndo redo)
        {
            // Re-resolves the object and property by name, since the original instances may have
            // been replaced since recording.
            RefreshProperty();
            GraphicsObject o = null;
            GraphicsProperty p = null;
            if (m_Property != null)
            {
                o = m_Property.CurrentObject;
                p = m_Property.CurrentProperty;
            }

            switch (m_Type)
            {
                case GraphicsEditorChangeType.AddObject:
                    {
                        if (o != null)
                        {
                            // The redo entry is recorded before removal, while the object is still
                            // in its composition.
                            redo?.Add(o, GraphicsEditorChangeType.RemoveObject);
                            ((GraphicsCompositionRenderBase)o.OwnerComposition)?.Remove(o, false, false);
                        }

                        break;
                    }

                case GraphicsEditorChangeType.RemoveObject:
                case GraphicsEditorChangeType.MoveObject:
                    {
                        var c = GetComposition();
                        if (c != null)
                        {
                            var doc = (XmlNode)m_Value;
                            // The snapshot's index attribute holds the z-index; without it neither
                            // restore path runs.
                            var xindex = doc.Attributes.GetNamedItem("index");
                            if (xindex != null)
                            {
                                if (m_Type == GraphicsEditorChangeType.RemoveObject)
                                {
                                    try
                                    {
                                        // The static flag is raised only around recreation and
                                        // insertion. The finally block resets it even when FromXML
                                        // or Insert throws.
                                        GraphicsCompositionRenderBase.AllowDuplicateNames = true;
                                        var xml = doc.ChildNodes[0];
                                        // Recreates the object from the element name of the saved
                                        // XML, inside the composition it belonged to.
                                        o = (GraphicsObject)GraphicsXML.CreateByName(xml.Name, c);
                                        o.FromXML(xml);
                                        m_ZIndex = Conversions.ToInteger(xindex.InnerText);
                                        m_ZObject = o;
                                        c.Insert(m_ZIndex, m_ZObject, false);
                                        // Recorded after reinsertion, as an AddObject, so
                                        // reapplying removes the object again.
                                        redo?.Add(m_ZObject, GraphicsEditorChangeType.AddObject);
                                    }
                                    finally
                                    {
                                        GraphicsCompositionRenderBase.AllowDuplicateNames = false;
                                    }
                                }
                                else
                                {
                                    // Recorded before the z-index is changed, so the redo entry
                                    // reflects the current position.
                                    redo?.Add(o, GraphicsEditorChangeType.MoveObject);
                                    o.ZIndex = Conversions.ToInteger(xindex.InnerText);
                                }
                            }
                        }

                        break;
                    }

                case GraphicsEditorChangeType.UpdateObject:
                    {
                        if (o != null)
                        {
                            var xml = ((XmlNode)m_Value).ChildNodes[0];
                            // The current state is recorded first, then overwritten by the object
                            // element stored in the snapshot.
                            redo?.Add(o, GraphicsEditorChangeType.UpdateObject);
                            o.FromXML(xml);
                        }

                        break;
                    }

                case GraphicsEditorChangeType.ChangeObject:
                    {
                        if (o != null)
                        {
                            var xml = ((XmlNode)m_Value).ChildNodes[0];
                            // Handled exactly like UpdateObject; only the change type passed to
                            // the recorder differs.
                            redo?.Add(o, GraphicsEditorChangeType.ChangeObject);
                            o.FromXML(xml);
                        }

                        break;
                    }

                case GraphicsEditorChangeType.RenameObject:
                    {
                        if (o != null)
                        {
                            // m_Value holds the earlier name; current is the name being undone.
                            var current = o.Name;
                            var newName = o.Name = Conversions.ToString(m_Value);
                            // Added after the assignment. At this point the name property's
                            // previous value is the name just replaced, which is what the
                            // RenameObject constructor above reads.
                            redo?.Add(o, GraphicsEditorChangeType.RenameObject);
                            // References are updated only when the root composition is a
                            // GraphicsComposition.
                            if (m_Composition != null && m_Composition is GraphicsComposition)
                            {
                                // Update all object references in the composition from the old name to the new one
                                ((GraphicsComposition)m_Composition).UpdateReferences(current, newName);
                            }
                        }

                        break;
                    }

                default:
                    {
                        if (o != null && p != null)
                        {
                            // Property-value changes record the current value under the same
                            // property name, then set the saved one.
                            redo?.Add(o, m_Property.Property);
                            p.SetValue(m_Value, null);
                        }

                        break;
                    }
            }
        }
    }
}
