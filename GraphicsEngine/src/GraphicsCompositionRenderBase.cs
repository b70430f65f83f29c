/*
 * Keeps a composition's objects in an array ordered back to front. The array is never edited in
 * place: changes copy it into a List under m_SyncRoot and store a new array, so a loop that took
 * the old reference keeps a stable snapshot. RenderObjects first runs queued tasks, then renders
 * the objects only when the state is Render, and lowers the state to Composition. BeginCompose,
 * ComposeObjects and EndCompose then draw into a render target and lower the state to None. Name
 * lookups start at the root composition and descend through layer objects.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;

namespace GraphicsEngine
{
    public class GraphicsCompositionRenderBase : GraphicsCompositionBase
    {
        /// <summary>
        /// Static, so it applies to every composition at once. When true, CheckUniqueName always
        /// passes, and CreateUniqueName accepts its first candidate.
        /// </summary>
        private static bool m_AllowDuplicateNames = false;
        /// <summary>
        /// Index 0 is drawn first and lies at the back. HitTest walks from the last index, so the
        /// frontmost object wins.
        /// </summary>
        protected GraphicsObject[] m_Objects;

        public delegate void ObjectPropertyChangedEventHandler(object sender, GraphicsObjectEventArgs e);

        /// <summary>
        /// Backing delegate for ObjectPropertyChanged. The add and remove accessors swap it without
        /// a lock.
        /// </summary>
        private ObjectPropertyChangedEventHandler ObjectPropertyChangedEvent;
        /// <summary>
        /// Moves Render -&gt; Composition in RenderObjects and Composition -&gt; None in
        /// EndCompose. OnInvalidated never lowers a pending Render.
        /// </summary>
        protected InvalidatedType m_Invalidated;
        private GraphicsEditor m_Editor;
        /// <summary>
        /// Static flag read by EndCompose. When true, the editor overlay is not composed for any
        /// composition.
        /// </summary>
        private static bool m_HideEditor = false;
        private const GraphicsAlphaType ALPHATYPE = GraphicsAlphaType.Premultiplied;

        public static bool AllowDuplicateNames
        {
            get
            {
                return m_AllowDuplicateNames;
            }

            set
            {
                m_AllowDuplicateNames = value;
            }
        }

        public static bool HideEditor
        {
            get
            {
                return m_HideEditor;
            }

            set
            {
                m_HideEditor = value;
            }
        }

        private static bool m_RenderEditor = true;
        public static bool RenderEditor
        {
            get
            {
                return m_RenderEditor;
            }

            set
            {
                m_RenderEditor = value;
            }
        }

        public InvalidatedType Invalidated
        {
            get
            {
                return m_Invalidated;
            }
        }

        public GraphicsEditor Editor
        {
            get
            {
                return m_Editor;
            }
        }

        public GraphicsObject[] Objects
        {
            get
            {
                return m_Objects;
            }
        }

        /// <summary>
        /// A null array counts as 0 objects.
        /// </summary>
        public int Count
        {
            get
            {
                if (m_Objects is object)
                {
                    return m_Objects.Length;
                }

                return 0;
            }
        }

        /// <summary>
        /// The index is not range-checked; an out-of-range value throws from the array access.
        /// </summary>
        public GraphicsObject this[int index]
        {
            get
            {
                return m_Objects[index];
            }
        }

        public event ObjectPropertyChangedEventHandler ObjectPropertyChanged
        {
            // Compare-and-swap loop: combine with the delegate last seen, then publish only if the
            // field still holds it. If another thread changed it first, retry with the value
            // CompareExchange returned.
            add
            {
                ObjectPropertyChangedEventHandler handler = ObjectPropertyChangedEvent;
                ObjectPropertyChangedEventHandler expected;
                do
                {
                    expected = handler;
                    ObjectPropertyChangedEventHandler combined = (ObjectPropertyChangedEventHandler)Delegate.Combine(expected, value);
                    // CompareExchange returns the value it found, which equals expected only when
                    // the swap took place.
                    handler = Interlocked.CompareExchange(ref ObjectPropertyChangedEvent, combined, expected);
                }
                while (handler != expected);
            }

            remove
            {
                ObjectPropertyChangedEventHandler handler = ObjectPropertyChangedEvent;
                ObjectPropertyChangedEventHandler expected;
                do
                {
                    expected = handler;
                    ObjectPropertyChangedEventHandler remaining = (ObjectPropertyChangedEventHandler)Delegate.Remove(expected, value);
                    handler = Interlocked.CompareExchange(ref ObjectPropertyChangedEvent, remaining, expected);
                }
                while (handler != expected);
            }
        }

        /// <summary>
        /// Scales each object's edit bounds. Depth uses yRatio. For xRatio 2 and yRatio 0.5, bounds
        /// (10, 40, 100 x 20) become (20, 20, 200 x 10), and a 24 font size becomes 12.
        /// </summary>
        protected void ResizeObjects(float yRatio, float xRatio)
        {
            var objects = m_Objects;
            if (objects is null)
            {
                return;
            }

            foreach (GraphicsObject o in objects)
            {
                bool locked = o.Locked;
                // Locked is cleared for the resize and restored to its earlier value afterwards.
                o.Locked = false;

                // resize bounds
                GraphicsCubeF r = o.GetEditBounds();
                r.X *= xRatio;
                r.Y *= yRatio;
                r.Width *= xRatio;
                r.Height *= yRatio;
                r.Depth *= yRatio;
                o.SetEditBounds(r);

                // resize additional
                if (o is RadiusObjectBase)
                {
                    var ro = (RadiusObjectBase)o;
                    GraphicsVector2 rad = ro.Radius;
                    rad.X *= xRatio;
                    rad.Y *= yRatio;
                    ro.Radius = rad;
                }

                if (o is TextObjectBase)
                {
                    var to_ = (TextObjectBase)o;
                    to_.FontSize *= yRatio;
                }

                // Layers pass the same ratios into their nested composition, so the whole subtree
                // is scaled.
                if (o is LayerObject)
                {
                    var lo = (LayerObject)o;
                    lo.Composition.ResizeObjects(yRatio, xRatio);
                }

                o.Locked = locked;
            }
        }

        /// <summary>
        /// Sets Render directly, so the next RenderObjects call renders every object again.
        /// </summary>
        public void Invalidate()
        {
            m_Invalidated = InvalidatedType.Render;
        }

        private readonly object m_SyncRoot;
        private object m_PendingTasksLock;
        private Queue<IGraphicsTask> m_PendingTasks;

        /// <summary>
        /// Null tasks are ignored. A task equal to one still waiting in the queue is not queued
        /// again. Queued tasks run at the start of the next RenderObjects call.
        /// </summary>
        public void AddTask(IGraphicsTask o)
        {
            if (o is null)
            {
                return;
            }
            lock (m_PendingTasksLock)
            {
                if (!m_PendingTasks.Contains(o))
                {
                    m_PendingTasks.Enqueue(o);
                }
            }
        }

        public GraphicsCompositionRenderBase(GraphicsDevice d) : base(d)
        {
            // Starts empty and in the Render state, so the first RenderObjects call renders.
            m_Objects = new GraphicsObject[0];
            m_Invalidated = InvalidatedType.Render;
            m_SyncRoot = new object();
            m_PendingTasksLock = new object();
            m_PendingTasks = new Queue<IGraphicsTask>();
            m_Editor = new GraphicsEditor(this);
        }

        public GraphicsCompositionRenderBase(GraphicsCompositionBase c) : this(c.Device)
        {
            // The parent link is kept only when c is also a render composition. OnRemoved follows
            // it upward.
            if (c is GraphicsCompositionRenderBase)
            {
                m_Parent = (GraphicsCompositionRenderBase)c;
            }
        }

        /// <summary>
        /// Removes from the last index down through a local snapshot, because each Remove replaces
        /// m_Objects. Every object is disposed with no UI event, while still being unselected and
        /// reported up the parent chain.
        /// </summary>
        public virtual void Clear()
        {
            var objects = m_Objects;
            if (!(objects is null))
            {
                for (int i = objects.Length - 1; i >= 0; i -= 1)
                {
                    Remove(objects[i], false, true);
                }
            }

            if (m_Editor is object)
            {
                m_Editor.Clear();
            }
        }

        /// <summary>
        /// Searches from the root composition, so the result covers the whole tree, not just this
        /// composition. If the root is not a render composition, the result is empty.
        /// </summary>
        private GraphicsObject[] FindAllObjects(string szName)
        {
            var found = new List<GraphicsObject>();

            GraphicsCompositionBase gc = GetRootComposition();
            if (gc is GraphicsCompositionRenderBase)
            {
                var rc = (GraphicsCompositionRenderBase)gc;
                found.AddRange(rc.FindChildren(szName));
            }

            return found.ToArray();
        }

        public GraphicsObject[] GetAllObjects()
        {
            return FindAllObjects(null);
        }

        /// <summary>
        /// Depth-first search: each match is added before the contents of its layer. A null or
        /// empty name matches everything. The comparison is binary and case-sensitive.
        /// </summary>
        private GraphicsObject[] FindChildren(string szName)
        {
            var found = new List<GraphicsObject>();

            GraphicsObject[] objects = m_Objects;
            foreach (GraphicsObject o in objects)
            {
                if (string.IsNullOrEmpty(szName) || Operators.CompareString(o.Name, szName, false) == 0)
                {
                    found.Add(o);
                }

                if (o is LayerObject)
                {
                    var lo = (LayerObject)o;
                    if (!((lo?.Composition) == (GraphicsCompositionLayer)null))
                    {
                        found.AddRange(lo.Composition.FindChildren(szName));
                    }
                }
            }

            return found.ToArray();
        }

        /// <summary>
        /// Returns the first match in depth-first order from the root, or null.
        /// </summary>
        public GraphicsObject FindObject(string szName)
        {
            GraphicsObject[] found = FindAllObjects(szName);
            if (found is object && found.Length > 0)
            {
                return found[0];
            }

            return null;
        }

        /// <summary>
        /// Returns 0 when the object is absent, the same value as for the backmost object.
        /// </summary>
        public int GetObjectZIndex(GraphicsObject o)
        {
            for (int i = 0, loopTo = m_Objects.Length - 1; i <= loopTo; i += 1)
            {
                if (ReferenceEquals(m_Objects[i], o))
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Compares case-insensitively across the whole tree. excludeObject is skipped, so an
        /// object being renamed does not clash with itself.
        /// </summary>
        public bool CheckUniqueName(string name, GraphicsObject excludeObject)
        {
            if (m_AllowDuplicateNames)
            {
                return true;
            }
            {
                var all = FindAllObjects(null);
                if (all is object)
                {
                    foreach (GraphicsObject o in all)
                    {
                        if (!ReferenceEquals(o, excludeObject) && Operators.CompareString(o.Name.ToLower(), name.ToLower(), false) == 0)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns one more than the largest integer suffix among names that start with baseName,
        /// ignoring case. For "Box1", "box7" and "Boxes" with base "Box", the suffix "es" fails to
        /// parse and 7 is the largest, giving 8. A null base gives 1.
        /// </summary>
        private int GetNextNumber(string baseName)
        {
            int next = 1;
            if (baseName is object)
            {
                baseName = baseName.ToLower();
                GraphicsObject[] all = FindAllObjects(null);
                if (all is object)
                {
                    foreach (GraphicsObject o in all)
                    {
                        string name = o.Name;
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (name.ToLower().StartsWith(baseName))
                            {
                                name = name.Substring(baseName.Length);
                                if (!string.IsNullOrEmpty(name))
                                {
                                    int number = 0;
                                    if (int.TryParse(name, out number))
                                    {
                                        if (number >= next)
                                        {
                                            next = number + 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return next;
        }

        /// <summary>
        /// Strips trailing digits to get the stem. "Rect12" gives "Rect", GetNextNumber supplies a
        /// number, and the number is incremented until CheckUniqueName passes. A name made only of
        /// digits keeps the whole name as its stem, and an empty name gives an empty stem.
        /// </summary>
        public string CreateUniqueName(string baseName, GraphicsObject excludeObject)
        {
            var sb = new StringBuilder();

            // remove postfix numbers of base name
            string stem = baseName;
            for (int i = baseName.Length - 1; i >= 0; i -= 1)
            {
                if (char.IsNumber(baseName[i]))
                {
                    sb.Insert(0, baseName[i]);
                }
                else
                {
                    stem = baseName.Substring(0, i + 1);
                    break;
                }
            }

            // get next unique number
            int number = GetNextNumber(stem);
            string name;
            while (true)
            {
                name = stem + Conversions.ToString(number);
                if (CheckUniqueName(name, excludeObject))
                {
                    break;
                }

                number += 1;
            }

            return name;
        }

        /// <summary>
        /// Render is sticky: once pending, it is kept whatever t is. Otherwise the state takes t.
        /// The owner is asked for a render in either case.
        /// </summary>
        public void OnInvalidated(InvalidatedType t)
        {
            if (m_Invalidated != InvalidatedType.Render)
            {
                m_Invalidated = t;
            }

            GetOwner()?.Invalidate(InvalidatedType.Render);
        }

        public void BeginCompose(GraphicsRenderTarget rt)
        {
            m_Context.BeginCompose(rt);
        }

        /// <summary>
        /// The editor overlay is composed last, on top of the objects. Only a Composition state is
        /// cleared to None; a Render set meanwhile stays pending.
        /// </summary>
        public void EndCompose()
        {
            if (m_HideEditor == false & m_Editor is object)
            {
                m_Editor.Compose(m_Context);
            }

            m_Context.EndCompose();
            if (m_Invalidated == InvalidatedType.Composition)
            {
                m_Invalidated = InvalidatedType.None;
            }
        }

        /// <summary>
        /// Ends composing without the editor overlay and without touching the invalidation state.
        /// </summary>
        public void EndCompose2()
        {
            m_Context.EndCompose();
        }

        /// <summary>
        /// The lock is re-entrant, so taking it again in ComposeObject on the same thread does not
        /// block.
        /// </summary>
        public void ComposeObjects()
        {
            lock (m_SyncRoot)
            {
                GraphicsObject[] objects = m_Objects;
                foreach (GraphicsObject o in objects)
                {
                    ComposeObject(o);
                }
            }
        }

        public void ComposeObject(GraphicsObject o)
        {
            lock (m_SyncRoot)
            {
                // Objects with opacity 0 or below are skipped. Exceptions from Compose are
                // discarded so the rest still compose.
                if (o.Opacity > 0.0f)
                {
                    try
                    {
                        o.Compose(m_Context);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Tasks run before rendering so their changes show in this pass. The queue is swapped
        /// before processing, so a task that adds another task on this thread (the lock is
        /// re-entrant) puts it in the new queue, to run next call.
        /// </summary>
        public virtual void RenderObjects()
        {
            if (m_PendingTasks.Count > 0)
            {
                lock (m_PendingTasksLock)
                {
                    Queue<IGraphicsTask> tasks = m_PendingTasks;
                    m_PendingTasks = new Queue<IGraphicsTask>();
                    while (tasks.Count > 0)
                    {
                        IGraphicsTask t = tasks.Dequeue();
                        try
                        {
                            t.Process();
                        }
                        catch (Exception ex)
                        {
                            // A failing task is logged and the remaining tasks still run.
                            GraphicsLogging.WriteError(ex, "ProcessTasks");
                        }
                    }
                }
            }

            // render objects if invalidated
            if (m_Invalidated == InvalidatedType.Render)
            {
                // The state is lowered before rendering. If an object raises Render while
                // rendering, the state returns to Render and the next call renders again.
                m_Invalidated = InvalidatedType.Composition;
                lock (m_SyncRoot)
                {
                    GraphicsObject[] objects = m_Objects;
                    foreach (GraphicsObject o in objects)
                    {
                        try
                        {
                            o.Render(m_Context);
                        }
                        catch (Exception ex)
                        {
                            GraphicsLogging.WriteError(ex, o.Name + ".Render");
                        }
                    }
                }
            }

            // The editor renders on every call, whether or not objects were re-rendered.
            if (m_Editor is object)
            {
                m_Editor.Render(m_Context);
            }
        }

        public void Add(GraphicsObject o, bool skipEvents)
        {
            AddInternal(-1, o, skipEvents);
        }

        public void Insert(int index, GraphicsObject o, bool skipEvents)
        {
            AddInternal(index, o, skipEvents);
        }

        /// <summary>
        /// The object must already name this composition as owner, e.g. when made by CreateByName
        /// with this. Objects already present are ignored. A negative index appends; an index past
        /// the end is clamped, so with 3 objects index 10 becomes 3.
        /// </summary>
        protected void AddInternal(int index, GraphicsObject o, bool skipEvents)
        {
            if (!ReferenceEquals(o.OwnerComposition, this))
            {
                throw new GraphicsException("Object does not belong to this composition");
            }

            lock (m_SyncRoot)
            {
                var list = new List<GraphicsObject>();
                list.AddRange(m_Objects);
                if (list.Contains(o) == false)
                {
                    if (index >= 0)
                    {
                        // limit to valid range
                        if (index > list.Count)
                        {
                            index = list.Count;
                        }
                        // add at specific position
                        list.Insert(index, o);
                    }
                    else
                    {
                        // add at end
                        list.Add(o);
                    }

                    m_Objects = list.ToArray();
                    // Names inside an added layer are checked against the rest of the tree and
                    // renamed on a clash.
                    if (o is LayerObject)
                    {
                        ((LayerObject)o).Composition.CheckUniqueNames();
                    }

                    OnInvalidated(InvalidatedType.Render);
                    if (skipEvents == false)
                    {
                        m_Device.GetUserInterface().OnObjectsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Renames each object in this composition whose name clashes anywhere in the tree. With
        /// two objects both named "A", the first is renamed; the second is then unique and kept.
        /// </summary>
        public void CheckUniqueNames()
        {
            GraphicsObject[] objects = m_Objects;
            foreach (GraphicsObject o in objects)
            {
                if (!CheckUniqueName(o.Name, o))
                {
                    o.Name = CreateUniqueName(o.Name, o);
                }
            }
        }

        /// <summary>
        /// Clamps index to 0..Count-1 before removing. With 4 objects and index 9, index becomes 3;
        /// after removal, inserting at 3 puts the object at the front. Only Composition is
        /// invalidated, because membership does not change.
        /// </summary>
        public void SetObjectZIndex(GraphicsObject o, int index)
        {
            lock (m_SyncRoot)
            {
                var list = new List<GraphicsObject>();
                list.AddRange(m_Objects);
                if (list.Contains(o))
                {
                    if (index < 0)
                    {
                        index = 0;
                    }

                    if (index >= list.Count)
                    {
                        index = list.Count - 1;
                    }

                    list.Remove(o);
                    list.Insert(index, o);
                    m_Objects = list.ToArray();
                    OnInvalidated(InvalidatedType.Composition);
                    m_Device.GetUserInterface().OnObjectsChanged();
                }
            }
        }

        /// <summary>
        /// Moves the object one step toward index 0. At index 0 the order is unchanged, but the
        /// array is still replaced and the events still fire.
        /// </summary>
        public void MoveBack(GraphicsObject o)
        {
            lock (m_SyncRoot)
            {
                var list = new List<GraphicsObject>();
                list.AddRange(m_Objects);
                if (!list.Contains(o))
                {
                    return;
                }

                for (int i = 0, loopTo = list.Count - 1; i <= loopTo; i += 1)
                {
                    if (ReferenceEquals(list[i], o))
                    {
                        if (i <= 0)
                        {
                            break;
                        }

                        list.Remove(o);
                        list.Insert(i - 1, o);
                        break;
                    }
                }

                m_Objects = list.ToArray();
                OnInvalidated(InvalidatedType.Composition);
                m_Device.GetUserInterface().OnObjectsChanged();
            }
        }

        /// <summary>
        /// Moves the object to index 0, where it is drawn first and sits behind all others.
        /// </summary>
        public void MoveToBack(GraphicsObject o)
        {
            lock (m_SyncRoot)
            {
                var list = new List<GraphicsObject>();
                list.AddRange(m_Objects);
                if (list.Contains(o))
                {
                    list.Remove(o);
                    list.Insert(0, o);
                    m_Objects = list.ToArray();
                    OnInvalidated(InvalidatedType.Composition);
                    m_Device.GetUserInterface().OnObjectsChanged();
                }
            }
        }

        /// <summary>
        /// Appends the object so it is drawn last and sits in front.
        /// </summary>
        public void MoveToFront(GraphicsObject o)
        {
            lock (m_SyncRoot)
            {
                var list = new List<GraphicsObject>();
                list.AddRange(m_Objects);
                if (list.Contains(o))
                {
                    list.Remove(o);
                    list.Add(o);
                    m_Objects = list.ToArray();
                    OnInvalidated(InvalidatedType.Composition);
                    m_Device.GetUserInterface().OnObjectsChanged();
                }
            }
        }

        /// <summary>
        /// Moves the object one step toward the end. At the last index the order is unchanged, but
        /// the events still fire.
        /// </summary>
        public void MoveForward(GraphicsObject o)
        {
            lock (m_SyncRoot)
            {
                var list = new List<GraphicsObject>();
                list.AddRange(m_Objects);
                if (!list.Contains(o))
                {
                    return;
                }

                for (int i = 0, loopTo = list.Count - 1; i <= loopTo; i += 1)
                {
                    if (ReferenceEquals(list[i], o))
                    {
                        if (i >= list.Count - 1)
                        {
                            break;
                        }

                        list.Remove(o);
                        list.Insert(i + 1, o);
                        break;
                    }
                }

                m_Objects = list.ToArray();
                OnInvalidated(InvalidatedType.Composition);
                m_Device.GetUserInterface().OnObjectsChanged();
            }
        }

        /// <summary>
        /// Serializes with IncludeAll, then removes and disposes the source. It recreates the
        /// object with dst as owner so dst's owner check passes. The returned object is new, and
        /// the passed-in reference is disposed. A dstIndex of -1 appends.
        /// </summary>
        public GraphicsObject MoveTo(GraphicsObject src, GraphicsCompositionRenderBase dst, int dstIndex)
        {
            var xmlDoc = new XmlDocument();
            XmlNode n = src.ToXML(xmlDoc, GraphicsXMLFlags.IncludeAll);
            Remove(src, false, false);

            src = (GraphicsObject)GraphicsXML.CreateByName(n.Name, dst);
            src.FromXML(n);
            dst.Insert(dstIndex, src, false);

            GraphicsCompositionBase comp = GetRootComposition();
            {
                var root = (GraphicsComposition)comp;
                root?.UpdateContinuousTimeline();
            }

            return src;
        }

        internal void ObjectInvalidated(object sender, InvalidatedEventArgs e)
        {
            OnInvalidated(e.Type);
        }

        /// <summary>
        /// Raised with this composition as sender. The original sender is cast to GraphicsObject.
        /// </summary>
        internal void OnObjectPropertyChanged(object sender, GraphicsPropertyEventArgs e)
        {
            ObjectPropertyChangedEvent?.Invoke(this, new GraphicsObjectEventArgs((GraphicsObject)sender, e));
        }

        /// <summary>
        /// Tests from the front object backward and returns the first hit, or null.
        /// </summary>
        public GraphicsObject HitTest(GraphicsVector2 p)
        {
            // test all objects
            GraphicsObject[] objects = m_Objects;
            if (objects is object)
            {
                for (int i = objects.Length - 1; i >= 0; i -= 1)
                {
                    GraphicsObject o = objects[i];
                    if (o.HitTest(p))
                    {
                        return o;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unselects the object in the editor before dropping it, then notifies the parent chain.
        /// It disposes the object unless skipDispose is set, and raises the UI event unless
        /// skipEvents is set. A null o is not disposed.
        /// </summary>
        public void Remove(GraphicsObject o, bool skipDispose, bool skipEvents)
        {
            lock (m_SyncRoot)
            {
                if (m_Editor is object)
                {
                    m_Editor.UnselectObject(o);
                }

                var list = new List<GraphicsObject>();
                list.AddRange(m_Objects);
                if (list.Contains(o))
                {
                    list.Remove(o);
                }

                m_Objects = list.ToArray();
                OnRemoved(o);

                if (skipDispose == false)
                {
                    o?.Dispose();
                }

                if (skipEvents == false)
                {
                    m_Device.GetUserInterface().OnObjectsChanged();
                }

                OnInvalidated(InvalidatedType.Render);
            }
        }

        /// <summary>
        /// Passes the removal up the parent chain so each level's override sees it; the top
        /// composition has a null parent.
        /// </summary>
        protected virtual void OnRemoved(GraphicsObject o)
        {
            {
                var parent = (GraphicsCompositionRenderBase)m_Parent;
                parent?.OnRemoved(o);
            }
        }

        /// <summary>
        /// Sized to this composition, with the device's quality and premultiplied alpha.
        /// </summary>
        public GraphicsRenderTarget CreateRenderTarget(GraphicsPixelFormat fmt)
        {
            var props = new GraphicsRenderTargetProperties();
            props.Size = m_Size;
            props.Quality = m_Device.Quality;
            props.AlphaType = GraphicsAlphaType.Premultiplied;
            props.PixelFormat = fmt;
            return m_Context.CreateRenderTarget(props);
        }

        /// <summary>
        /// The parent link and editor are cleared before Clear runs. Its removals therefore stop at
        /// this level in OnRemoved and skip editor unselecting.
        /// </summary>
        protected override void DisposeInternal()
        {
            m_Parent = null;

            // composed elements
            if (m_Editor is object)
            {
                m_Editor.Dispose();
                m_Editor = null;
            }

            base.DisposeInternal();
            Clear();
        }

        /// <summary>
        /// Appends exportable objects as child nodes in z order. ImportObjects reads them back in
        /// that order, so stacking is kept.
        /// </summary>
        public virtual void ExportObjects(XmlNode c)
        {
            if (m_Objects is null)
            {
                return;
            }

            GraphicsObject[] objects = m_Objects;
            foreach (GraphicsObject o in objects)
            {
                if (o.IsExportable())
                {
                    XmlNode n = o.ToXML(c.OwnerDocument);
                    c.AppendChild(n);
                }
            }
        }

        /// <summary>
        /// Clears first, so disposal of the current objects comes before import. Child nodes whose
        /// name CreateByName does not map to an object are skipped.
        /// </summary>
        public void ImportObjects(XmlNode n)
        {
            Clear();
            var oEnum = n.ChildNodes.GetEnumerator();
            while (oEnum.MoveNext())
            {
                var oNode = (XmlNode)oEnum.Current;
                var o = (GraphicsProperties)GraphicsXML.CreateByName(oNode.Name, this);
                if (o is object)
                {
                    o.FromXML(oNode);
                    AddObject(o);
                }
            }
        }

        /// <summary>
        /// Virtual hook; the base adds only GraphicsObject instances, appended with the UI event.
        /// </summary>
        protected virtual void AddObject(GraphicsProperties o)
        {
            if (o is GraphicsObject)
            {
                Add((GraphicsObject)o, false);
            }
        }

        /// <summary>
        /// Uses the None flags, unlike MoveTo's IncludeAll. The copy is owned by this composition
        /// but not added; call Add or Insert to show it.
        /// </summary>
        public GraphicsObject CopyObject(GraphicsObject src)
        {
            var xmlDoc = new XmlDocument();
            {
                XmlNode n = src.ToXML(xmlDoc, GraphicsXMLFlags.None);
                var dst = (GraphicsObject)GraphicsXML.CreateByName(n.Name, this);
                dst.FromXML(n);
                return dst;
            }
        }

        /// <summary>
        /// Objects are written as children after the base properties in the same node.
        /// </summary>
        public override XmlNode ToXML(XmlDocument x, GraphicsXMLFlags flags = GraphicsXMLFlags.None)
        {
            XmlNode n = base.ToXML(x, flags);

            // export objects
            ExportObjects(n);
            return n;
        }

        protected GraphicsDataComposition m_Data;

        public IGraphicsData GetData()
        {
            return m_Data;
        }

        // --------------------------------------------------------
        // ALIGN FUNCTIONS
        // --------------------------------------------------------
        public GraphicsRectangleF Align(GraphicsAlign a, GraphicsRectangleF r)
        {
            GraphicsRectangleF aligned = r;
            GraphicsSize sz = this.Size;
            switch (a)
            {
                case GraphicsAlign.Left:
                    {
                        aligned.X = 0.0f;
                        break;
                    }

                case GraphicsAlign.Right:
                    {
                        aligned.X = sz.Width - r.Width;
                        break;
                    }

                case GraphicsAlign.Center:
                    {
                        aligned.X = (float)Math.Round((sz.Width - r.Width) / 2f);
                        break;
                    }

                case GraphicsAlign.Middle:
                    {
                        aligned.Y = (float)Math.Round((sz.Height - r.Height) / 2f);
                        break;
                    }

                case GraphicsAlign.Top:
                    {
                        aligned.Y = 0.0f;
                        break;
                    }

                case GraphicsAlign.Bottom:
                    {
                        aligned.Y = sz.Height - r.Height;
                        break;
                    }
            }

            return aligned;
        }
    }
}
