/*
 * Shows the keyframe animations of a set of graphics objects as property rows on the left and as
 * keyframe tracks with a tick bar on the right, and records new keyframes when those objects
 * change. Bind groups each transition's animations by property into PropertyAnimationItem rows and
 * subscribes to change events on each object and its transform. While the timeline is not running,
 * a change to an accepted property adds a keyframe at the current Position and, after a short
 * delay, selects that property's row. Messenger notifications keep the timeline state and Position
 * in step with playback, and the two ScrollViewers mirror each other's vertical offset.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GraphicsEngine;
using GTDesigner.Lib.WPF.Helpers;
using GTDesigner.Lib.WPF.Models;
using GraphicsEngine.Messaging;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows.Media;
using System.Threading.Tasks;

namespace GTDesigner.Lib.WPF
{
    /// <summary>
    /// StoryboardTimeline.xaml 的交互逻辑
    /// </summary>
    public partial class StoryboardTimeline : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Private Fields //
        private IList<KeyFrameTransition> m_KeyFrameTransitions;
        /// <summary>
        /// Set on a left press in svRight only when the tick bar accepts hits and the point lies
        /// inside its usable area; the release handler moves the tick only while this is set.
        /// </summary>
        private bool m_IsSvRightMouseDown;
        /// <summary>
        /// Makes the first non-empty Bind place Position at 10, which is 1.0 in timeline units;
        /// later binds keep the current Position.
        /// </summary>
        private bool m_IsFirstLoaded;
        /// <summary>
        /// True while a delayed row selection is queued, so a burst of property changes schedules
        /// only one SetSinglePropertySelected call.
        /// </summary>
        private bool m_IsUpdating;
        /// <summary>
        /// Last state received from the messenger, or Holding after a pause; keyframes are recorded
        /// and Position follows playback depending on it.
        /// </summary>
        private GraphicsTimelineState m_TimelineState;
        /// <summary>
        /// 左边的ScrollViewer能否被右边的Scroll相应影响。
        /// </summary>
        private bool m_IsLeftCanScroll = true;
        /// <summary>
        /// Counterpart of m_IsLeftCanScroll: cleared while the left viewer drives the right one, so
        /// ScrollViewer_ScrollChanged does not push the offset back.
        /// </summary>
        private bool m_IsRightCanScroll = true;
        

        // Private Methods //

        private bool Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = "")
        {
            // Equal values return false without raising PropertyChanged, so assigning the same
            // Position again notifies no one.
            if (EqualityComparer<T>.Default.Equals(field, newValue)) return false;
            field = newValue;
            // The name comes from CallerMemberName, so when this is called from a property setter
            // it is that property's name.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        /// <summary>
        /// Playhead in tenths of a timeline unit: playback writes Math.Ceiling(timeline.Position *
        /// 10), and keyframes are added at Position / 10, so 13 stands for 1.3.
        /// </summary>
        public double Position
        {
            get => m_Position;
            set => Set(ref m_Position, value);
        }
        private double m_Position;

        /// <summary>
        /// True after Bind receives a non-empty list, and false after it receives null or an empty
        /// one.
        /// </summary>
        public bool IsKeyFrameAnimation
        {
            get => m_IsKeyFrameAnimation;
            private set => Set(ref m_IsKeyFrameAnimation, value);
        }
        private bool m_IsKeyFrameAnimation;

        /// <summary>
        /// Becomes true only through a row click made while Position is above zero; Init resets it
        /// to false.
        /// </summary>
        public bool IsAddKeyFrameEnabled
        {
            get => m_IsAddKeyFrameEnabled;
            private set => Set(ref m_IsAddKeyFrameEnabled, value);
        }
        private bool m_IsAddKeyFrameEnabled;

        /// <summary>
        /// Disposes every row and then runs Init, which also calls Clear on those same rows and
        /// empties the list passed to Bind.
        /// </summary>
        private void OnDispose()
        {
            foreach (var item in PropertyAnimations)
            {
                item.Dispose();
            }
            this.Init();
        }

        // Public Properties//
        public List<PropertyAnimationItem> PropertyAnimations { get; } = new List<PropertyAnimationItem>();

        public StoryboardTimeline()
        {
            InitializeComponent();

            // Both timeline messages carry the GraphicsTimeline whose State or Position the
            // handlers read; the pause handler ignores its arguments.
            Messenger.Default.Register<GraphicsTimeline>(this, GraphicsMessagerTokens.GraphicsTimelineStateChanged, OnTimelineStateChanged);
            Messenger.Default.Register<object[]>(this, GraphicsMessagerTokens.PauseAnimationToken, OnPauseAnimation);
            Messenger.Default.Register<GraphicsTimeline>(this, GraphicsMessagerTokens.GraphicsTimelinePositionChanged, OnTimelinePositionChanged);
        }

        /// <summary>
        /// Undoes what Bind set up: it detaches the change handler from each bound object and its
        /// transform, breaks the transform's Object link, clears both item sources and all rows,
        /// then empties the bound list and drops the reference.
        /// </summary>
        private void Init()
        {
            IsAddKeyFrameEnabled = false;
            if (m_KeyFrameTransitions != null)
            {
                GraphicsObject graphicsObject = null;
                foreach (var keyFrame in m_KeyFrameTransitions)
                {
                    graphicsObject = keyFrame.CurrentObject;
                    if (graphicsObject != null)
                    {
                        graphicsObject.PropertyChanged -= CurrentObject_PropertyChanged;
                        var graphicsTransform = graphicsObject.Transform;
                        if (graphicsTransform != null)
                        {
                            graphicsTransform.PropertyChanged -= CurrentObject_PropertyChanged;
                            graphicsTransform.Object = null;
                        }
                    }
                }
            }            
            icProperties.ItemsSource = null;
            icKeyFrames.ItemsSource = null;
            foreach (var item in this.PropertyAnimations)
            {
                item.Clear();
            }
            this.PropertyAnimations.Clear();
            // This is the caller's own list that was passed to Bind, not a copy, so the caller
            // sees it emptied.
            m_KeyFrameTransitions?.Clear();
            m_KeyFrameTransitions = null;
        }

        // Add KeyFrame Animation //
        private void CurrentObject_PropertyChanged(object sender, GraphicsPropertyEventArgs e)
        {
            // Handles changes from both an object and its transform; a transform sender is mapped
            // back to its object through the Object link set in Bind(KeyFrameTransition).
            GraphicsObject graphicsObject = null;
            var graphicsTransform = sender as GraphicsTransform;
            if (graphicsTransform != null)
            {
                graphicsObject = graphicsTransform.Object;
            }
            else
            {
                graphicsObject = sender as GraphicsObject;
            }
            var keyFrameTransitions = m_KeyFrameTransitions;
            if (graphicsObject == null || keyFrameTransitions == null) return;
            // Only objects that belong to a currently bound transition are handled, and a disposed
            // object or transition is ignored.
            var keyFrameTransition = keyFrameTransitions.FirstOrDefault(f => f.CurrentObject == graphicsObject);
            if (graphicsObject.IsDisposed || keyFrameTransition == null || keyFrameTransition.IsDisposed) return;
            var propertyName = e.Property.Name;
            // A rename only updates the displayed name on the first row for that object and never
            // records a keyframe.
            if (propertyName == "Name")
            {
                PropertyAnimations.FirstOrDefault(f => f.Object == graphicsObject).ObjectName = e.Property.Value?.ToString();
            }
            else if (m_TimelineState != GraphicsTimelineState.Running)
            {
                // Keyframes are recorded only while the timeline is not running and only for
                // property names LibHelper accepts.
                if (LibHelper.IsValidPropertyName(propertyName))
                {
                    var propertyAnimations = PropertyAnimations.Where(w => w.Object == graphicsObject).ToArray();
                    // The first change in a burst queues a selection 300 ms later using its own
                    // property name; changes that arrive before it runs still add keyframes but
                    // queue nothing.
                    if (!m_IsUpdating)
                    {
                        m_IsUpdating = true;
                        VlcContext.BeginInvoke(new Action(async () =>
                        {
                            await Task.Delay(300);
                            SetSinglePropertySelected(propertyAnimations, propertyName);
                            m_IsUpdating = false;
                        }));
                    }
                    VlcContext.Invoke(new Action(() =>
                    {
                        // The keyframe time is Position / 10, so Position 25 records at 2.5.
                        LibHelper.AddKeyFrames(propertyAnimations, keyFrameTransition, (float)(this.Position / 10d), propertyName);
                    }));
                }
            }
        }

        // Bind KeyFrameAnimation to control //
        public void Bind(IList<KeyFrameTransition> keyFrameTransitions)
        {
            // The same count and no old transition missing from the new list means the same set is
            // bound again, so the existing rows are kept.
            if (m_KeyFrameTransitions != null && keyFrameTransitions != null
                && m_KeyFrameTransitions.Count == keyFrameTransitions.Count
                && m_KeyFrameTransitions.Except(keyFrameTransitions).Count() == 0)
            {
                return;
            }

            // Init runs before the null check, so Bind(null) or an empty list also clears the
            // previous binding.
            this.Init();
            if (keyFrameTransitions == null || keyFrameTransitions.Count < 1)
            {
                this.IsKeyFrameAnimation = false;
                return;
            }

            this.PropertyAnimations.Clear();
            // The caller's list is kept rather than copied, and Init clears it on the next rebind.
            m_KeyFrameTransitions = keyFrameTransitions;
            foreach (var keyFrameTransition in keyFrameTransitions)
            {
                this.Bind(keyFrameTransition);
            }
            if (!this.m_IsFirstLoaded)
            {
                this.m_IsFirstLoaded = true;
                this.Position = 10;
            }
            this.IsKeyFrameAnimation = true;
            // Both lists group rows by their Object, so each graphics object gets its own group
            // header.
            this.icProperties.ItemsSource = PropertyAnimations;
            ICollectionView view1 = CollectionViewSource.GetDefaultView(this.icProperties.ItemsSource);
            view1.GroupDescriptions.Clear();
            view1.GroupDescriptions.Add(new PropertyGroupDescription("Object"));

            // A separate collection gives icKeyFrames its own default view; it is a snapshot, so
            // rows added to PropertyAnimations afterwards do not appear in it until the next Bind.
            this.icKeyFrames.ItemsSource = new ObservableCollection<PropertyAnimationItem>(this.PropertyAnimations);
            ICollectionView view2 = CollectionViewSource.GetDefaultView(this.icKeyFrames.ItemsSource);
            view2.GroupDescriptions.Clear();
            view2.GroupDescriptions.Add(new PropertyGroupDescription("Object"));
        }

        /// <summary>
        /// Builds the rows for one transition and subscribes to its object; the public Bind calls
        /// it once for each transition.
        /// </summary>
        private void Bind(KeyFrameTransition keyFrameTransition)
        {
            // An InitProperties list shorter than ValidPropertyNames is rebuilt with one property
            // per valid name, while a null list is left alone.
            if (keyFrameTransition.InitProperties != null && keyFrameTransition.InitProperties.Count < LibHelper.ValidPropertyNames.Length)
            {
                keyFrameTransition.InitProperties.Clear();
                foreach (var validPropertyName in LibHelper.ValidPropertyNames)
                {
                    keyFrameTransition.InitProperties.Add(keyFrameTransition.CreateAnimationProperty(LibHelper.GetPropertyName(validPropertyName)));
                }
            }
            var properties = keyFrameTransition.Children;
            var graphicsObject = keyFrameTransition.CurrentObject;
            if (properties == null || graphicsObject == null || graphicsObject.IsDisposed) return;
            // Removing the handler before adding it keeps exactly one subscription when the same
            // object is bound again.
            graphicsObject.PropertyChanged -= CurrentObject_PropertyChanged;
            graphicsObject.PropertyChanged += CurrentObject_PropertyChanged;
            var graphicsTransform = graphicsObject.Transform;
            if (graphicsTransform != null)
            {
                // The transform is given its owner so change events raised by the transform can be
                // traced back to the object.
                graphicsTransform.Object = graphicsObject;
                graphicsTransform.PropertyChanged -= CurrentObject_PropertyChanged;
                graphicsTransform.PropertyChanged += CurrentObject_PropertyChanged;
            }
            // Animations are grouped by their Property string, skipping children that are not
            // GraphicsAnimation and repeats of the same instance; three animations on X, X and Y
            // give an X group of two and a Y group of one.
            Dictionary<string, List<GraphicsAnimation>> propertyDict = new Dictionary<string, List<GraphicsAnimation>>();
            List<GraphicsAnimation> animations = null;
            for (int i = 0; i < properties.Count; i++)
            {
                var animation = properties[i] as GraphicsAnimation;
                if (animation == null) continue;
                if (propertyDict.TryGetValue(animation.Property, out animations))
                {
                    if (!animations.Contains(animation))
                    {
                        animations.Add(animation);
                    }
                }
                else
                {
                    animations = new List<GraphicsAnimation> { animation };
                    propertyDict.Add(animation.Property, animations);
                }
            }
            List<PropertyAnimationItem> relatedPropertyAnimationItems = new List<PropertyAnimationItem>(propertyDict.Count);
            PropertyAnimationItem propertyAnimationItem = null;
            foreach (var propertyKeyFrames in propertyDict)
            {
                propertyAnimationItem = new PropertyAnimationItem();
                propertyAnimationItem.Object = graphicsObject;
                propertyAnimationItem.ObjectName = graphicsObject.Name;
                // Only the part after the last dot is kept as the row's property name.
                propertyAnimationItem.PropertyName = GetSubPropertyName(propertyKeyFrames.Key);
                propertyAnimationItem.PropertyShowName = LibHelper.GetPropertyShowName(propertyAnimationItem.PropertyName);
                propertyAnimationItem.Animations = new ObservableCollection<AnimationChidItem>(propertyKeyFrames.Value.Select(s => new AnimationChidItem(s)));
                relatedPropertyAnimationItems.Add(propertyAnimationItem);
                PropertyAnimations.Add(propertyAnimationItem);
            }
            var count = relatedPropertyAnimationItems.Count;
            //保证舞台必然会有如下动画属性。
            if (keyFrameTransition.Children.Count < 1)
            {
                LibHelper.Init(relatedPropertyAnimationItems, keyFrameTransition);
            }
            // count was taken before LibHelper.Init, so it is zero exactly when no rows came from
            // existing animations; whatever Init put in the list is then added to
            // PropertyAnimations.
            if (count == 0)
            {
                foreach (var item in relatedPropertyAnimationItems)
                {
                    PropertyAnimations.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the text after the last dot, so "A.B.C" gives "C", and a name with no dot comes
        /// back unchanged.
        /// </summary>
        public string GetSubPropertyName(string propertyName)
        {
            if (propertyName.Contains("."))
            {
                var parts = propertyName.Split('.');
                return parts[parts.Length - 1];
            }
            return propertyName;
        }
        
        /// <summary>
        /// Position follows playback only while running, converted to tenths and rounded up, so
        /// 1.23 becomes Math.Ceiling(12.3) = 13.
        /// </summary>
        private void OnTimelinePositionChanged(GraphicsTimeline timeline)
        {
            if (m_TimelineState != GraphicsTimelineState.Running) return;
            this.Position = (int)Math.Ceiling(timeline.Position * 10);
        }

        /// <summary>
        /// The state is stored at once; the tick bar's hit testing is then switched through
        /// VlcContext.BeginInvoke, off while running and on otherwise.
        /// </summary>
        private void OnTimelineStateChanged(GraphicsTimeline timeline)
        {
            m_TimelineState = timeline.State;
            VlcContext.BeginInvoke(new Action(() =>
            {
                this.tickBar.IsHitTestVisible = this.m_TimelineState != GraphicsTimelineState.Running;
            }));
        }

        /// <summary>
        /// A pause message always sets Holding, whatever its arguments, which turns hit testing on
        /// the tick bar back on.
        /// </summary>
        private void OnPauseAnimation(object[] args)
        {
            m_TimelineState = GraphicsTimelineState.Holding;
            VlcContext.BeginInvoke(new Action(() =>
            {
                this.tickBar.IsHitTestVisible = this.m_TimelineState != GraphicsTimelineState.Running;
            }));
        }

        /// <summary>
        /// Copies svRight's vertical offset to svLeft; m_IsLeftCanScroll is cleared around the
        /// call, so SvLeft_ScrollChanged returns at once if it is raised during it.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!m_IsRightCanScroll)
            {
                return;
            }
            var sv = sender as ScrollViewer;
            m_IsLeftCanScroll = false;
            this.svLeft.ScrollToVerticalOffset(sv.VerticalOffset);
            m_IsLeftCanScroll = true;
        }

        /// <summary>
        /// Same mirroring as ScrollViewer_ScrollChanged, in the other direction.
        /// </summary>
        private void SvLeft_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!m_IsLeftCanScroll)
            {
                return;
            }
            var sv = sender as ScrollViewer;
            m_IsRightCanScroll = false;
            this.svRight.ScrollToVerticalOffset(sv.VerticalOffset);
            m_IsRightCanScroll = true;
        }
               
        private PropertyAnimationItem[] GetSelectedPropertyAnimationItems()
        {
            return PropertyAnimations.Where(f => f.IsSelected).ToArray();
        }

        /// <summary>
        /// Makes the clicked row, taken from the sender's Tag, the only selected one; marking the
        /// event handled stops it from bubbling further.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var item = (sender as FrameworkElement).Tag as PropertyAnimationItem;
            if (item == null) return;
            foreach (var p in this.PropertyAnimations)
            {
                if (p != item)
                {
                    p.IsSelected = false;
                }
            }
            item.IsSelected = true;
            // A row is always selected at this point, so the result depends only on Position being
            // above zero.
            this.IsAddKeyFrameEnabled = this.Position > 0 && PropertyAnimations.Any(a => a.IsSelected);
        }

        /// <summary>
        /// 设置当前关联属性的唯一时间轴
        /// </summary>
        /// <param name="propertyAnimationItems"></param>
        /// <param name="propertyName"></param>
        private void SetSinglePropertySelected(IEnumerable<PropertyAnimationItem> propertyAnimationItems, string propertyName)
        {
            // Finds the changed property's row among the object's rows, then makes it the only
            // selected row in the whole list.
            var propertyAnimationItem = propertyAnimationItems.FirstOrDefault(f => f.PropertyName == propertyName);
            if (propertyAnimationItem != null)
            {
                var index = -1;
                PropertyAnimationItem item = null;
                for (int i = 0; i < this.PropertyAnimations.Count; i++)
                {
                    item = this.PropertyAnimations[i];
                    if (item != propertyAnimationItem)
                    {
                        item.IsSelected = false;
                    }
                    else
                    {
                        index = i;
                        this.PropertyAnimations[i].IsSelected = true;
                    }
                }
                // The offset uses integer arithmetic: index / count * count rounds index down to a
                // multiple of count, one is added, and the result is scaled by the row height plus
                // one; index 7 with count 3 gives 2 * 3 + 1 = 7 rows.
                var count = propertyAnimationItems.Count();
                if (index < 0 || count < 1) return;
                double currentOffset = (index / count * count + 1) * (LibHelper.UIPropertyItemHeight + 1);
                Thickness thickness = this.svLeft.Padding;
                // svLeft scrolls only when the offset lies above the current view or beyond the
                // current offset plus the scrollable height less the vertical padding, and then it
                // moves half a row past that point.
                if (currentOffset < this.svLeft.VerticalOffset)
                {
                    this.svLeft.ScrollToVerticalOffset(currentOffset - LibHelper.UIPropertyItemHeight / 2);
                }
                else if(currentOffset > this.svLeft.VerticalOffset + this.svLeft.ScrollableHeight - thickness.Top - thickness.Bottom)
                {
                    this.svLeft.ScrollToVerticalOffset(currentOffset + LibHelper.UIPropertyItemHeight / 2);
                }                
            }
        }

        /// <summary>
        /// Moves the tick only for a press that started inside the area and a release that is not
        /// past the tick bar's right or bottom margin.
        /// </summary>
        private void SvRight_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!m_IsSvRightMouseDown)
            {
                return;
            }
            Point pt = e.GetPosition(sender as UIElement);
            Thickness thickness = this.tickBar.Margin;
            if (pt.X > this.svRight.ActualWidth - thickness.Right
                || pt.Y > this.svRight.ActualHeight - thickness.Bottom)
            {
                return;
            }
            this.tickBar.SetValueFromMousePoint(pt);
        }
        
        /// <summary>
        /// A press counts only when the tick bar accepts hits and the point lies within svRight,
        /// less the tick bar's right and bottom margins.
        /// </summary>
        private void SvRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(sender as UIElement);
            Thickness thickness = this.tickBar.Margin;
            if (this.tickBar.IsHitTestVisible && (pt.X >= 0 && pt.Y >= 0) 
                && pt.X <= this.svRight.ActualWidth - thickness.Right && pt.Y <= this.svRight.ActualHeight - thickness.Bottom)
            {
                m_IsSvRightMouseDown = true;
            }
            else
            {
                m_IsSvRightMouseDown = false;
            }
        }

        /// <summary>
        /// With Ctrl held the wheel scrolls sideways: a Delta of 120 lowers the horizontal offset
        /// by 120, and marking the event handled stops the normal vertical scroll.
        /// </summary>
        private void SvRight_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //Horizontal Scroll
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
                this.svRight.ScrollToHorizontalOffset(this.svRight.HorizontalOffset - e.Delta);
            }
        }
    }
}
