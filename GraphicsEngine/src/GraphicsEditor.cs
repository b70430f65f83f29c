/*
 * Turns mouse, keyboard and clipboard input on a composition into selecting, creating, moving,
 * nudging, deleting and pasting graphics objects, and records each change in the root
 * composition's shared undo history. The selection lives in an array of editor items that only
 * grows: an item whose EditingObject is non-null counts as selected, and a cleared item is reused
 * by the next selection. In select mode (CreateObject empty), MouseDown hits an object, starts a
 * drag and opens a "move" undo set; MouseMove shifts that set's pending objects and snaps them to
 * alignment targets, and MouseUp commits the set. In create mode, MouseDown creates the named type
 * at the press point, MouseMove sizes it from the drag rectangle, and MouseUp either keeps it and
 * commits the creation step or removes it. Compose and Render draw the items, and Render also
 * wakes a thread blocked in WaitForRender.
 */
using System;
using System.Collections.Generic;

namespace GraphicsEngine
{
    public class GraphicsEditor : GraphicsEditorBase
    {
        public delegate bool PasteCheckHandle(string typeName, GraphicsCompositionRenderBase composition);

        /// <summary>
        /// Optional filter that Paste consults once per clipboard item; only an explicit false
        /// result skips the item, so with no handler every item is pasted.
        /// </summary>
        public PasteCheckHandle PasteCheck;
        /// <summary>
        /// Static, so it is shared by every editor: while true, objects being dragged snap to
        /// nearby alignment targets in MouseMove.
        /// </summary>
        private static bool m_AlignLock = true;

        public static bool AlignLock
        {
            get { return m_AlignLock; }
            set { m_AlignLock = value; }
        }

        /// <summary>
        /// Pool of selection handles, null until the first selection; free items (null
        /// EditingObject) are reused by GetFreeEditor, so the array never shrinks.
        /// </summary>
        private GraphicsEditorItem[] m_Items;
        private GraphicsDrag m_Drag;

        /// <summary>
        /// Empty means select mode (see IsSelectMode); a non-empty value is the type name passed to
        /// GraphicsXML.CreateByName when a create drag starts.
        /// </summary>
        private string m_CreateObject;

        public string CreateObject
        {
            get { return m_CreateObject; }
            set
            {
                m_CreateObject = value;
                // Entering create mode clears the selection; setting the name back to empty leaves
                // the selection as it is.
                if (!string.IsNullOrEmpty(m_CreateObject))
                {
                    UnselectAll(null);
                }
            }
        }

        /// <summary>
        /// Object being drawn out by a create-mode drag; it is set in MouseDown and reset to null
        /// in MouseUp, Clear or after removal.
        /// </summary>
        private GraphicsObject m_PendingObject;

        /// <summary>
        /// Press point and moving corner of a create drag; the pending object's rectangle is
        /// rebuilt from both on every move.
        /// </summary>
        private GraphicsVector2 m_PendingStart;
        private GraphicsVector2 m_PendingEnd;
        private GraphicsUserInterface m_UI;

        /// <summary>
        /// Set by WaitForRender, then signalled and cleared by the next Render call.
        /// </summary>
        private System.Threading.AutoResetEvent m_WaitForRender;
        /// <summary>
        /// Object hit by the last select-mode press, set in ObjectClick; MouseUp uses it to
        /// collapse the selection on a plain click and then clears it.
        /// </summary>
        private GraphicsObject m_ClickedObject;
        /// <summary>
        /// Snap targets gathered once when a move drag begins, then reused on every MouseMove of
        /// that drag.
        /// </summary>
        private GraphicsVector2[] m_AlignmentDst;

        /// <summary>
        /// Counts the items that hold an object; builds a new array on each read.
        /// </summary>
        public int SelectedCount
        {
            get
            {
                var selectedObjects = GetSelectedObjects();
                if (selectedObjects != null)
                    return selectedObjects.Length;

                return 0;
            }
        }

        public GraphicsObject[] SelectedObjects
        {
            get { return GetSelectedObjects(); }
        }

        public bool IsAnimationPasue
        {
            get;
            set;
        }

        /// <summary>
        /// Starts in select mode with an empty create name and takes the user interface from the
        /// composition's device.
        /// </summary>
        public GraphicsEditor(GraphicsCompositionRenderBase c) : base(c)
        {
            m_Drag = new GraphicsDrag();
            m_CreateObject = "";
            m_UI = c.Device.GetUserInterface();
        }

        /// <summary>
        /// Drops the selection, forgets the pending object and ends the drag; the pending object is
        /// not removed from the composition and no open undo set is committed.
        /// </summary>
        public void Clear()
        {
            UnselectAll(null);
            m_PendingObject = null;
            m_Drag.End();
        }


        /// <summary>
        /// The history belongs to the root composition, so nested compositions share one undo
        /// history; the cast requires the root to be a GraphicsComposition.
        /// </summary>
        protected GraphicsEditorUndo GetUndo()
        {
            var rc = (GraphicsComposition) m_Composition.GetRootComposition();
            return rc.Undo;
        }

