/*
 * Draws a timeline bar over the keyframes of one property, when DataContext is a
 * PropertyAnimationItem, or of every item in ItemsSource, and lets the user drag its ends to
 * rescale keyframe times or its middle to shift them. Loaded picks the mode, subscribes to Update
 * and Animations changes, computes the time span and finds the enclosing ScrollViewer; Unloaded
 * undoes this. Mouse down picks a drag mode and captures the mouse, moves edit a preview
 * rectangle, and release writes new StartPosition and StopPosition values into the
 * GraphicsAnimation objects and raises Update so other instances recompute.
 */
namespace GTDesigner.Lib.WPF
{
    using GraphicsEngine;
    using GTDesigner.Lib.WPF.Helpers;
    using GTDesigner.Lib.WPF.Models;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Renders itself in OnRender rather than through a template, painting only the horizontal
    /// slice visible in its ScrollViewer.
    /// </summary>
    public class UIKeyFrames : FrameworkElement
    {
        /// <summary>
        /// Shared fill for the 6-pixel resize handles at both bar ends and for the keyframe
        /// diamonds.
        /// </summary>
        private static readonly Brush m_ResizePointBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ACFFFFFF"));

        /// <summary>
        /// Outline pen for the keyframe diamond geometry.
        /// </summary>
        private static readonly Pen m_StrokePen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF515152")), 1f);

        /// <summary>
        /// Found on Loaded and cleared on Unloaded; while it is null most handlers and OnRender
        /// return early.
        /// </summary>
        private ScrollViewer m_ScrollViewer;

        #region 界面成员定义

        /// <summary>
        /// Fills the visible slice behind the bar.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(UIKeyFrames));

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Fill of the whole bar rectangle; the handles are drawn over its two ends.
        /// </summary>
        public static readonly DependencyProperty BarFillProperty =
    DependencyProperty.Register("BarFill", typeof(Brush), typeof(UIKeyFrames));

        public Brush BarFill
        {
            get { return (Brush)GetValue(BarFillProperty); }
            set { SetValue(BarFillProperty, value); }
        }

        public static readonly DependencyProperty PointFillProperty =
DependencyProperty.Register("PointFill", typeof(Brush), typeof(UIKeyFrames));

        public Brush PointFill
        {
            get { return (Brush)GetValue(PointFillProperty); }
            set { SetValue(PointFillProperty, value); }
        }
        #endregion

        /// <summary>
        /// True while a drag is in progress; mouse down sets at most one of these flags and mouse
        /// up clears them all.
        /// </summary>
        public bool IsUpdating { get { return m_IsResize_1 || m_IsResize_2 || m_IsBarMove || m_IsPointMove; } }

        /// <summary>
        /// Set when DataContext is a single PropertyAnimationItem (property mode); when null the
        /// control works in object mode from m_ItemsSource.
        /// </summary>
        private PropertyAnimationItem m_PropertyAnimationItem;

        private IEnumerable<PropertyAnimationItem> m_ItemsSource = null;

        private bool m_IsPropertyBar = false;

        private bool m_IsCanScrollable = true;

        private bool m_IsCanDrag = false;

        /// <summary>
        /// Start of the keyframe time span, in the animations' StopPosition units; m_EndSec is its
        /// end. OnRender draws no bar unless the end is greater than the start.
        /// </summary>
        private float m_BeginSec = 0f;

        private float m_EndSec = 0f;

        /// <summary>
        /// m_BarRect is the committed bar in pixels; m_BarRect_Updating is the preview edited
        /// during a drag and copied back when the drag completes.
        /// </summary>
        private Rect m_BarRect;
        private Rect m_BarRect_Updating;
        private bool m_IsResize_1 = false;
        private bool m_IsResize_2 = false;
        private bool m_IsBarMove = false;
        private bool m_IsPointMove = false;

        /// <summary>
        /// Pointer position the current bar move is measured from; OnBarMove advances it after each
        /// accepted step.
        /// </summary>
        private Point m_DownPoint;

