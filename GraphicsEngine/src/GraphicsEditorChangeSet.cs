/*
 * Groups the changes made by one editor action under a description. Apply replays them last to
 * first. HasChanged is true while any entry still differs. Objects and ToXMLStr resolve the
 * affected objects as they are now: object changes through GetObject, and storyboard changes by
 * name in the client's composition.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace GraphicsEngine
{
    public class GraphicsEditorChangeSet : GraphicsBase
    {
        /// <summary>
        /// Kept in the order of Add calls; Apply depends on that order.
        /// </summary>
        private List<GraphicsEditorChange> m_Changes;
        private string m_Description;

        public string Description
        {
            get
            {
                return m_Description;
            }
        }

        /// <summary>
        /// Only object changes contribute; unresolved objects are skipped, and an object changed
        /// twice appears twice.
        /// </summary>
        public GraphicsObject[] Objects
        {
            get
            {
                var objects = new List<GraphicsObject>();
                foreach (var c in m_Changes)
                {
                    if (c is GraphicsEditorChangeObject)
                    {
                        var obj = ((GraphicsEditorChangeObject)c).GetObject();
                        if (obj != null)
                        {
                            objects.Add(obj);
                        }
                    }
                }

                return objects.ToArray();
            }
        }

        /// <summary>
        /// Produces an indented document with a GraphicsEditorChangeSet root carrying the
        /// description and an Objects element holding each affected object's current full XML.
        /// </summary>
        public string ToXMLStr()
        {
            var doc = new XmlDocument();
            var root = doc.DocumentElement;
            var bAppendRoot = (root == null);
            var csroot = doc.CreateElement("GraphicsEditorChangeSet");
            if (bAppendRoot)
            {
                doc.AppendChild(csroot);
            }

            csroot.SetAttribute("Description", Description);
            var objectsElement = doc.CreateElement("Objects");
            foreach (var c in m_Changes)
            {
                if (c is GraphicsEditorChangeObject)
                {
                    var obj = ((GraphicsEditorChangeObject)c).GetObject();
                    if (obj != null)
                    {
                        var xml = obj.ToXML(doc, GraphicsXMLFlags.IncludeAll);
                        objectsElement.AppendChild(xml);
                    }
                }
                else if (c is GraphicsEditorChangeStoryboard)
                {
                    {
                        var storyboardChange = (GraphicsEditorChangeStoryboard)c;
                        // Storyboard changes are resolved by their object name in
                        // SignalGTTitleClient.Instance.Composition, not in the change's own
                        // composition.
                        var obj = SignalGTTitleClient.Instance.Composition.FindObject(storyboardChange.Name);
                        if (obj != null)
                        {
                            var xml = obj.ToXML(doc, GraphicsXMLFlags.IncludeAll);
                            objectsElement.AppendChild(xml);
                        }
                    }
                }
            }

            csroot.AppendChild(objectsElement);
            if (!bAppendRoot)
            {
                root.AppendChild(csroot);
            }

            var builder = new StringBuilder();
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            // Line breaks inside text are normalised to the writer's newline characters.
            settings.NewLineHandling = NewLineHandling.Replace;
            using (var writer = XmlWriter.Create(builder, settings))
            {
                doc.Save(writer);
            }

            return builder.ToString();
        }

        public void Add(GraphicsEditorChange c)
        {
            m_Changes.Add(c);
        }

        /// <summary>
        /// Returns false for an empty set and stops at the first entry that still differs.
        /// </summary>
        public bool HasChanged()
        {
            if (m_Changes.Count > 0)
            {
                foreach (var c in m_Changes)
                {
                    if (c.HasChanged)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void Apply(GraphicsEditorUndo redo)
        {
            // Runs in reverse. For changes A, B, C, the order is C, B, A, so later edits are
            // reverted before the ones they built on. The recorder therefore receives the inverse
            // changes in that reversed order too.
            for (int i = m_Changes.Count - 1; i >= 0; i--)
            {
                m_Changes[i].Apply(redo);
            }
        }

        /// <summary>
        /// Appends each change's name plus a space. Description "Move" with names Box1 and Box2
        /// gives "Move (Box1 Box2 )". An empty set yields the bare description.
        /// </summary>
        public string GetFriendlyName()
        {
            var sb = new StringBuilder();
            foreach (var c in m_Changes)
            {
                sb.Append(c.Name + " ");
            }

            if (sb.Length > 0)
            {
                return m_Description + " (" + sb.ToString() + ")";
            }
            else
            {
                return m_Description;
            }
        }

        public GraphicsEditorChangeSet(string desc)
        {
            m_Changes = new List<GraphicsEditorChange>();
            m_Description = desc;
        }
    }
}