        public void Invalidate()
        {
            m_Composition.OnInvalidated(InvalidatedType.Render);
        }

        /// <summary>
        /// Does nothing if obj is already held by an item; otherwise it takes a free or new item
        /// and asks for a redraw.
        /// </summary>
        public void SelectObject(GraphicsObject obj)
        {
            if (!IsSelected(obj))
            {
                var item = GetFreeEditor();
                item.EditingObject = obj;
                Invalidate();

                var layerObject = (LayerObject)m_Composition.GetOwner();
            }
        }

        /// <summary>
        /// Frees the item holding o, if there is one, and asks for a redraw in either case.
        /// </summary>
        public void UnselectObject(GraphicsObject o)
        {
            var item = GetEditorByObject(o);
            if (item != null)
            {
                item.EditingObject = null;
            }

            Invalidate();
        }



        /// <summary>
        /// Copies first so the clipboard holds the objects before Delete removes them; if Delete
        /// stops at the layer checks, the objects stay copied and are not removed.
        /// </summary>
        public void Cut()
        {
            Copy();
            Delete();
        }

        /// <summary>
        /// Serializes each selected object with all XML flags into one clipboard item per object;
        /// with nothing selected, ToClipboard is still called with no items.
        /// </summary>
        public void Copy()
        {
            using (var clip = new GraphicsClipboard())
            {
                clip.Type = GraphicsClipboardType.Objects;

                // The document is used only to create the nodes; each node is stored as its
                // standalone OuterXml string.
                var doc = new System.Xml.XmlDocument();

                var selectedObjects = GetSelectedObjects();
                for (var i = 0; i < selectedObjects.Length; i++)
                {
                    var node = selectedObjects[i].ToXML(doc, GraphicsXMLFlags.IncludeAll);
                    var clipboardItem = new GraphicsClipboardItem {Value = node.OuterXml};
                    clip.Items.Add(clipboardItem);
                }

                clip.ToClipboard(m_UI);
            }
        }

        /// <summary>
        /// Rebuilds objects from clipboard XML into this composition inside one "paste" undo set,
        /// then selects exactly what was pasted.
        /// </summary>
        public void Paste()
        {
            using (var clip = GraphicsClipboard.FromClipboard(m_UI))
            {
                if (clip.Type == GraphicsClipboardType.Objects && clip.Items.Count > 0)
                {
                    var pastedObjects = new List<GraphicsObject>();
                    var undo = GetUndo();
                    undo.Begin("粘贴");
                    for (int i = 0, lastIndex = clip.Items.Count - 1; i <= lastIndex; i++)
                    {
                        var item = (GraphicsClipboardItem) clip.Items[i];
                        var doc = new System.Xml.XmlDocument();
                        doc.LoadXml(item.Value);
                        var node = doc.DocumentElement;

                        var c = m_Composition;
                        var rootComp = (GraphicsCompositionRenderBase) c.GetRootComposition();

                        // A layer element is pasted only at the root: from a nested composition
                        // the whole paste goes to the root editor, whose Begin opens a new set on
                        // the same shared history and replaces the set opened here.
                        if (string.CompareOrdinal(node.Name, GraphicsXMLAttribute.GetAttribute(typeof(LayerObject)).TypeName) == 0 && rootComp != c)
                        {
                            rootComp.Editor.Paste();
                            return;
                        }

                        if (PasteCheck?.Invoke(node.Name, c) == false)
                        {
                            continue;
                        }

                        GraphicsObject pastedObject = (GraphicsObject) GraphicsXML.CreateByName(node.Name, c);

                        // A pasted media object starts playing only if the composition clock is
                        // running at paste time.
                        var mediaObject = pastedObject as MediaObject;
                        if (mediaObject != null)
                        {
                            mediaObject.IsAutoPlay = m_Composition.GetClock().Running;
                        }
                        
                        if (pastedObject != null)
                        {
                            // The object's state is restored from XML before it is added to the
                            // composition and recorded as an added object.
                            pastedObject.FromXML(node, null, null);

                            c.Add(pastedObject, true);

                            pastedObjects.Add(pastedObject);
                            undo.Add(pastedObject, GraphicsEditorChangeType.AddObject);
                        }
                    }

                    // Commit stores the set only when it reports a change, so a paste that adds
                    // nothing creates no undo step.
                    undo.Commit();
                    if (pastedObjects.Count > 0)
                    {
                        // The previous selection is replaced by the pasted objects, which are
                        // selected in paste order.
                        UnselectAll(null);
                        foreach (var pastedObject in pastedObjects)
                        {
                            SelectObject(pastedObject);
                        }

                        m_UI.OnObjectsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Frees every item except the one holding excludeObject; with null, every item is cleared.
        /// </summary>
        public void UnselectAll(GraphicsObject excludeObject = null)
        {
            var items = m_Items;
            // Returns before Invalidate when no item exists yet, so no redraw is requested in that
            // case.
            if (items == null || items.Length == 0)
            {
                return;
            }

            foreach (var item in items)
            {
                if ((item.EditingObject != excludeObject) | (excludeObject == null))
                {
                    item.EditingObject = null;
                }
            }

            var layerObject = (LayerObject)m_Composition.GetOwner();

            Invalidate();
        }

        private bool IsSelectMode()
        {
            if (string.IsNullOrEmpty(m_CreateObject))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// If a selected object is editing and accepts input, the key goes only to the first such
        /// object and false is returned. Otherwise, Ctrl-C, Ctrl-V, Ctrl-X, Ctrl-Z and Ctrl-Y
        /// arrive as control characters 3, 22, 24, 26 and 25 and run editor commands, and true is
        /// returned for every key, handled or not.
        /// </summary>
        public bool KeyPress(char key)
        {
            var items = GetSelectedItems();
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item.EditingObject.Editing && item.EditingObject.InputSupport())
                    {
                        item.EditingObject.KeyPress(key);
                        return false;
                    }
                }
            }

            switch (key)
            {
                case (char) 3: // Ctrl-C
                    // When Copy throws, it is tried once more; if the second attempt also throws,
                    // an error message is shown and the exception is not passed on.
                    try
                    {
                        Copy();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Copy();
                        }
                        catch
                        {
                            m_UI.OnShowError("复制操作失败，请关闭迅雷等下载工具后重试");
                        }
                    }

                    break;

                case (char) 22: // Ctrl-V
                    Paste();
                    break;

                case (char) 24: // Ctrl-X
                    // Uses the same two attempts as Copy, followed by an error message.
                    try
                    {
                        Cut();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Cut();
                        }
                        catch
                        {
                            m_UI.OnShowError("剪切操作失败，请关闭迅雷等下载工具后重试");
                        }
                    }

                    break;

                // Undo and redo act on the root composition's shared history, not on this editor
                // alone.
                case (char) 26: // Ctrl-Z
                    GetUndo().Undo();

                    break;

                case (char) 25: // Ctrl-Y
                    GetUndo().Redo();
                    break;

                // Ctrl-W is accepted but does nothing.
                case (char) 23: // Ctrl-W
                    break;
            }

            return true;
        }