        /// <summary>
        /// In object mode the value must be a ReadOnlyCollection&lt;object&gt; of
        /// PropertyAnimationItem, because OnUIKeyFrames_Loaded casts it that way.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
    DependencyProperty.Register("ItemsSource", typeof(object), typeof(UIKeyFrames));

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// One StreamGeometry reused by every render for the keyframe diamonds; DrawFramePoints
        /// clears and refills it.
        /// </summary>
        private StreamGeometry m_Geometry;
        /// <summary>
        /// Aliased edge mode turns off anti-aliasing for this element's drawing, and ClipToBounds
        /// keeps the bar inside it. Setup that needs the visual tree and DataContext waits for
        /// Loaded.
        /// </summary>
        public UIKeyFrames()
        {
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            this.ClipToBounds = true;
            m_Geometry = new StreamGeometry();
            this.Loaded += OnUIKeyFrames_Loaded;
        }

        /// <summary>
        /// Pads the pixel span by 6 on each side to hold the resize handles and insets 4 at top and
        /// bottom. Example: if the times map to x 100 and 300, the rect is X 94, width 212, height
        /// Height minus 8. Returns an empty Rect before Loaded.
        /// </summary>
        private Rect GetBarRect()
        {
            if (m_ScrollViewer == null)
            {
                return new Rect();
            }

            var left = LibHelper.Value2PointX(m_BeginSec) - 6;
            var right = LibHelper.Value2PointX(m_EndSec) + 6;
            return new Rect(left, 4, right - left, this.Height - 8);
        }

        /// <summary>
        /// Returns {min, max} of the StopPosition of the first and last keyframe. It returns {0, 0}
        /// when there are fewer than two keyframes, the first animation is null or disposed or the
        /// last one is null, which OnRender treats as an empty span and draws no bar.
        /// </summary>
        private float[] GetRegionSecs(PropertyAnimationItem item)
        {
            var tempAnimations = item.Animations;
            if (tempAnimations == null || tempAnimations.Count < 2)
            {
                return new float[2];
            }

            var firstAnimation = tempAnimations.First().Animation;
            if (firstAnimation == null || firstAnimation.IsDisposed)
            {
                return new float[2];
            }
            var beginSec = firstAnimation.StopPosition;
            var validLast = tempAnimations[tempAnimations.Count - 1];
            if (validLast.Animation == null)
            {
                return new float[2];
            }
            var endSec = validLast.Animation.StopPosition;
            // Only the first and last entries are read, so middle keyframes outside them do not
            // widen the span; Min and Max keep the pair ordered if the last is earlier than the
            // first.
            return new[] { Math.Min(beginSec, endSec), Math.Max(beginSec, endSec) };
        }

        /// <summary>
        /// Visible width: the ScrollViewer width less 10 when there is no vertical scroll range,
        /// never negative; before a ScrollViewer is found, this element's ActualWidth.
        /// </summary>
        private double GetViewWidth()
        {
            if (m_ScrollViewer == null)
            {
                return ActualWidth;
            }

            if (m_ScrollViewer.ScrollableHeight <= 0)
            {
                return Math.Max(0, m_ScrollViewer.ActualWidth - 10);
            }
            return Math.Max(0, m_ScrollViewer.ActualWidth);
        }

        /// <summary>
        /// Reverses every subscription made on Loaded and re-arms the Loaded handler, so a later
        /// reload reads DataContext and ItemsSource again.
        /// </summary>
        private void UIKeyFrames_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= UIKeyFrames_Unloaded;
            this.Loaded -= OnUIKeyFrames_Loaded;
            this.Loaded += OnUIKeyFrames_Loaded;
            if (m_ScrollViewer != null)
            {
                m_ScrollViewer.ScrollChanged -= M_ScrollViewer_ScrollChanged;
            }
            m_ScrollViewer = null;
            if (m_PropertyAnimationItem != null)
            {
                m_PropertyAnimationItem.Update -= OnUpdate;
                m_PropertyAnimationItem = null;
            }
            if (m_ItemsSource != null)
            {
                foreach (var item in m_ItemsSource)
                {
                    item.Animations.CollectionChanged -= Animations_CollectionChanged;
                    item.Update -= OnUpdate;
                }
                m_ItemsSource = null;
            }
        }

