/*
 * Records a change to one animation builder slot, identified by object name and index, in the
 * storyboard for an event item. At construction it snapshots that builder's XML and type name.
 * Apply restores the slot according to the change type: Update reloads the existing builder, while
 * Remove and Add rebuild one of the saved type from the snapshot. Each case records the opposite
 * change on the redo recorder when one is given. HasChanged is unconditionally true, so a set
 * holding one of these always counts as changed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GraphicsEngine
{
    public class GraphicsEditorChangeStoryboard : GraphicsEditorChange
    {
        private GraphicsEventItem m_EventItem;
        /// <summary>
        /// Position of the builder among the object's builders; together with m_Name it identifies
        /// the slot.
        /// </summary>
        private int m_Index;
        private GraphicsComposition m_Composition;
        private GraphicsEditorChangeStoryboardType m_ChangeType;
        /// <summary>
        /// m_BuildType and m_XML stay null when no builder existed at the slot at construction.
        /// </summary>
        private string m_BuildType;
        private XmlNode m_XML;

        public XmlNode XML
        {
            get
            {
                return m_XML;
            }
        }

        public override bool HasChanged
        {
            get
            {
                // Always true
                return true;
            }
        }

        public GraphicsEditorChangeStoryboard(GraphicsComposition c, string objectName, GraphicsEventItem et, int index, GraphicsEditorChangeStoryboardType st)
        {
            m_Name = objectName;
            m_Index = index;
            m_Composition = c;

            // Save the XML for the builder for undo/redo later
            m_EventItem = et;
            m_ChangeType = st;
            var builder = GetBuilder();
            if (builder != null)
            {
                m_BuildType = builder.XMLAttribute.TypeName;
                var doc = new XmlDocument();
                // Uses IncludeDefault, unlike the IncludeAll snapshots taken for object changes.
                m_XML = builder.ToXML(doc, GraphicsXMLFlags.IncludeDefault);
            }
        }

        /// <summary>
        /// Looks up the storyboard for the event item, then the builder by object name and index.
        /// It is used both at construction and when applying an Update.
        /// </summary>
        private GraphicsAnimationBuilder GetBuilder()
        {
            return m_Composition.GetStoryboard(m_EventItem).GetAnimationBuilderByIndex(m_Name, m_Index);
        }

        public override void Apply(GraphicsEditorUndo redo)
        {
            var s = m_Composition.GetStoryboard(m_EventItem);
            // With no storyboard for the event item, nothing is applied and no redo entry is
            // recorded.
            if (s is null)
                return;
            switch (m_ChangeType)
            {
                case GraphicsEditorChangeStoryboardType.Update:
                    {
                        var builder = GetBuilder();
                        if (builder != null)
                        {
                            // Recorded before the builder is overwritten from the snapshot, while
                            // it still holds its current settings.
                            redo?.Add(m_Composition, m_Name, m_EventItem, m_Index, GraphicsEditorChangeStoryboardType.Update);
                            builder.FromXML(m_XML);
                        }

                        break;
                    }

                case GraphicsEditorChangeStoryboardType.Remove:
                    {
                        // Builds a fresh builder of the saved type and fills it from the snapshot
                        // at the original index.
                        var b = s.Create(m_BuildType);
                        if (b != null)
                        {
                            // Recorded as Add before the slot is overwritten, so reapplying
                            // replaces it again.
                            redo?.Add(m_Composition, m_Name, m_EventItem, m_Index, GraphicsEditorChangeStoryboardType.Add);
                            b.FromXML(m_XML);
                            s.SetAnimationBuilderByIndex(m_Index, b);
                        }

                        break;
                    }

                case GraphicsEditorChangeStoryboardType.Add:
                    {
                        redo?.Add(m_Composition, m_Name, m_EventItem, m_Index, GraphicsEditorChangeStoryboardType.Remove);
                        if (m_XML != null)
                        {
                            var b = s.Create(m_BuildType);
                            if (b != null)
                            {
                                b.FromXML(m_XML);
                                s.SetAnimationBuilderByIndex(m_Index, b);
                            }
                        }
                        else
                        {
                            // When no builder existed at construction, a "None" builder bound to
                            // the object fills the slot instead.
                            var b = s.Create("None");
                            if (b != null)
                            {
                                b.Object = m_Name;
                                s.SetAnimationBuilderByIndex(m_Index, b);
                            }
                        }

                        break;
                    }
            }
        }
    }
}