        /// <summary>
        /// Does nothing without a selection. An editing object that accepts input receives the
        /// command first; otherwise Delete removes the selection, arrow keys nudge every selected
        /// object by one unit inside one undo set, and other keys are ignored.
        /// </summary>
        public void CommandPress(GraphicsCommandKey a)
        {
            var items = GetSelectedItems();
            if (items == null || items.Length == 0)
            {
                return;
            }

            foreach (var item in items)
            {
                if (item.EditingObject.Editing && item.EditingObject.InputSupport())
                {
                    item.EditingObject.CommandPress(a);
                    return;
                }
            }

            if (a == GraphicsCommandKey.Delete)
            {
                Delete();
                return;
            }

            if (a != GraphicsCommandKey.Up && a != GraphicsCommandKey.Down &&
                a != GraphicsCommandKey.Left && a != GraphicsCommandKey.Right)
            {
                return;
            }

            var undo = GetUndo();
            undo.Begin("位置微调");
            foreach (var item in items)
            {
                var p = item.EditingObject.GetProperty(GraphicsObject.LOCATION_PROPERTY);
                var value = p.StaticValue;
                // A missing static location starts from a zero vector.
                GraphicsVector vect = value == null ? new GraphicsVector() : (GraphicsVector) value;
                // The location read before the nudge is recorded; RuntimeHelpers.GetObjectValue in
                // undo.Add copies a boxed value type.
                undo.Add(item.EditingObject, GraphicsObject.LOCATION_PROPERTY, vect);
                switch (a)
                {
                    case GraphicsCommandKey.Up:
                        // Up lowers Y, so Y grows downward; for example, (10,20) becomes (10,19).
                        vect.Y -= 1f;
                        break;
                    case GraphicsCommandKey.Down:
                        vect.Y += 1f;
                        break;
                    case GraphicsCommandKey.Left:
                        vect.X -= 1f;
                        break;
                    case GraphicsCommandKey.Right:
                        vect.X += 1f;
                        break;
                }

                // Writing the property's Value applies the new location.
                p.Value = vect;
            }

            undo.Commit();
        }