        private void OnUIKeyFrames_Loaded(object sender, RoutedEventArgs e)
        {
            // Each handler removes itself and arms the other, so Loaded and Unloaded alternate
            // with one subscription each.
            this.Loaded -= OnUIKeyFrames_Loaded;
            this.Unloaded -= UIKeyFrames_Unloaded;
            this.Unloaded += UIKeyFrames_Unloaded;
            
            
            m_PropertyAnimationItem =  this.DataContext as PropertyAnimationItem;
            
            if (m_PropertyAnimationItem == null)
            {
                m_IsPropertyBar = false;

                // If ItemsSource is not a ReadOnlyCollection<object>, the as-cast yields null and
                // Cast throws; an element that is not a PropertyAnimationItem also throws.
                m_ItemsSource = (ItemsSource as ReadOnlyCollection<object>).Cast<PropertyAnimationItem>().ToArray();
                
                var secRegion = new float[2];
                m_BeginSec = 0f;
                m_EndSec = 0f;
                foreach (var item in m_ItemsSource)
                {
                    secRegion = GetRegionSecs(item);
                    // Removing before adding keeps a single subscription per item if Loaded runs
                    // again for the same items.
                    item.Animations.CollectionChanged -= Animations_CollectionChanged;
                    item.Animations.CollectionChanged += Animations_CollectionChanged;
                    item.Update -= OnUpdate;
                    item.Update += OnUpdate;
                    // The span starts from {0, 0}, so it always includes 0.
                    m_BeginSec = Math.Min(m_BeginSec, secRegion[0]);
                    m_EndSec = Math.Max(m_EndSec, secRegion[1]);
                }
            }
            else
            {
                m_IsPropertyBar = true;

                m_PropertyAnimationItem.Animations.CollectionChanged -= Animations_CollectionChanged;
                m_PropertyAnimationItem.Animations.CollectionChanged += Animations_CollectionChanged;
                m_PropertyAnimationItem.Update -= OnUpdate;
                m_PropertyAnimationItem.Update += OnUpdate;
                var secRegion = GetRegionSecs(m_PropertyAnimationItem);
                m_BeginSec = secRegion[0];
                m_EndSec = secRegion[1];

            }

            // Walks up until a ScrollViewer is found and has no other stop condition, so this
            // element must be placed inside one.
            var tempParent = VisualTreeHelper.GetParent(this);
            while (!(tempParent is ScrollViewer))
            {
                tempParent = VisualTreeHelper.GetParent(tempParent);
            }
            m_ScrollViewer = tempParent as ScrollViewer;
            if (m_ScrollViewer != null)
            {
                m_ScrollViewer.ScrollChanged -= M_ScrollViewer_ScrollChanged;
                m_ScrollViewer.ScrollChanged += M_ScrollViewer_ScrollChanged;
            }

            // GetBarRect needs m_ScrollViewer, so the rect is computed only after the walk.
            m_BarRect = GetBarRect();

            InvalidateVisual();
        }

        #region 数据对象逻辑

        /// <summary>
        /// Flag 0 recomputes the span from all items and only object-mode instances act on it; any
        /// other flag recomputes from m_PropertyAnimationItem, not from the item argument, and only
        /// property-mode instances act on it. A property-mode drag raising 0 therefore refreshes an
        /// object bar that shares the item, and an object-mode drag raising 1 on each item
        /// refreshes each property bar.
        /// </summary>
        private void OnUpdate(PropertyAnimationItem item, int flag)
        {
            if (flag == 0)
            {
                if (m_ItemsSource == null)
                {
                    return;
                }
                //时间重算【取消取短取长逻辑 以最小帧最大帧时间】
                var secRegion = new float[2];
                // Reset to {0, 0} before folding, so the span always includes 0 and can shrink
                // after keyframes move.
                m_BeginSec = secRegion[0];
                m_EndSec = secRegion[1];
                foreach (var i in m_ItemsSource)
                {
                    secRegion = GetRegionSecs(i);
                    m_BeginSec = Math.Min(m_BeginSec, secRegion[0]);
                    m_EndSec = Math.Max(m_EndSec, secRegion[1]);
                }

                //开始重画
                m_BarRect = GetBarRect();
                InvalidateVisual();
            }
            else
            {
                //特性属性帧时间
                if (m_PropertyAnimationItem == null)
                {
                    return;
                }
                var secRegion = GetRegionSecs(m_PropertyAnimationItem);
                m_BeginSec = secRegion[0];
                m_EndSec = secRegion[1];

                //开始重画
                m_BarRect = GetBarRect();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Runs when any subscribed Animations list adds, removes or replaces entries; ignored
        /// before Loaded.
        /// </summary>
        private void Animations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_ScrollViewer == null)
            {
                return;
            }
            //时间重算
            float[] secRegion = null;

            if (m_ItemsSource != null)
            {
                //时间重算【取消取短取长逻辑 以最小帧最大帧时间】
                foreach (var i in m_ItemsSource)
                {
                    // Unlike OnUpdate, the span is not reset first, so here it is only widened
                    // from its current values.
                    secRegion = GetRegionSecs(i);
                    m_BeginSec = Math.Min(m_BeginSec, secRegion[0]);
                    m_EndSec = Math.Max(m_EndSec, secRegion[1]);
                }

                m_BarRect = GetBarRect();
                InvalidateVisual();
            }
            else if (m_PropertyAnimationItem != null)
            {
                secRegion = GetRegionSecs(m_PropertyAnimationItem);
                m_BeginSec = secRegion[0];
                m_EndSec = secRegion[1];

                m_BarRect = GetBarRect();
                InvalidateVisual();
            }
        }

