using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// Holds the named data items of one graphics object and batches their changes so the renderer
    /// receives them in groups between BeginUpdate and EndUpdate.
    /// </summary>
    public class GraphicsDataImpl : IGraphicsData
    {
        private string m_Name;
        protected GraphicsObject m_Object;
        private List<IGraphicsDataItem> m_DataItems;
        private List<IGraphicsDataItem> m_PendingItems;
        private Queue<IGraphicsDataItem[]> m_PendingQueue;
        private int m_Updating;
        protected bool m_Waiting;

        public event ItemChangedEventHandler ItemChanged;
        public delegate void ItemChangedEventHandler(object sender, GraphicsDataEventArgs e);

        public bool Waiting => m_Waiting;

        public GraphicsObject Object => m_Object;

        /// <summary>
        /// When an object is attached its name wins over the stored name, so renaming the object
        /// renames every item's qualified name.
        /// </summary>
        public string Name
        {
            get
            {
                bool flag = m_Object != null;
                string result;
                if (flag)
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

        /// <summary>
        /// True only if some pending item has a flag other than Static set; a batch made only of
        /// Static items counts as no change.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                List<IGraphicsDataItem> pendingItems = m_PendingItems;
                lock (pendingItems)
                {
                    foreach (var iGraphicsDataItem in m_PendingItems)
                    {
                        var add = iGraphicsDataItem;
                        // Complementing the flags and masking with Static is nonzero when the
                        // Static bit is clear.
                        bool flag = ((~add.Flags & GraphicsDataFlags.Static) != GraphicsDataFlags.None);
                        if (flag)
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
        /// Copies the object's current DataFlags onto every item; call it after the object's flags
        /// change, since items keep their own copy.
        /// </summary>
        public void SetFlags()
        {
            List<IGraphicsDataItem> dataItems = m_DataItems;
            lock (dataItems)
            {
                foreach (var iGraphicsDataItem in m_DataItems)
                {
                    var add = (GraphicsDataItemImpl)iGraphicsDataItem;
                    add.SetFlags(m_Object.DataFlags);
                }
            }
        }

        public void SetWaiting(bool w)
        {
            m_Waiting = w;
        }

        /// <summary>
        /// Pending batches are only reported once no update is open, so a reader never sees a batch
        /// while more changes may still join it.
        /// </summary>
        public virtual bool IsPending()
        {
            return (m_Updating == 0 && m_PendingQueue.Count > 0);
        }

        /// <summary>
        /// Handlers may mark the change Handled to keep it out of the pending list; otherwise it is
        /// queued for the renderer.
        /// </summary>
        internal virtual void OnItemChanged(IGraphicsDataItem itm)
        {
            var e = new GraphicsDataEventArgs();
            e.Item = itm;
            bool flag = ItemChanged != null;
            if (flag)
            {
                ItemChanged(this, e);
            }

            bool flag2 = !e.Handled;
            if (flag2)
            {
                AddPendingItem(itm);
            }
        }

        /// <summary>
        /// Duplicates are ignored, so an item changed several times inside one update appears once
        /// in the batch.
        /// </summary>
        public void AddPendingItem(IGraphicsDataItem itm)
        {
            List<IGraphicsDataItem> pendingItems = m_PendingItems;
            lock (pendingItems)
            {
                bool flag = !m_PendingItems.Contains(itm);
                if (flag)
                {
                    m_PendingItems.Add(itm);
                }
            }
        }

        public void Clear()
        {
            List<IGraphicsDataItem> dataItems = m_DataItems;
            lock (dataItems)
            {
                m_DataItems.Clear();
            }
        }

        public IGraphicsDataItem[] GetItems()
        {
            List<IGraphicsDataItem> dataItems = m_DataItems;
            lock (dataItems)
            {
                return m_DataItems.ToArray();
            }
        }

        /// <summary>
        /// Returns null when the queue is empty; each call removes one batch.
        /// </summary>
        public IGraphicsDataItem[] GetNextPendingItems()
        {
            Queue<IGraphicsDataItem[]> queue = m_PendingQueue;
            lock (queue)
            {
                bool flag = m_PendingQueue.Count > 0;
                if (flag)
                {
                    return m_PendingQueue.Dequeue();
                }
            }

            return null;
        }

        public IGraphicsDataItem GetItem(string name)
        {
            List<IGraphicsDataItem> dataItems = m_DataItems;
            lock (dataItems)
            {
                foreach (var iGraphicsDataItem in m_DataItems)
                {
                    var add = iGraphicsDataItem;
                    bool flag = Operators.CompareString(add.Name, name, TextCompare: false) == 0;
                    if (flag)
                    {
                        return add;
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
        /// The name is qualified with this data's Name first, e.g. "Title" and "Text" give
        /// "Title.Text", matching the item Name form. Setting the initial value raises no change
        /// event.
        /// </summary>
        public void UpdateValue(string szName, string value)
        {
            szName = Name + "." + szName;
            List<IGraphicsDataItem> dataItems = m_DataItems;
            lock (dataItems)
            {
                foreach (var iGraphicsDataItem in m_DataItems)
                {
                    var add = iGraphicsDataItem;
                    bool flag = Operators.CompareString(add.Name, szName, TextCompare: false) == 0;
                    if (flag)
                    {
                        add.SetInitialValue(value);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs an attached object, since its DataFlags are read; data built from a name alone has
        /// none.
        /// </summary>
        public IGraphicsDataItem Add(string name, GraphicsDataType t, IGraphicsFont f, IGraphicsObject obj,
            string v)
        {
            var gp = new GraphicsDataItemImpl(this, name, t, v);
            bool flag = f != null;
            if (flag)
            {
                gp.AddInterface(f);
            }

            bool flag2 = obj != null;
            if (flag2)
            {
                gp.AddInterface(obj);
            }

            gp.SetFlags(m_Object.DataFlags);
            Add(gp);
            return gp;
        }

        private void Add(IGraphicsDataItem itm)
        {
            List<IGraphicsDataItem> dataItems = m_DataItems;
            lock (dataItems)
            {
                m_DataItems.Add(itm);
            }
        }

        /// <summary>
        /// Updates nest; only the outermost EndUpdate flushes.
        /// </summary>
        private void BeginUpdate()
        {
            m_Updating = checked(m_Updating + 1);
        }

        void IGraphicsData.BeginUpdate()
        {
            BeginUpdate();
        }

        protected virtual void EndUpdate()
        {
            // Dropping to zero or below resets to zero, so an extra EndUpdate cannot leave a
            // negative count that would block later flushes.
            m_Updating = checked(m_Updating - 1);
            bool flag = m_Updating <= 0;
            if (flag)
            {
                m_Updating = 0;
                List<IGraphicsDataItem> pendingItems = m_PendingItems;
                lock (pendingItems)
                {
                    bool flag2 = m_PendingItems.Count > 0;
                    if (flag2)
                    {
                        // The pending list is copied then cleared inside its lock, so changes
                        // arriving later start a new batch instead of joining this one.
                        var array = m_PendingItems.ToArray();
                        m_PendingItems.Clear();
                        Queue<IGraphicsDataItem[]> queue = m_PendingQueue;
                        lock (queue)
                        {
                            m_PendingQueue.Enqueue(array);
                        }
                    }
                }

                bool flag3 = m_PendingQueue.Count > 0;
                if (flag3)
                {
                    // Tasks are raised whenever batches remain queued, including older ones nobody
                    // has taken yet.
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
        /// The task goes to the root composition, which must be a GraphicsCompositionRenderBase or
        /// the cast throws.
        /// </summary>
        protected void RaiseTasks()
        {
            bool flag = m_Object != null;
            if (flag)
            {
                GraphicsCompositionRenderBase graphicsCompositionRenderBase =
                    (GraphicsCompositionRenderBase)m_Object.OwnerComposition.GetRootComposition();
                bool flag2 = graphicsCompositionRenderBase != null;
                if (flag2)
                {
                    graphicsCompositionRenderBase.AddTask(m_Object);
                }
            }
        }

        private string[] GetNames()
        {
            var list = new List<string>();
            List<IGraphicsDataItem> dataItems = m_DataItems;
            lock (dataItems)
            {
                foreach (var iGraphicsDataItem in m_DataItems)
                {
                    list.Add(iGraphicsDataItem.Name);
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
