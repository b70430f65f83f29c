/*
 * Holds an ordered list of GraphicsProperties items that it owns: adding makes the list each
 * item's parent, removing detaches and disposes the item, and disposing the list disposes every
 * item. Change notices from items pass through the list to its own parent, which becomes the
 * GraphicsProperty holding the list as its value, so an edit deep inside an item reaches the
 * owning object. Items are written as child elements of one named element and read back by
 * creating each child from its element name.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsPropertiesList : GraphicsBase, ICloneable, IChangeEvent
    {
        IChangeEvent m_Parent;
        /// <summary>
        /// Exposed through SyncRoot only; none of this list's own methods acquire it.
        /// </summary>
        GraphicsLock m_Sync;
        private List<GraphicsProperties> m_Properties;

        public GraphicsLock SyncRoot => m_Sync;
        /// <summary>
        /// Gets number of elements.
        /// </summary>
        public int Count => m_Properties.Count;

        /// <summary>
        /// Gets properties from list.
        /// </summary>
        /// <param name="index">Index in list.</param>
        /// <returns>Element with specified position in list.</returns>
        public GraphicsProperties this[int index]
        {
            get { return m_Properties[index]; }
        }

        public GraphicsPropertiesList()
        {
            m_Sync = new GraphicsLock();
            m_Properties = new List<GraphicsProperties>();
        }

        /// <summary>
        /// The list raises no event of its own and only forwards; Add, Insert, Move and Remove pass
        /// null args, which a parent GraphicsProperty reports as a change of itself with no
        /// sub-property.
        /// </summary>
        private void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            if (m_Parent != null)
            {
                m_Parent.OnPropertyChanged(e);
            }
        }

        void IChangeEvent.OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            OnPropertyChanged(e);
        }

        private void SetParent(IChangeEvent e)
        {
            m_Parent = e;
        }
        void IChangeEvent.SetParent(IChangeEvent e)
        {
            SetParent(e);
        }

        /// <summary>
        /// Adds a property to the list.
        /// </summary>
        /// <param name="p">Property to add.</param>
        public void Add(GraphicsProperties p)
        {
            m_Properties.Add(p);
            // Making the list the item's parent routes the item's own changes through the list.
            p.SetParent(this);
            OnPropertyChanged(null);
        }
        public void Insert(int index, GraphicsProperties p)
        {
            m_Properties.Insert(index, p);
            p.SetParent(this);
            OnPropertyChanged(null);
        }

        public void Move(GraphicsProperties p, int toIndex)
        {
            m_Properties.Remove(p);
            // toIndex counts positions after the removal: [A,B,C] with Move(A,2) becomes [B,C,A].
            m_Properties.Insert(toIndex, p);
            OnPropertyChanged(null);
        }

        public void Remove(GraphicsProperties p)
        {
            m_Properties.Remove(p);
            // The parent link is cut before the event and the item is disposed last, since the
            // list owns what it holds.
            p.SetParent(null);
            OnPropertyChanged(null);
            p.Dispose();
        }

        public void RemoveAt(int i)
        {
            // An index at or past Count is ignored; a negative index throws from the list indexer.
            if (m_Properties.Count > i)
            {
                var item = m_Properties[i];
                m_Properties.RemoveAt(i);
                item.SetParent(null);
                OnPropertyChanged(null);
                item.Dispose();
            }
         }
            public void Clear()
        {
            // Disposes every item but neither detaches parents nor raises a change event.
            if (m_Properties != null && m_Properties.Count > 0)
            {
                foreach(var p in m_Properties)
                {
                    p.Dispose();
                }
                m_Properties.Clear();
            }
        }
        /// <summary>
        /// Clears the list of elements without disposing.
        /// </summary>
        public void Empty()
        {
            if (m_Properties != null)
            {
                // Items are not disposed and still have this list as their parent.
                m_Properties.Clear();
            }
        }

        public bool Contains(GraphicsProperties p)
        {
            return m_Properties.Contains(p);
        }

        /// <summary>
        /// Move item to specific index
        /// </summary>
        public bool MoveToIndex(GraphicsProperties p, int index)
        {
            if (m_Properties == null)
                return false;
            if (index < 0 || index >= m_Properties.Count)
                return false;
            int currentIndex = m_Properties.IndexOf(p);
            if (currentIndex < 0 || currentIndex == index)
                return false;
            // Swaps rather than shifts: [A,B,C] with MoveToIndex(A,2) becomes [C,B,A]; no change
            // event is raised.
            var currentItem = m_Properties[index];
            m_Properties[index] = m_Properties[currentIndex];
            m_Properties[currentIndex] = currentItem;
            return true;
        }

        /// <summary>
        /// Restores properties from XML
        /// </summary>

        public void FromXML(XmlNode n, GraphicsCompositionBase c)
        {
            // Existing items are kept; unknown element names are skipped, and each new item goes
            // through Add, so each one raises a change event.
            foreach (XmlNode sn in n.ChildNodes)
            {
                var item = (GraphicsProperties)GraphicsXML.CreateByName(sn.Name, c);
                if (item != null)
                {
                    item.FromXML(sn, null);
                    Add(item);

                }
            }
        }

        /// <summary>
        /// Saves properties to XML
        /// </summary>
        /// <param name="x">XML object to save with.</param>
        /// <returns>XML node reprsenting property list.</returns>
        public virtual XmlNode ToXML(XmlDocument x, string name)
        {

            XmlNode node = x.CreateElement(name);
            foreach (GraphicsProperties p in m_Properties)
            {
                // Items are always written with no flags, so their default-valued properties are
                // omitted even when the owner is saved with IncludeDefault.
                var pNode = p.ToXML(x, GraphicsXMLFlags.None);
                node.AppendChild(pNode);
            }
            return node;
        }
        /// <summary>
        /// Gets list of elements as generic list.
        /// </summary>
        /// <typeparam name="T">Generic list type.</typeparam>
        /// <returns>The generic list of elements.</returns>
        public object ToArray<T>()
        {
            var arr = new List<T>();
            for (int i = 0; i <= m_Properties.Count - 1; i++)
            {
                object p = m_Properties[i];
                // Each item is converted with the VB generic conversion; the T[] is returned typed
                // as object.
                arr.Add(Conversions.ToGenericParameter<T>(p));
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Compares two property lists for inequality.
        /// </summary>
        /// <param name="x">First property list.</param>
        /// <param name="y">Second property list.</param>
        /// <returns>True if lists are not equal, false otherwise.</returns>
        public static bool operator !=(GraphicsPropertiesList x, GraphicsPropertiesList y)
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
        public static bool operator ==(GraphicsPropertiesList x, GraphicsPropertiesList y)
        {
            if (x is null)
            {
                if (y is null)
                {
                    return true;
                }
            }
            // Both null gives true earlier; with exactly one null the nullable Count comparison
            // fails, giving false.
            if (x?.Count == y?.Count)
            {
                for (int i = 0; i <= x.Count - 1; i++)
                {
                    var p1 = x[i];
                    var p2 = y[i];
                    // Uses GraphicsProperties !=, so equal lists hold, in order, items with equal
                    // property names and values.
                    if (p1 != p2)
                        return false;
                }
                return true;
            }
            return false;
        }

        public object Clone()
        {
            var l = new GraphicsPropertiesList();
            l.SetParent(m_Parent);
            // Shallow: the clone holds the same item objects, whose parent stays the original
            // list, and it shares the original's parent.
            l.m_Properties.AddRange(m_Properties.ToArray());
            return l;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
        public override string ToString()
        {
            // Three items give "3 Items".
            return Count + " Items";
        }
        protected override void DisposeInternal()
        {
            // Items are disposed before the parent link is dropped.
            Clear();
            m_Parent = null;
            base.DisposeInternal();
        }
    }

}