        #endregion

        #region 置顶交互逻辑

        /// <summary>
        /// When idle, the cursor shows SizeWE over the 6-pixel handles and SizeAll over the rest of
        /// the bar; during a drag the pointer goes to the handler of the active mode.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_ScrollViewer == null)
            {
                return;
            }

            var tempBarRect = m_BarRect;
            var tempPoint = e.GetPosition(this);

            if (!IsUpdating)
            {
                if (tempPoint.Y >= tempBarRect.Top
                    && tempPoint.Y <= tempBarRect.Bottom
                    && tempPoint.X >= tempBarRect.Left
                    && tempPoint.X <= tempBarRect.Left + 6)
                {
                    this.Cursor = Cursors.SizeWE;
                }
                else if (tempPoint.Y >= tempBarRect.Top
                && tempPoint.Y <= tempBarRect.Bottom
                && tempPoint.X >= tempBarRect.Right - 6
                && tempPoint.X <= tempBarRect.Right)
                {
                    this.Cursor = Cursors.SizeWE;
                }
                else if (tempBarRect.Contains(tempPoint))
                {
                    this.Cursor = Cursors.SizeAll;
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                if (m_IsResize_1 || m_IsResize_2)
                {
                    OnResizeBar(ref tempPoint);
                }
                else if (m_IsBarMove)
                {
                    OnBarMove(ref tempPoint);
                }
                else if (m_IsPointMove)
                {
                    OnPointMove(ref tempPoint);
                }
            }
        }

        /// <summary>
        /// Converts the pointer x to a time value, divides it by 10, maps it back to pixels and
        /// offsets by the 6-pixel handle. Width is floored at 12, the two handles; for the left
        /// handle X still follows the pointer, so moving past the right edge pushes the right edge
        /// along.
        /// </summary>
        private void OnResizeBar(ref Point point)
        {
            var tempLeft = m_BarRect_Updating.Left;
            var tempRight = m_BarRect_Updating.Right;
            if (m_IsResize_1)
            {
                //任意缩放
                tempLeft = LibHelper.Value2PointX((float)LibHelper.PointX2Value(point.X) / 10) - 6;
                m_BarRect_Updating.X = tempLeft;
                m_BarRect_Updating.Width = Math.Max(12, tempRight - tempLeft);
            }
            else if (m_IsResize_2)
            {
                //任意缩放
                tempRight = LibHelper.Value2PointX((float)LibHelper.PointX2Value(point.X) / 10) + 6;
                // The right handle changes only Width; X stays where it was.
                m_BarRect_Updating.Width = Math.Max(12, tempRight - tempLeft);
            }

            this.InvalidateVisual();
        }