        /// <summary>
        /// Toggles editing on every selected object that accepts input: editing begins at v if it
        /// is off and ends if it is on.
        /// </summary>
        public void DoubleClick(GraphicsVector2 v)
        {
            var items = GetSelectedItems();
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                if (item.EditingObject.InputSupport())
                {
                    if (!item.EditingObject.Editing)
                    {
                        item.EditingObject.BeginEdit(v);
                    }
                    else
                    {
                        item.EditingObject.EndEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected objects in ascending ZIndex order, after recording and committing
        /// them as removed in one "delete" undo set, highest ZIndex first.
        /// </summary>
        public void Delete()
        {
            var items = GetSelectedItemsSorted();
            if (items == null || items.Length == 0)
            {
                return;
            }

            // The layer checks run only when the lowest-ZIndex selected object is a layer. At
            // least one layer must remain (for example, with 3 layers and 3 selected an error is
            // shown), and the user must confirm the count.
            if (m_Composition is GraphicsComposition && items[0].EditingObject is LayerObject)
            {
                var composition = (GraphicsComposition) m_Composition;
                if (items.Length >= composition.LayerCount)
                {
                    m_UI.OnShowError("至少要保留一个图层");
                    return;
                }

                if (!m_UI.OnShowConfirmation("需要继续删除 " + items.Length.ToString() + " 个图层吗?"))
                {
                    return;
                }
            }

            var undo = GetUndo();

            undo.Begin("删除");
            for (int i = items.Length - 1; i >= 0; i--)
            {
                undo.Add(items[i].EditingObject, GraphicsEditorChangeType.RemoveObject);
            }

            undo.Commit();

            // Groups UI updates, and finally makes sure EndObjectsUpdating runs even if a removal
            // throws.
            m_UI.BeginObjectsUpdating();
            try
            {
                foreach (var item in items)
                {
                    var editingObject = item.EditingObject;
                    if (editingObject != null)
                    {
                        // The object is unselected first so its item is freed before the object
                        // leaves the composition.
                        UnselectObject(editingObject);

                        m_Composition.Remove(editingObject, false, false);
                    }
                }
            }
            finally
            {
                m_UI.EndObjectsUpdating();
            }
        }

        /// <summary>
        /// Linear scan of the items; with obj null it returns true whenever a free item exists.
        /// </summary>
        public bool IsSelected(GraphicsObject obj)
        {
            var items = m_Items;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (obj == item.EditingObject)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True if v hits the label or notch of any selected item; the non-short-circuit |
        /// evaluates both tests.
        /// </summary>
        public bool LabelNotchHitTest(GraphicsVector2 v)
        {
            var items = GetSelectedItems();
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item.LabelHitTest(v) | item.NotchHitTest(v))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A plain click on an unselected object makes it the only selection. A plain click on an
        /// already selected object keeps the group so that it can be dragged. Shift or Ctrl toggles
        /// the object in or out of the selection.
        /// </summary>
        public void ObjectClick(GraphicsObject ob, bool shiftKey, bool ctrlKey)
        {
            if ((!shiftKey && !ctrlKey) & !IsSelected(ob))
            {
                UnselectAll(null);
            }

            if (ctrlKey | shiftKey)
            {
                if (IsSelected(ob))
                {
                    UnselectObject(ob);
                }
                else
                {
                    SelectObject(ob);
                }
            }
            else
            {
                SelectObject(ob);
            }

            // Stored so that MouseUp can reduce the selection to this object when no drag
            // followed.
            m_ClickedObject = ob;
        }

        /// <summary>
        /// Leaves only ob selected, if it is still selected.
        /// </summary>
        public void ObjectClickUp(GraphicsObject ob)
        {
            if (IsSelected(ob))
            {
                UnselectAll(ob);
            }
        }

        /// <summary>
        /// Returns true when the press is consumed. In select mode, the handles of selected items
        /// come first, then their labels, then the composition's hit test. In create mode, a press
        /// inside the composition starts a new object.
        /// </summary>
        public bool MouseDown(GraphicsVector2 v, bool shiftKey, bool ctrlKey)
        {
            if (IsSelectMode())
            {
                var items = GetSelectedItems();
                if (items != null)
                {
                    GraphicsObject labelmatch = null;

                    foreach (var item in items)
                    {
                        // A selected item's own handling, such as grabbing a handle, consumes the
                        // press before any hit testing.
                        if (item.MouseDown(v))
                        {
                            return true;
                        }

                        // A label hit picks that item's object even if another object lies under
                        // v, and no further items are checked.
                        if (item.LabelHitTest(v))
                        {
                            labelmatch = item.EditingObject;
                            break;
                        }
                    }

                    GraphicsObject hitObj = labelmatch;

                    if (hitObj == null)
                    {
                        hitObj = m_Composition.HitTest(v);
                    }

                    if (hitObj != null)
                    {
                        ObjectClick(hitObj, shiftKey, ctrlKey);
                        // Re-read because ObjectClick may have changed the selection.
                        items = GetSelectedItems();

                        // Starts a move: every selected object's location is recorded in a "move"
                        // undo set, and MouseMove later shifts that set's pending object list.
                        if (!m_Drag.Dragging)
                        {
                            m_Drag.Begin(v, true);
                            var undo = GetUndo();
                            undo.Begin("移动");
                            foreach (var item in items)
                            {
                                undo.Add(item.EditingObject, GraphicsObject.LOCATION_PROPERTY);
                            }

                            // Snap targets are computed once per drag from the objects outside the
                            // moved set.
                            m_AlignmentDst = CreateAlignmentDstPoints(undo.Pending.Objects);
                            return true;
                        }
                    }
                    else
                    {
                        // A press on empty space with Shift or Ctrl keeps the selection; a plain
                        // press clears it and returns false.
                        if (shiftKey | ctrlKey)
                            return true;

                        UnselectAll(null);
                    }
                }
            }
            else if (!m_Drag.Dragging)
            {
                // Presses outside [0, Width) × [0, Height) do not start a creation; for example,
                // with Width 1920 a press at X 1920 is rejected.
                if ((v.X < 0) | (v.Y < 0))
                    return false;

                if (v.X >= m_Composition.Width | v.Y >= m_Composition.Height)
                    return false;

                m_Drag.Begin(v, false);
                // The new object starts at 1×1 at the press point with its own depth, is added,
                // becomes the only selection, and opens a "create" undo set that MouseUp commits
                // or abandons.
                m_PendingObject = (GraphicsObject) GraphicsXML.CreateByName(m_CreateObject, m_Composition);

                m_PendingStart = new GraphicsVector2(v.X, v.Y);
                m_PendingEnd = m_PendingStart;

                m_PendingObject.Location = new GraphicsVector(v.X, v.Y);
                var vect = new GraphicsVector(1f, 1f, m_PendingObject.Depth);
                m_PendingObject.Dimensions = vect;
                m_PendingObject.Create();

                m_Composition.Add(m_PendingObject, false);
                UnselectAll(null);
                SelectObject(m_PendingObject);
                CreateObjectUndo(m_PendingObject);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes default sizes through ref aliases into vector; types other than the three tested
        /// keep their current width and height.
        /// </summary>
        private void SetInitDimensions(GraphicsObject graphicsObject, ref GraphicsVector vector)
        {
            ref float width = ref vector.X;
            ref float height = ref vector.Y;

            // Text3DObject is tested first and returns without the text-object steps below.
            if (graphicsObject is Text3DObject)
            {
                width = 185;
                height = 51;
                return;
            }

            var textObject = graphicsObject as TextObject;
            if (textObject != null)
            {
                width = 185;
                height = 51;
                textObject.AutoSize = GraphicsAutoSize.Width;
                // A text object also switches to width auto-size and enters editing through
                // DoubleClick, which toggles editing on every selected object that accepts input.
                DoubleClick(new GraphicsVector2(1, 1));
                return;
            }

            if (graphicsObject is TickerObject)
            {
                width = 354;
                height = 97;
            }
        }

        /// <summary>
        /// Opens a "create" set that holds o as an added object and leaves it open; CommitUndo or
        /// MouseUp must commit it.
        /// </summary>
        private void CreateObjectUndo(GraphicsObject o)
        {
            var undo = GetUndo();
            undo.Begin("创建");
            undo.Add(o, GraphicsEditorChangeType.AddObject);
        }

        /// <summary>
        /// Commits whatever set is open in the shared history.
        /// </summary>
        private void CommitUndo()
        {
            var undo = GetUndo();
            undo?.Commit();
        }

        /// <summary>
        /// Adds img and waits up to 10 seconds for its bitmap. If the native size is known and
        /// non-empty, img takes that size. Then img becomes the only selection, create mode ends,
        /// and one committed creation step is recorded.
        /// </summary>
        public void AddImageObject(ImageObject img)
        {
            m_Composition.Add(img, false);

            var bitmap = (GraphicsBitmapSource) img.Bitmap;
            // Blocks the calling thread for up to 10000 ms; on timeout, img keeps its current
            // size.
            if (bitmap.WaitForImage(10000))
            {
                var imageSize = bitmap.NativeSize;

                if (imageSize != GraphicsSize.Empty)
                {
                    img.Width = imageSize.Width;
                    img.Height = imageSize.Height;
                }
            }

            m_Composition.Editor.Clear();
            m_Composition.Editor.SelectObject(img);
            m_Composition.Editor.ClearPendingObject();
            CreateObjectUndo(img);
            CommitUndo();
        }

        /// <summary>
        /// Chooses the size in three cases, then selects the video alone, leaves create mode and
        /// commits one creation step.
        /// </summary>
        public void AddVideoObject(VideoObject video, GraphicsSize videoSize)
        {
            // A positive size strictly smaller than the composition on both axes is kept as it is,
            // for example 1280×720 in a 1920×1080 composition.
            if (videoSize.Width > 0 && videoSize.Height > 0 && videoSize.Width < m_Composition.Width && videoSize.Height < m_Composition.Height) 
            {
                video.Width = videoSize.Width;
                video.Height = videoSize.Height;
            }
            else if (videoSize.Width > 0 && videoSize.Height > 0 &&
                     videoSize.Width <= m_Composition.Width &&
                     videoSize.Height <= m_Composition.Height)
            {
                // Reached when a side equals the composition's side and neither side exceeds it:
                // height becomes 80% and width keeps the video's ratio. For example, 1920×960 in
                // 1920×1080 gives height 768 and width 768 × 2 = 1536.
                var videoRatio = videoSize.Width / (double)videoSize.Height;
                video.Height = (int)(videoSize.Height*0.8);
                video.Width = (int)(video.Height*videoRatio);
            }
                
            else
            {
                //默认宽高
                video.Width = (int) (m_Composition.Width  * 0.3);
                // In the fallback case the height follows the composition's aspect ratio, not the
                // video's.
                video.Height = (int) (video.Width / m_Composition.AspectRatio);
            }

            m_Composition.Add(video, false);
            m_Composition.Editor.Clear();
            m_Composition.Editor.SelectObject(video);
            m_Composition.Editor.ClearPendingObject();
            CreateObjectUndo(video);
            CommitUndo();
        }

        /// <summary>
        /// Records one visibility step whose stored value is the opposite of o's current Visible
        /// flag.
        /// </summary>
        public void OnVisibilityChanged(GraphicsObject o)
        {
            var undo = GetUndo();
            undo.Begin("可视修改");
            undo.Add(o, GraphicsObject.VISIBLE_PROPERTY, !o.Visible);
            undo.Commit();
        }

        /// <summary>
        /// Returns an empty array, never null, when nothing is selected; the order follows item
        /// slots, not the order of selection.
        /// </summary>
        private GraphicsObject[] GetSelectedObjects()
        {
            var selectedObjects = new List<GraphicsObject>();

            var items = m_Items;

            if (items != null)
            {
                foreach (var item in items)
                {
                    var editingObject = item.EditingObject;
                    if (editingObject != null)
                    {
                        selectedObjects.Add(editingObject);
                    }
                }
            }

            return selectedObjects.ToArray();
        }

        private GraphicsEditorItem[] GetSelectedItems()
        {
            var selectedItems = new List<GraphicsEditorItem>();
            var items = m_Items;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item.EditingObject != null)
                        selectedItems.Add(item);
                }
            }

            return selectedItems.ToArray();
        }

        /// <summary>
        /// Orders items by ascending ZIndex; an item without an object compares equal to every
        /// other item.
        /// </summary>
        private class ZIndexComparer : IComparer<GraphicsEditorItem>
        {
            public int Compare(GraphicsEditorItem x, GraphicsEditorItem y)
            {
                if ((x.EditingObject == null) | (y.EditingObject == null))
                {
                    return 0;
                }

                if (x.EditingObject.ZIndex > y.EditingObject.ZIndex)
                {
                    return 1;
                }
                else if (x.EditingObject.ZIndex < y.EditingObject.ZIndex)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        private GraphicsEditorItem[] GetSelectedItemsSorted()
        {
            var selectedItems = GetSelectedItems();
            var list = new List<GraphicsEditorItem>();
            list.AddRange(selectedItems);
            // List.Sort is not stable, so items with equal ZIndex may come out in any order.
            list.Sort(new ZIndexComparer());
            return list.ToArray();
        }

        /// <summary>
        /// Returns true when the move is consumed. In select mode, selected items handle the move
        /// first, then an active drag shifts the moved objects and snaps them. In create mode, the
        /// drag resizes the pending object.
        /// </summary>
        public bool MouseMove(GraphicsVector2 v, bool shiftKey)
        {
            if (IsSelectMode())
            {
                var items = GetSelectedItems();
                for (int i = 0, lastIndex = items.Length - 1; i <= lastIndex; i++)
                {
                    if (items[i].MouseMove(v, shiftKey))
                    {
                        return true;
                    }
                }

                if (m_Drag.Dragging)
                {
                    var move = m_Drag.Move(v);
                    if (move != new GraphicsVector2(0, 0))
                    {
                        // The moved objects are those recorded in the open undo set at MouseDown,
                        // not the current selection.
                        var pending = GetUndo().Pending;
                        if (pending != null)
                        {
                            var movedObjects = pending.Objects;
                            if (movedObjects != null && movedObjects.Length != 0)
                            {
                                foreach (var obj in movedObjects)
                                {
                                    var loc = obj.Location;
                                    loc.X += move.X;
                                    loc.Y += move.Y;
                                    obj.SetEditLocation(loc);
                                    // OnObjectsEdited is raised once for each moved object.
                                    m_UI.OnObjectsEdited();
                                }

                                // Snapping runs only if targets were gathered and the static
                                // AlignLock is on.
                                if (m_AlignmentDst != null && m_AlignLock)
                                {
                                    ConfigureAlignment(movedObjects, m_AlignmentDst, GraphicsAlignmentMode.Location);
                                }

                                return true;
                            }
                        }
                    }
                }
            }
            else if (m_Drag.Dragging)
            {
                var move = m_Drag.Move(v);

                if (move != new GraphicsVector2(0, 0) && m_PendingObject != null)
                {
                    // The corner accumulates the drag deltas, so the rectangle spans from the
                    // press point to the pointer in any direction.
                    m_PendingEnd.X += move.X;
                    m_PendingEnd.Y += move.Y;
                    var r = GraphicsRectangleF.FromPoints(m_PendingStart, m_PendingEnd);
                    // Each side is kept at a minimum of 1 unit.
                    if (r.Width < 1)
                    {
                        r.Width = 1;
                    }

                    if (r.Height < 1)
                    {
                        r.Height = 1;
                    }

                    // Shift makes the rectangle square using its larger side; for example, 40×25
                    // becomes 40×40.
                    if (shiftKey)
                    {
                        if (r.Width > r.Height)
                        {
                            r.Height = r.Width;
                        }
                        else
                        {
                            r.Width = r.Height;
                        }
                    }

                    m_PendingObject.Location = new GraphicsVector(r.X, r.Y);
                    m_PendingObject.Dimensions = new GraphicsVector(r.Width, r.Height, m_PendingObject.Depth);
                    m_UI.OnObjectsEdited();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes points of the combined extent of objects. Resize modes keep only the points at
        /// fixed indices (0, 1, 2 or 3 for a corner, a pair for an edge); Location and any other
        /// mode keep all of them.
        /// </summary>
        private GraphicsVector2[] GetAlignmentPoints(GraphicsObject[] objects, GraphicsAlignmentMode mode)
        {
            var points = GraphicsObject.GetExtent(objects, false).GetPointsWithCenter();

            switch (mode)
            {
                case GraphicsAlignmentMode.Location:
                    return points;
                case GraphicsAlignmentMode.TopLeftSize:
                    return new[] {points[0]};
                case GraphicsAlignmentMode.TopSize:
                    return new[] {points[0], points[1]};
                case GraphicsAlignmentMode.TopRightSize:
                    return new[] {points[1]};
                case GraphicsAlignmentMode.LeftSize:
                    return new[] {points[0], points[3]};
                case GraphicsAlignmentMode.RightSize:
                    return new[] {points[1], points[2]};
                case GraphicsAlignmentMode.BottomSize:
                    return new[] {points[2], points[3]};
                case GraphicsAlignmentMode.BottomRightSize:
                    return new[] {points[2]};
                case GraphicsAlignmentMode.BottomLeftSize:
                    return new[] {points[3]};
            }

            return points;
        }

        /// <summary>
        /// Targets are the bound points of every root-composition object outside so, taken relative
        /// to so[0], plus the root's center; returns null for null or empty input.
        /// </summary>
        public GraphicsVector2[] CreateAlignmentDstPoints(GraphicsObject[] so)
        {
            if (so != null && so.Length > 0)
            {
                var rootComp = (GraphicsComposition) m_Composition.GetRootComposition();

                var allObjects = rootComp.GetAllObjects();

                var movedList = new List<GraphicsObject>();
                movedList.AddRange(so);

                var targetPoints = new List<GraphicsVector2>();

                foreach (var obj in allObjects)
                {
                    if (!movedList.Contains(obj))
                    {
                        targetPoints.AddRange(obj.GetRelativeBounds(so[0]).GetPoints());
                    }
                }

                // The center of the root is always a target; for example, a 1920×1080 root adds
                // (960,540).
                targetPoints.Add(new GraphicsVector2((float) (rootComp.Width / (double) 2), (float) (rootComp.Height / (double) 2)));

                return targetPoints.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Picks at most one snap pair per axis from point and target pairs closer than 5 units,
        /// then passes the pairs to the editor item of each object in so.
        /// </summary>
        public void ConfigureAlignment(GraphicsObject[] so, GraphicsVector2[] dst, GraphicsAlignmentMode m)
        {
            if (so == null || dst == null)
                return;

            var pts = GetAlignmentPoints(so, m);

            var x = new GraphicsAlignSet();
            var y = new GraphicsAlignSet();

            foreach (var target in dst)
            {
                for (int i = 0, lastIndex = pts.Length - 1; i <= lastIndex; i++)
                {
                    var p = pts[i];
                    float dx = System.Math.Abs(p.X - target.X);
                    float dy = System.Math.Abs(p.Y - target.Y);

                    // The threshold is strict: for example, p.X 103 against target 100 gives dx 3
                    // and qualifies, while a gap of exactly 5 does not.
                    if (dx < 5)
                    {
                        var candidate = new GraphicsAlignSet(p, target);
                        // A candidate replaces the current choice when no pair has been chosen yet
                        // or its X adjustment compares smaller; the Y axis below works the same
                        // way.
                        if (x == GraphicsAlignSet.Zero | candidate.Adjustment.X < x.Adjustment.X)
                        {
                            x = candidate;
                        }
                    }

                    if (dy < 5)
                    {
                        var candidate = new GraphicsAlignSet(p, target);
                        if (y == GraphicsAlignSet.Zero | candidate.Adjustment.Y < y.Adjustment.Y)
                        {
                            y = candidate;
                        }
                    }
                }
            }

            foreach (var obj in so)
            {
                var item = GetEditorByObject(obj);

                // If either axis found a pair, every item receives both sets (one may be Zero);
                // otherwise alignment is switched off for all of them.
                if (x != GraphicsAlignSet.Zero | y != GraphicsAlignSet.Zero)
                {
                    item?.ConfigureAlignment(true, m, x, y);
                }
                else
                {
                    item?.ConfigureAlignment(false, m, new GraphicsAlignSet(), new GraphicsAlignSet());
                }
            }
        }

        /// <summary>
        /// Ends the drag first and lets the selected items consume the release. Then it either
        /// finishes a creation, commits a move, or handles a plain click.
        /// </summary>
        public void MouseUp(bool shiftKey, bool ctrlKey)
        {
            var dragging = m_Drag.End();

            var items = GetSelectedItems();
            for (int i = 0, lastIndex = items.Length - 1; i <= lastIndex; i++)
            {
                if (items[i].MouseUp())
                {
                    return;
                }
            }

            if (m_PendingObject != null)
            {
                // A creation dragged less than 2 units on either side gets its type's default
                // size.
                if (m_PendingObject.Width < 2 || m_PendingObject.Height < 2)
                {
                    var v = m_PendingObject.Dimensions;
                    SetInitDimensions(m_PendingObject, ref v);
                    m_PendingObject.Dimensions = v;
                }
                
                // If the size is still zero or 1×1 (a type without a default and no real drag),
                // the object is removed instead of kept.
                if (m_PendingObject.Dimensions == new GraphicsVector() | 
                    m_PendingObject.Dimensions == new GraphicsVector(1, 1))
                {
                    m_Composition.Remove(m_PendingObject, false, true);
                }
                else
                {
                    // Keeping the object leaves create mode and commits the "create" set opened in
                    // MouseDown.
                    CreateObject = "";
                    CommitUndo();
                }

                m_PendingObject = null;
            }
            else if (dragging)
            {
                // Commits the "move" set opened in MouseDown; Commit keeps it only if it reports a
                // change.
                GetUndo().Commit();
            }
            else if (m_ClickedObject != null)
            {
                if (!shiftKey && !ctrlKey)
                {
                    // A plain click without a drag reduces a multi-selection to the clicked
                    // object.
                    ObjectClickUp(m_ClickedObject);
                }
            }

            m_ClickedObject = null;
        }

        /// <summary>
        /// Only leaves create mode; m_PendingObject is left as it is.
        /// </summary>
        public void ClearPendingObject()
        {
            CreateObject = "";
        }

        private GraphicsEditorItem GetEditorByObject(GraphicsObject obj)
        {
            var items = m_Items;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item.EditingObject == obj)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reuses the first free item. Otherwise it creates one, registers it with AddDisp, and
        /// replaces m_Items with a copy one element longer; readers copy m_Items into a local
        /// before iterating.
        /// </summary>
        private GraphicsEditorItem GetFreeEditor()
        {
            var items = m_Items;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item.EditingObject == null)
                    {
                        return item;
                    }
                }
            }

            var newItem = new GraphicsEditorItem(m_Composition, this, GetUndo(), m_UI);
            AddDisp(newItem);

            var list = new List<GraphicsEditorItem>();
            if (items != null) list.AddRange(items);
            list.Add(newItem);
            m_Items = list.ToArray();

            return newItem;
        }

        /// <summary>
        /// Does nothing while editor rendering is switched off globally; free items are composed as
        /// well.
        /// </summary>
        public override void Compose(GraphicsContext ctx)
        {
            if (!GraphicsCompositionRenderBase.RenderEditor)
            {
                return;
            }

            var items = m_Items;
            

            if (items != null)
            {
                for (int i = 0, lastIndex = items.Length - 1; i <= lastIndex; i++)
                {
                    items[i].Compose(ctx);
                }
            }
        }

        public override void Render(GraphicsContext ctx)
        {
            if (!GraphicsCompositionRenderBase.RenderEditor)
            {
                return;
            }

            var items = m_Items;
            if (items != null)
            {
                for (int i = 0, lastIndex = items.Length - 1; i <= lastIndex; i++)
                {
                    items[i].Render(ctx);
                }
            }

            // Signals a waiter only after the items are drawn; while RenderEditor is off, this
            // line is never reached.
            if (m_WaitForRender != null)
            {
                m_WaitForRender.Set();
                m_WaitForRender = null;
            }
        }

        /// <summary>
        /// Blocks for up to timeoutMs until the next Render and returns false on timeout; each call
        /// replaces the event of any earlier waiter.
        /// </summary>
        public bool WaitForRender(int timeoutMs)
        {
            var renderedEvent = new System.Threading.AutoResetEvent(false);
            m_WaitForRender = renderedEvent;
            return renderedEvent.WaitOne(timeoutMs);
        }
    }
}
