/*
 * Collects changes to one graphics object into a single undo step that spans the monitor's
 * lifetime: the constructor opens an undo group and Dispose commits it. In xml mode the whole
 * object is recorded once as a changed object. Otherwise the monitor subscribes to the object's
 * property changes and records each changed property with its previous value as it happens.
 * Dispose unsubscribes before committing, so later changes are not added to the group.
 */
using System;
using System.Runtime.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsEditorUndoMonitor : IDisposable
    {
        private GraphicsEditorUndo m_Undo;
        [AccessedThroughProperty("m_Object")]
        private GraphicsObject _m_Object;
        private bool disposedValue;

        public virtual GraphicsObject m_Object
        {
            get
            {
                return _m_Object;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Moves the change handler from the previous object to the new one, so at most one
                // object feeds this monitor. Setting null only unsubscribes.
                GraphicsProperties.PropertyChangedEventHandler handler = m_Object_PropertyChanged;
                GraphicsObject current = _m_Object;
                if (current != null)
                {
                    current.PropertyChanged -= handler;
                }

                _m_Object = value;
                current = _m_Object;
                if (current != null)
                {
                    current.PropertyChanged += handler;
                }
            }
        }

        public GraphicsEditorUndoMonitor(GraphicsEditorUndo u, string szDescription, GraphicsObject o, bool xml)
        {
            m_Undo = u;
            u.Begin(szDescription);
            if (xml)
            {
                u.Add(o, GraphicsEditorChangeType.ChangeObject);
            }
            else
            {
                m_Object = o;
            }
        }

        private void m_Object_PropertyChanged(object sender, GraphicsPropertyEventArgs e)
        {
            GraphicsProperty pProperty = null;
            // A change is recorded only when it has a non-empty source name and a property,
            // storing the value from before the change.
            string sourceName = e.GetSourceName(ref pProperty);
            GraphicsProperty property = e.GetProperty();
            if (!string.IsNullOrEmpty(sourceName) && property is object)
            {
                m_Undo.Add(m_Object, sourceName, RuntimeHelpers.GetObjectValue(property.PreviousValue));
            }
        }

        /// <summary>
        /// Only the first call unsubscribes and commits the undo group, so a repeated Dispose
        /// cannot commit twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                m_Object = null;
                m_Undo.Commit();
            }

            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