        /// <summary>
        /// Moves the preview in steps: offsets under 10 pixels from m_DownPoint are ignored, and
        /// the new left edge snaps to 6 plus a multiple of 10. Example: X 50 and offset -23 give
        /// 27, snapped to (21 / 10) * 10 + 6 = 26, and m_DownPoint.X shifts by -1 so the next
        /// offset is measured from the snapped bar.
        /// </summary>
        private void OnBarMove(ref Point point)
        {
            int offset = (int)(point.X - m_DownPoint.X);
            //抖动
            if (offset > -10 && offset < 10)
            {
                return;
            }

            //数据对齐 取得最近的分钟/秒对齐
            m_DownPoint = point;
            var tempPointX = m_BarRect_Updating.Left;
            // The left edge never goes below 6; a leftward move at that limit is dropped, although
            // m_DownPoint has already advanced.
            if (offset < 0 && tempPointX <= 6)
            {
                return;
            }

            var tempLeft = Math.Max(6, m_BarRect_Updating.X + offset);
            
            var snappedLeft = ((int)(tempLeft - 6) / 10) * 10 + 6;

            m_DownPoint.X = m_DownPoint.X + (snappedLeft - tempLeft);
            m_BarRect_Updating.X = snappedLeft;

            this.InvalidateVisual();
        }

        private void OnPointMove(ref Point point)
        {

        }

