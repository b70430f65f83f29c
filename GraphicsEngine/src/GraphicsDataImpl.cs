/*
 * Keeps a named set of data items for a graphics object and batches their value changes for
 * rendering. When an item's value changes, OnItemChanged raises ItemChanged. Unless a handler
 * marks the change handled, it records the item once in a pending list. BeginUpdate and EndUpdate
 * nest through a counter. When the outermost EndUpdate runs, the pending list is copied as one
 * array onto a queue, and the object is added as a task on its root composition's renderer.
 * Readers then take those arrays in order with GetNextPendingItems. The item list, the pending
 * list and the queue each use their own lock.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsDataImpl : IGraphicsData
    {
        /// <summary>
        /// Fallback name, used only when no graphics object is attached.
        /// </summary>
        private string m_Name;
        protected GraphicsObject m_Object;
        private List<IGraphicsDataItem> m_DataItems;
        private List<IGraphicsDataItem> m_PendingItems;
        /// <summary>
        /// Snapshots of pending items, one array per completed outermost update, taken oldest first
        /// by GetNextPendingItems.
        /// </summary>
        private Queue<IGraphicsDataItem[]> m_PendingQueue;
        /// <summary>
        /// Nesting depth of BeginUpdate/EndUpdate; while it is above zero, changed items collect in
        /// m_PendingItems and are not queued.
        /// </summary>
        private int m_Updating;
        protected bool m_Waiting;

        public event ItemChangedEventHandler ItemChanged;
        public delegate void ItemChangedEventHandler(object sender, GraphicsDataEventArgs e);

        public bool Waiting => m_Waiting;

        public GraphicsObject Object => m_Object;

        /// <summary>
        /// The attached object's name wins; m_Name is only used for instances built from a string.
        /// </summary>
        public string Name
        {
            get
            {
                string result;
                if (m_Object != null)
                {
                    result = m_Object.Name;
                }
                else
                {
                    result = m_Name;
                }

                return result;
            }
        }

        public bool HasChanges
        {
            get
            {
                lock (m_PendingItems)
                {
                    foreach (var item in m_PendingItems)
                    {
                        // True when the item's flags lack the Static bit, so a pending list
                        // holding only Static items reports no changes.
                        if ((~item.Flags & GraphicsDataFlags.Static) != GraphicsDataFlags.None)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public GraphicsDataImpl(string szName)
        {
            m_DataItems = new List<IGraphicsDataItem>();
            m_PendingItems = new List<IGraphicsDataItem>();
            m_PendingQueue = new Queue<IGraphicsDataItem[]>();
            m_Updating = 0;
            m_Waiting = false;
            m_Name = szName;
        }

        public GraphicsDataImpl(GraphicsObject o)
        {
            m_DataItems = new List<IGraphicsDataItem>();
            m_PendingItems = new List<IGraphicsDataItem>();
            m_PendingQueue = new Queue<IGraphicsDataItem[]>();
            m_Updating = 0;
            m_Waiting = false;
            m_Object = o;
        }

        /// <summary>
        /// Copies the attached object's DataFlags onto every item, so it requires an attached
        /// object. The cast holds because Add only stores GraphicsDataItemImpl instances.
        /// </summary>
        public void SetFlags()
        {
            lock (m_DataItems)
            {
                foreach (var item in m_DataItems)
                {
                    ((GraphicsDataItemImpl)item).SetFlags(m_Object.DataFlags);
                }
            }
        }

        public void SetWaiting(bool w)
        {
            m_Waiting = w;
        }

        /// <summary>
        /// True only when no update is open and at least one snapshot is waiting.
        /// </summary>
        public virtual bool IsPending()
        {
            return (m_Updating == 0 && m_PendingQueue.Count > 0);
        }

        /// <summary>
        /// Called by an item whose Value changed. Handlers see the item first; setting Handled
        /// keeps it out of the pending list, otherwise it joins the current batch.
        /// </summary>
        internal virtual void OnItemChanged(IGraphicsDataItem itm)
        {
            var e = new GraphicsDataEventArgs();
            e.Item = itm;
            if (ItemChanged != null)
            {
                ItemChanged(this, e);
            }

            if (!e.Handled)
            {
                AddPendingItem(itm);
            }
        }

        /// <summary>
        /// Duplicates are ignored, so an item changed several times in one update appears once in
        /// its batch.
        /// </summary>
        public void AddPendingItem(IGraphicsDataItem itm)
        {
            lock (m_PendingItems)
            {
                if (!m_PendingItems.Contains(itm))
                {
                    m_PendingItems.Add(itm);
                }
            }
        }

        public void Clear()
        {
            lock (m_DataItems)
            {
                m_DataItems.Clear();
            }
        }

        public IGraphicsDataItem[] GetItems()
        {
            lock (m_DataItems)
            {
                return m_DataItems.ToArray();
            }
        }

        /// <summary>
        /// Dequeues the oldest snapshot, or returns null when none is queued.
        /// </summary>
        public IGraphicsDataItem[] GetNextPendingItems()
        {
            lock (m_PendingQueue)
            {
                if (m_PendingQueue.Count > 0)
                {
                    return m_PendingQueue.Dequeue();
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search using a case-sensitive ordinal comparison against each item's qualified
        /// name (owner name, dot, item name). Returns the first match or null.
        /// </summary>
        public IGraphicsDataItem GetItem(string name)
        {
            lock (m_DataItems)
            {
                foreach (var item in m_DataItems)
                {
                    if (Operators.CompareString(item.Name, name, TextCompare: false) == 0)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        IGraphicsDataItem IGraphicsData.GetItem(string name)
        {
            return GetItem(name);
        }

        /// <summary>
        /// Prefixes the owner's Name to match the qualified item name: Name "Title" and szName
        /// "Text" look for "Title.Text". It goes through SetInitialValue, so no ItemChanged fires
        /// and nothing becomes pending. Only the first match is updated, and a missing name changes
        /// nothing.
        /// </summary>
        public void UpdateValue(string szName, string value)
        {
            szName = Name + "." + szName;
            lock (m_DataItems)
            {
                foreach (var item in m_DataItems)
                {
                    if (Operators.CompareString(item.Name, szName, TextCompare: false) == 0)
                    {
                        item.SetInitialValue(value);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Creates an item owned by this instance. It attaches the font and object, when given, as
        /// interfaces for GetInterface, and copies the attached object's DataFlags, so an attached
        /// object is required.
        /// </summary>
        public IGraphicsDataItem Add(string name, GraphicsDataType t, IGraphicsFont f, IGraphicsObject obj,
            string v)
        {
            var gp = new GraphicsDataItemImpl(this, name, t, v);
            if (f != null)
            {
                gp.AddInterface(f);
            }

            if (obj != null)
            {
                gp.AddInterface(obj);
            }

            gp.SetFlags(m_Object.DataFlags);
            Add(gp);
            return gp;
        }

        private void Add(IGraphicsDataItem itm)
        {
            lock (m_DataItems)
            {
                m_DataItems.Add(itm);
            }
        }

        private void BeginUpdate()
        {
            m_Updating = checked(m_Updating + 1);
        }

        void IGraphicsData.BeginUpdate()
        {
            BeginUpdate();
        }

        /// <summary>
        /// Closes one update level and clamps the counter at zero. At the outermost close, the
        /// pending list is copied and cleared under one lock, so later changes start the next
        /// batch. A render task is requested while any snapshot is queued, including ones left from
        /// earlier updates.
        /// </summary>
        protected virtual void EndUpdate()
        {
            m_Updating = checked(m_Updating - 1);
            if (m_Updating <= 0)
            {
                m_Updating = 0;
                lock (m_PendingItems)
                {
                    if (m_PendingItems.Count > 0)
                    {
                        var array = m_PendingItems.ToArray();
                        m_PendingItems.Clear();
                        lock (m_PendingQueue)
                        {
                            m_PendingQueue.Enqueue(array);
                        }
                    }
                }

                if (m_PendingQueue.Count > 0)
                {
                    RaiseTasks();
                }
            }
        }

        void IGraphicsData.EndUpdate()
        {
            EndUpdate();
        }

        public bool IsUpdating()
        {
            return (m_Updating > 0);
        }

        /// <summary>
        /// Schedules the attached object as a task on the root composition's renderer. Does nothing
        /// without an object or when the root is null.
        /// </summary>
        protected void RaiseTasks()
        {
            if (m_Object != null)
            {
                GraphicsCompositionRenderBase graphicsCompositionRenderBase =
                    (GraphicsCompositionRenderBase)m_Object.OwnerComposition.GetRootComposition();
                if (graphicsCompositionRenderBase != null)
                {
                    graphicsCompositionRenderBase.AddTask(m_Object);
                }
            }
        }

        /// <summary>
        /// Returns the qualified names of all items in insertion order.
        /// </summary>
        private string[] GetNames()
        {
            var list = new List<string>();
            lock (m_DataItems)
            {
                foreach (var item in m_DataItems)
                {
                    list.Add(item.Name);
                }
            }

            return list.ToArray();
        }

        string[] IGraphicsData.GetNames()
        {
            return GetNames();
        }
    }
}
