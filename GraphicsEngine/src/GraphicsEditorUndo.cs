/*
 * Stores committed change sets and undoes them by applying each set into a second history, which
 * records the changes that reverse it. Begin opens a pending set, the Add overloads fill it (and
 * do nothing when no set is open), and Commit appends it when it has changes. Undo applies sets
 * into a redo history created on first use. Redo runs the same process from that history back into
 * this one, so each redone set is recorded here again. A new Begin discards the redo history,
 * while replays use BeginInternal, which keeps it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsEditorUndo
    {
        /// <summary>
        /// The set that is open between Begin and Commit, or null when none is open.
        /// </summary>
        private GraphicsEditorChangeSet m_Change;

        private List<GraphicsEditorChangeSet> m_UndoList;

        /// <summary>
        /// Created on the first Undo; it receives the sets that undoing produces, and Begin resets
        /// it to null.
        /// </summary>
        private GraphicsEditorUndo m_Redo;

        private GraphicsUserInterface m_UI;

        /// <summary>
        /// Counts sets committed into this history since the last Checkpoint; Undo never lowers it,
        /// and Redo raises it because redone sets are committed here.
        /// </summary>
        private int m_CheckpointCount;
        public GraphicsEditorChangeSet Pending
        {
            get
            {
                return m_Change;
            }
        }

        public int CheckpointCount
        {
            get
            {
                return m_CheckpointCount;
            }
        }

        public GraphicsEditorUndo(GraphicsUserInterface u)
        {
            m_UndoList = new List<GraphicsEditorChangeSet>();
            m_CheckpointCount = 0;
            m_UI = u;
        }

        public void Begin(string szDescription)
        {
            BeginInternal(szDescription, clearRedo: true);
        }

        protected void BeginInternal(string szDescription, bool clearRedo)
        {
            if (clearRedo)
            {
                m_Redo = null;
            }

            m_Change = new GraphicsEditorChangeSet(szDescription);
        }

        public void Add(GraphicsObject o, string p)
        {
            if (m_Change is object)
            {
                m_Change.Add(new GraphicsEditorChangeObject(o, p));
            }
        }

        public void Add(GraphicsObject o, string p, object value)
        {
            if (m_Change is object)
            {
                // GetObjectValue gives a boxed copy of a value type, so later changes to the
                // caller's boxed value do not alter the record.
                m_Change.Add(new GraphicsEditorChangeObject(o, p, RuntimeHelpers.GetObjectValue(value)));
            }
        }

        public void Add(GraphicsObject o, GraphicsEditorChangeType t)
        {
            if (m_Change is object)
            {
                m_Change.Add(new GraphicsEditorChangeObject(o, t, null));
            }
        }

        public void Add(GraphicsComposition c, string objectName, GraphicsEventItem et, int index, GraphicsEditorChangeStoryboardType st)
        {
            if (m_Change is object)
            {
                m_Change.Add(new GraphicsEditorChangeStoryboard(c, objectName, et, index, st));
            }
        }

        /// <summary>
        /// forceChange keeps a set that reports no change; the UI is notified whenever a set was
        /// open, even if the set is discarded.
        /// </summary>
        public void Commit(bool forceChange = false)
        {
            if (m_Change is object)
            {
                if (m_Change.HasChanged() || forceChange)
                {
                    m_UndoList.Add(m_Change);
                    // In a checked context, overflow throws instead of wrapping.
                    m_CheckpointCount = checked(m_CheckpointCount + 1);
                }

                m_Change = null;
                m_UI.OnUndoUpdated();
            }
        }

        public void Checkpoint()
        {
            m_CheckpointCount = 0;
        }

        public GraphicsEditorChangeSet[] GetItems()
        {
            return m_UndoList.ToArray();
        }

        public void Undo()
        {
            if (m_Redo is null)
            {
                m_Redo = new GraphicsEditorUndo(m_UI);
            }

            UndoInternal(m_Redo);
        }

        protected void UndoInternal(GraphicsEditorUndo r)
        {
            if (m_UndoList.Count > 0)
            {
                GraphicsEditorChangeSet s = m_UndoList[checked(m_UndoList.Count - 1)];
                UndoInternal(s, r);
            }
        }

        /// <summary>
        /// Undoes from the newest set back to s, inclusive. For example, with sets A, B, C and s =
        /// B, C and then B are applied into r and removed. A set that is not in the list changes
        /// nothing but still raises OnUndoApplied.
        /// </summary>
        protected void UndoInternal(GraphicsEditorChangeSet s, GraphicsEditorUndo r)
        {
            if (m_UndoList.Contains(s))
            {
                m_UI.BeginObjectsUpdating();
                try
                {
                    for (int index = checked(m_UndoList.Count - 1); index >= 0; index = checked(index + -1))
                    {
                        GraphicsEditorChangeSet graphicsEditorChangeSet = m_UndoList[index];
                        // clearRedo is false so that replaying into r does not wipe r's own redo
                        // history.
                        r.BeginInternal(graphicsEditorChangeSet.Description, clearRedo: false);
                        graphicsEditorChangeSet.Apply(r);
                        r.Commit();
                        m_UndoList.RemoveAt(index);
                        if (graphicsEditorChangeSet == s)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    m_UI.EndObjectsUpdating();
                }
            }

            m_UI.OnUndoApplied();
        }

        public void Undo(GraphicsEditorChangeSet s)
        {
            if (m_Redo is null)
            {
                m_Redo = new GraphicsEditorUndo(m_UI);
            }

            UndoInternal(s, m_Redo);
        }

        public void Redo()
        {
            if (m_Redo is object)
            {
                // The redo history undoes its newest set back into this history, which records it
                // again as an undoable step.
                m_Redo.UndoInternal(this);
            }
        }

        public void Redo(GraphicsEditorChangeSet s)
        {
            if (m_Redo is object)
            {
                m_Redo.UndoInternal(s, this);
            }
        }

        /// <summary>
        /// True only when a redo history exists and holds at least one set.
        /// </summary>
        public bool CanRedo()
        {
            if (m_Redo is object && m_Redo.CanUndo())
            {
                return true;
            }

            return false;
        }

        public bool CanUndo()
        {
            if (m_UndoList.Count > 0)
            {
                return true;
            }

            return false;
        }

        public GraphicsEditorUndo GetRedo()
        {
            return m_Redo;
        }
    }
}