        /// <summary>
        /// The event is marked handled only when a drag changed the preview, so a plain click still
        /// reaches other handlers. Capture is released, the finished drag is applied, then all drag
        /// flags are cleared and the control redraws if one was set.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (
                ((m_IsBarMove || m_IsResize_1 || m_IsResize_2) && m_BarRect_Updating != m_BarRect))
            {
                e.Handled = true;
            }
            base.OnMouseLeftButtonUp(e);
            this.ReleaseMouseCapture();
            if (m_IsResize_1 || m_IsResize_2)
            {
                OnResizeCompleted();
            }
            else if (m_IsBarMove)
            {
                OnBarMoveCompleted();
            }
            else if (m_IsPointMove)
            {
                OnPointMoveCompleted();
            }

            var bolRefresh = IsUpdating;
            m_IsResize_1 = m_IsResize_2 = m_IsPointMove = m_IsBarMove = false;

            if (bolRefresh)
            {
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// The ratio is new inner width over old, handles excluded. Example: old width 212 and new
        /// 112 give (112 - 12) / (212 - 12) = 0.5. An old inner width of 0 gives ratio 0, which
        /// puts middle keyframes on the new left time.
        /// </summary>
        private void OnResizeCompleted()
        {
            var tempOldRect = m_BarRect;
            float tempRatio = 0f;
            var tempWidth = tempOldRect.Width - 12d;
            if (tempWidth <= 0)
            {
                tempRatio = 0f;
            }
            else
            {
                //按比例更改帧的时间
                tempRatio = (float)((m_BarRect_Updating.Width - 12) / tempWidth);
            }
            //开始应用
            var tempPropertyAnimationItem = m_PropertyAnimationItem;
            if (tempPropertyAnimationItem != null)
            {
                ResizePropertyAnimation(tempPropertyAnimationItem, tempRatio, ref m_BarRect_Updating);
                m_BarRect = m_BarRect_Updating;
                // Property mode raises flag 0 and object mode raises 1 per item, so OnUpdate acts
                // in instances of the other mode; this instance takes the preview as its committed
                // rect.
                tempPropertyAnimationItem.RaiseUpdate(0);
            }
            else if (m_ItemsSource != null)
            {
                foreach (var i in m_ItemsSource)
                {
                    ResizePropertyAnimation(i, tempRatio, ref m_BarRect_Updating);
                    i.RaiseUpdate(1);
                }

                m_BarRect = m_BarRect_Updating;
            }
        }

        /// <summary>
        /// The first keyframe is pinned to the new left time and the last to the new right time.
        /// Each middle keyframe's StopPosition offset from the old bar start is multiplied by the
        /// ratio and added to the new left time, and every StartPosition
        /// is chained to the previous keyframe's StopPosition so the segments stay contiguous. If a
        /// keyframe before a non-first keyframe has a null Animation, the chaining throws.
        /// </summary>
        private void ResizePropertyAnimation(PropertyAnimationItem propertyAnimationItem, float ratio, ref Rect newRect)
        {
            // index counts every entry, null ones included, so first and last mean list positions.
            // Middle example: old left time 2, keyframe stop 3, ratio 0.5 and new left 4 give 4 +
            // (3 - 2) * 0.5 = 4.5.
            var tempMax = propertyAnimationItem.Animations.Count - 1;
            int index = 0;
            
            // The pixel edges are moved inward by the handle width and converted to time values,
            // divided by 10 as in OnResizeBar.
            var tempNewRectLeft = (float)LibHelper.PointX2Value(newRect.Left + 6) / 10f;
            var tempNewRectRight = (float)LibHelper.PointX2Value(newRect.Right - 6) / 10f;
            var tempOldRectLeft = (float)LibHelper.PointX2Value(m_BarRect.Left + 6) / 10f;

            foreach (var e in propertyAnimationItem.Animations)
            {
                if (e.Animation != null)
                {
                    if (index == 0)
                    {
                        e.Animation.StopPosition = e.Animation.StartPosition = tempNewRectLeft;
                    }
                    else if (index == tempMax)
                    {
                        e.Animation.StartPosition = propertyAnimationItem.Animations[index - 1].Animation.StopPosition;
                        e.Animation.StopPosition = tempNewRectRight;
                    }
                    else
                    {
                        e.Animation.StartPosition = propertyAnimationItem.Animations[index - 1].Animation.StopPosition;
                        // Uses this keyframe's old StopPosition before overwriting it; the
                        // StartPosition above came from the previous keyframe's already updated
                        // stop.
                        e.Animation.StopPosition = tempNewRectLeft + (e.Animation.StopPosition - tempOldRectLeft) * ratio;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// The bar's pixel shift is divided by 100 to get the time offset, so a 50-pixel move gives
        /// 0.5; zero movement writes nothing. The span fields are shifted here directly and the
        /// preview becomes the committed rect.
        /// </summary>
        private void OnBarMoveCompleted()
        {
            var offsetX = (float)(m_BarRect_Updating.X - m_BarRect.X) / 100;
            if (offsetX == 0)
            {
                return;
            }

            var tempPropertyAnimationItem = m_PropertyAnimationItem;
            if (tempPropertyAnimationItem != null)
            {
                //开始应用
                OffsetPropertyAnimation(tempPropertyAnimationItem, offsetX);
                tempPropertyAnimationItem.RaiseUpdate(0);
            }
            else if (m_ItemsSource != null)
            {
                //开始应用
                foreach (var i in m_ItemsSource)
                {
                    OffsetPropertyAnimation(i, offsetX);
                    i.RaiseUpdate(1);
                }
            }
            m_BeginSec = m_BeginSec + offsetX;
            m_EndSec = m_EndSec + offsetX;
            m_BarRect = m_BarRect_Updating;


        }

        /// <summary>
        /// Adds the same offset to both ends of each animation, skipping null and disposed ones, so
        /// durations stay the same.
        /// </summary>
        private void OffsetPropertyAnimation(PropertyAnimationItem propertyAnimationItem, float offsetX)
        {
            float tempStartPosition = 0f;
            float tempStopPosition = 0f;
            foreach (var e in propertyAnimationItem.Animations)
            {
                if (e.Animation != null && !e.Animation.IsDisposed)
                {
                    tempStartPosition = e.Animation.StartPosition + offsetX;
                    tempStopPosition = e.Animation.StopPosition + offsetX;

                    e.Animation.StartPosition = tempStartPosition;
                    e.Animation.StopPosition = tempStopPosition;
                }
            }
        }

        private void OnPointMoveCompleted()
        {

        }

        /// <summary>
        /// Hit-tests the same zones as the hover cursor: the left handle starts a left resize, the
        /// right handle a right resize, the rest of the bar a move, each copying m_BarRect into the
        /// preview first. On a hit the mouse is captured so moves and the release still arrive off
        /// the element, and the start point is kept for OnBarMove.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (m_ScrollViewer == null)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //分辨操作
                // 两端区域缩放
                // 中间调整位置
                // 根据鼠标移动调整位置。
                var tempBarRect = m_BarRect;
                var tempPoint = e.GetPosition(this);
                if (tempPoint.Y >= tempBarRect.Top
                    && tempPoint.Y <= tempBarRect.Bottom
                    && tempPoint.X >= tempBarRect.Left
                    && tempPoint.X <= tempBarRect.Left + 6)
                {
                    m_BarRect_Updating = m_BarRect;
                    m_IsResize_1 = true;
                }
                else if (tempPoint.Y >= tempBarRect.Top
                && tempPoint.Y <= tempBarRect.Bottom
                && tempPoint.X >= tempBarRect.Right - 6
                && tempPoint.X <= tempBarRect.Right)
                {
                    m_BarRect_Updating = m_BarRect;
                    m_IsResize_2 = true;
                }
                else if (tempBarRect.Contains(tempPoint))
                {
                    m_BarRect_Updating = m_BarRect;
                    m_IsBarMove = true;
                }

                if (IsUpdating)
                {
                    this.CaptureMouse();
                    m_DownPoint = tempPoint;
                    InvalidateVisual();
                }
            }
        }

        #endregion

        #region 视图滚动逻辑

        /// <summary>
        /// Any scroll redraws, since OnRender paints only the visible slice.
        /// </summary>
        private void M_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.InvalidateVisual();
        }

        #endregion

        #region 外观渲染

        /// <summary>
        /// The background covers only the visible slice, from HorizontalOffset across GetViewWidth.
        /// With an empty span only the background is drawn, and during a drag the preview bar
        /// replaces the committed one.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (m_ScrollViewer == null)
            {
                return;
            }
            var tempVisibleRect = new Rect(m_ScrollViewer.HorizontalOffset, 0.0, GetViewWidth(), this.Height);
            //控件未显示在其父级面板时，批量数据订阅可能出现除数为 0 的情况。
            if (tempVisibleRect.Width <= 0 || tempVisibleRect.Height <= 0)
            {
                return;
            }

            dc.DrawRectangle(this.Background, null, tempVisibleRect);
            if (m_EndSec <= m_BeginSec)
            {
                return;
            }

            //绘制矩形
            if (!IsUpdating)
            {
                DrawBar(dc);
            }
            else
            {
                if (m_IsResize_1 || m_IsResize_2 || m_IsBarMove)
                {
                    DrawUpdatingBar(dc);
                }
            }
        }

        /// <summary>
        /// The local copy is used only for the off-screen test; the rectangles drawn come from
        /// m_BarRect unchanged. Draws the fill, the two 6-pixel handles, then the diamonds.
        /// </summary>
        private void DrawBar(DrawingContext dc)
        {
            var tempBarRect = m_BarRect;
            if (tempBarRect.Width <= 0 || tempBarRect.Height <= 0)
            {
                return;
            }
            if (tempBarRect.Left < m_ScrollViewer.HorizontalOffset)
            {
                tempBarRect.X = m_ScrollViewer.HorizontalOffset - 12d;
            }
            //Rectangle left side was out of visible range,it no need to drawing.
            if (tempBarRect.Right < m_ScrollViewer.HorizontalOffset)
            {
                return;
            }

            dc.DrawRectangle(this.BarFill, null, m_BarRect);
            dc.DrawRectangle(m_ResizePointBrush, null, new Rect(m_BarRect.Left, m_BarRect.Top, 6, m_BarRect.Height));
            dc.DrawRectangle(m_ResizePointBrush, null, new Rect(m_BarRect.Right - 6, m_BarRect.Top, 6, m_BarRect.Height));

            DrawFramePoints(dc);
        }

        /// <summary>
        /// In property mode one diamond per keyframe StopPosition is drawn; a keyframe left of the
        /// bar stops adding diamonds and one right of the bar ends the method. Object mode merges
        /// all items and draws each x position once.
        /// </summary>
        private void DrawFramePoints(DrawingContext dc)
        {
            if (m_PropertyAnimationItem != null)
            {
                var tempAnimationChidItems = m_PropertyAnimationItem.Animations;
                if (tempAnimationChidItems == null)
                {
                    return;
                }
                double pointX = 0;
                double pointY = m_BarRect.Top + m_BarRect.Height / 2;
                m_Geometry.Clear();
                // The geometry is handed to the drawing context first, and its figures are written
                // afterwards through Open.
                dc.DrawGeometry(m_ResizePointBrush, m_StrokePen, m_Geometry);
                using (var ctx = m_Geometry.Open())
                {
                    foreach (AnimationChidItem i in tempAnimationChidItems)
                    {
                        if (i.Animation != null)
                        {
                            pointX = LibHelper.Value2PointX(i.Animation.StopPosition);
                            if (pointX < m_BarRect.Left)
                            {
                                break;
                            }
                            if (pointX > m_BarRect.Right)
                            {
                                return;
                            }

                            DrawDiamond(ctx, false, ref pointX, ref pointY);
                        }
                    }
                }
            }
            else if (m_ItemsSource != null)
            {
                double pointX = 0;
                double pointY = m_BarRect.Top + m_BarRect.Height / 2;
                m_Geometry.Clear();
                dc.DrawGeometry(m_ResizePointBrush, m_StrokePen, m_Geometry);
                // The list holds x positions that are already drawn, so keyframes from several
                // properties at the same time get one diamond. In this loop a null Animation
                // is skipped.
                List<double> list = new List<double>();
                using (var ctx = m_Geometry.Open())
                {
                    foreach (var i in m_ItemsSource)
                    {
                        var tempAnimationChidItems = i.Animations;
                        if (tempAnimationChidItems != null)
                        {
                            foreach (AnimationChidItem j in tempAnimationChidItems)
                            {
                                if (j.Animation == null)
                                {
                                    continue;
                                }
                                pointX = LibHelper.Value2PointX(j.Animation.StopPosition);

                                if (!list.Contains(pointX))
                                {
                                    // In object mode the first new x outside the bar ends the
                                    // method, so any remaining items draw nothing.
                                    if (pointX < m_BarRect.Left || pointX > m_BarRect.Right)
                                    {
                                        return;
                                    }

                                    DrawDiamond(ctx, true, ref pointX, ref pointY);
                                    list.Add(pointX);
                                }
                            }
                        }
                    }
                }
            }



        }

        /// <summary>
        /// Each diamond is one filled figure through four points at distance 6 (object bar) or 5
        /// (property bar) from the centre, returning to its start; fill and stroke come from the
        /// DrawGeometry call.
        /// </summary>
        private void DrawDiamond(StreamGeometryContext ctx, bool isObjectBar, ref double x, ref double y)
        {
            if (isObjectBar)
            {
                ctx.BeginFigure(new Point(x - 6, y), true, false);
                ctx.LineTo(new Point(x, y - 6), true, false);
                ctx.LineTo(new Point(x + 6, y), true, false);
                ctx.LineTo(new Point(x, y + 6), true, false);
                ctx.LineTo(new Point(x - 6, y), true, false);
            }
            else
            {
                ctx.BeginFigure(new Point(x - 5, y), true, false);
                ctx.LineTo(new Point(x, y - 5), true, false);
                ctx.LineTo(new Point(x + 5, y), true, false);
                ctx.LineTo(new Point(x, y + 5), true, false);
                ctx.LineTo(new Point(x - 5, y), true, false);
            }
        }

        /// <summary>
        /// Same drawing as DrawBar but from m_BarRect_Updating, so the preview follows the drag;
        /// the diamonds still come from current keyframe times and the committed bar bounds.
        /// </summary>
        private void DrawUpdatingBar(DrawingContext dc)
        {
            var tempBarRect = m_BarRect_Updating;
            if (tempBarRect.Width <= 0 || tempBarRect.Height <= 0)
            {
                return;
            }
            if (tempBarRect.Left < m_ScrollViewer.HorizontalOffset)
            {
                tempBarRect.X = m_ScrollViewer.HorizontalOffset - 12d;
            }
            //Rectangle left side was out of visible range,it no need to drawing.
            if (tempBarRect.Right < m_ScrollViewer.HorizontalOffset)
            {
                return;
            }

            dc.DrawRectangle(BarFill, null, m_BarRect_Updating);
            dc.DrawRectangle(m_ResizePointBrush, null, new Rect(m_BarRect_Updating.Left, m_BarRect_Updating.Top, 6, m_BarRect_Updating.Height));
            dc.DrawRectangle(m_ResizePointBrush, null, new Rect(m_BarRect_Updating.Right - 6, m_BarRect_Updating.Top, 6, m_BarRect_Updating.Height));
            
            DrawFramePoints(dc);
        }

        #endregion
    }
}
