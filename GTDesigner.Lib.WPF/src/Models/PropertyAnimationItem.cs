/*
 * Holds one animated property of a graphics object, with a wrapper per keyframe animation and
 * observable name and selection state for binding. RaiseUpdate calls the internal Update delegate
 * with an integer flag, which UIKeyFrames instances use to decide what to recompute. Dispose frees
 * each child's animation, then Clear empties the list and drops the object.
 */
namespace GTDesigner.Lib.WPF.Models
{
    using System;
    using System.Collections.ObjectModel;

    public class PropertyAnimationItem : ObservableObject
    {

        internal delegate void UpdateEvent(PropertyAnimationItem item, int flag);

        private string m_ObjectName = null;

        internal UpdateEvent Update;
        public string ObjectName {
            get { return m_ObjectName; }
            internal set { this.Set(ref m_ObjectName, value); }
        }
        public string PropertyName { get; set; }

        public GraphicsEngine.GraphicsObject Object { get; internal set; }

        private string m_PropertyShowName;

        public string PropertyShowName
        {
            get { return m_PropertyShowName; }
            internal set { this.Set(ref m_PropertyShowName, value); }
        }

        private bool m_IsSelected = false;

        public bool IsSelected
        {
            get { return m_IsSelected; }
            internal set { this.Set(ref m_IsSelected, value); }
        }
        /// <summary>
        /// Dispose and Clear enumerate this without a null check, so it must be assigned first.
        /// </summary>
        public ObservableCollection<AnimationChidItem> Animations { get; internal set; }


        /// <summary>
        /// Does nothing when no subscriber is attached; each subscriber gets this item and the
        /// flag.
        /// </summary>
        internal void RaiseUpdate(int flag) => Update?.Invoke(this, flag);

        /// <summary>
        /// Children are disposed before Clear, because Clear nulls their Animation and then empties
        /// the list.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var i in Animations)
            {
                i.Dispose();
            }
            Clear();
        }

        public virtual void Clear()
        {
            foreach (var i in Animations)
            {
                i.Clear();
            }
            Animations.Clear();

            Object = null;
        }
    }

    public class AnimationChidItem : ObservableObject
    {

        public GraphicsEngine.GraphicsAnimation Animation { get; private set; }

        public AnimationChidItem(GraphicsEngine.GraphicsAnimation animation)
        {
            this.Animation = animation;
        }

        /// <summary>
        /// Clear runs afterwards, so the disposed animation is no longer reachable here.
        /// </summary>
        public virtual void Dispose()
        {
            if (Animation != null)
            {
                Animation.Dispose();
            }
            Clear();
        }

        public virtual void Clear()
        {
            Animation = null;
        }
    }
}
