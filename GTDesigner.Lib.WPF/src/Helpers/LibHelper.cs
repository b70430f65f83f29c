/*
 * Keeps each property's keyframe list for a timeline in step with a KeyFrameTransition's
 * animations. Only the names in ValidPropertyNames are handled. Init builds or refreshes one
 * PropertyAnimationItem per name, each starting with a zero-length animation that holds the
 * object's current value. AddKeyFrames appends, splits or updates animations in those lists using
 * current property values, then SyncAnimations refills the transition's Children with all of them,
 * ordered by stop time. Rotate is read from the object's Transform and addressed as
 * "Transform.Rotate", so GetPropertyValue and GetPropertyName must agree.
 */
using GraphicsEngine;
using GTDesigner.Lib.WPF.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GTDesigner.Lib.WPF.Helpers
{
    /// <summary>
    /// 库的静态包装类
    /// </summary>
    public static class LibHelper
    {
        /// <summary>
        /// 获取UI上每个属性的高度
        /// </summary>
        public static double UIPropertyItemHeight { get; } = 24;

        /// <summary>
        /// 所有允许编辑的属性名称
        /// </summary>
        internal static readonly string[] ValidPropertyNames = new string[] {
                "Location","Dimensions","Rotate", "Opacity" }; //图像

        /// <summary>
        /// Parallel to ValidPropertyNames by index, so reordering one array without the other
        /// mislabels properties.
        /// </summary>
        internal static readonly string[] PropertyShowNames = new string[] {
               "位置","大小","旋转","透明度"}; //图像


        internal static bool IsValidPropertyName(string propertyName)
        {
            return ValidPropertyNames.Contains(propertyName);
        }

        /// <summary>
        /// Linear search by index into both arrays; an unknown name is returned unchanged as its
        /// own label.
        /// </summary>
        internal static string GetPropertyShowName(string propertyName)
        {
            for (int i = 0; i < ValidPropertyNames.Length; i++)
            {
                if (ValidPropertyNames[i] == propertyName)
                {
                    return PropertyShowNames[i];
                }
            }
            return propertyName;
        }

        /// <summary>
        /// 开始的X坐标
        /// </summary>
        public const int BeginStartX = 12;

        /// <summary>
        /// 获取属性的当前值
        /// </summary>
        internal static object GetPropertyValue(GraphicsObject graphicsObject, string propertyName)
        {
            if (graphicsObject == null)
            {
                return null;
            }
            object result = null;
            // Rotate lives on the object's Transform rather than on the object itself; a missing
            // Transform or property yields null.
            if ("Rotate" == propertyName)
            {
                result = graphicsObject.Transform?.GetProperty(propertyName)?.StaticValue;
            }
            else
            {
                result = graphicsObject.GetProperty(propertyName)?.StaticValue;
            }
            // ClonePropertyValue returns its argument unchanged, so the caller receives the stored
            // StaticValue itself.
            return ClonePropertyValue(result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static object ClonePropertyValue(object value)
        {
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static string GetPropertyName(string propertyName)
        {
            // Maps the UI name to the animation property path, matching the Transform lookup in
            // GetPropertyValue.
            if ("Rotate" == propertyName)
            {
                return "Transform.Rotate";
            }
            return propertyName;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        internal static void Init(this IList<PropertyAnimationItem> collection, KeyFrameTransition transition)
        {
            if (collection == null || transition == null)
            {
                return;
            }
            // Needs transition.CurrentObject to be non-null, since its Name is read when a new
            // item is built.
            var curGraphicsObj = transition.CurrentObject;
            PropertyAnimationItem item = null;
            foreach (var propertyName in ValidPropertyNames)
            {
                // Only the first item with a given name is considered.
                item = collection.FirstOrDefault(f => f.PropertyName == propertyName);
                if (item == null)
                {
                    // A new item starts with one animation from time 0 to 0 whose From and To both
                    // hold the current value, giving the track its starting keyframe.
                    item = new PropertyAnimationItem()
                    {
                        Object = curGraphicsObj,
                        ObjectName = curGraphicsObj.Name,
                        PropertyName = propertyName,
                        PropertyShowName = GetPropertyShowName(propertyName)
                    };
                    item.Animations = new ObservableCollection<AnimationChidItem>();
                    var anim = transition.CreateAnimation(0, 0, GraphicsInterpolation.Linear);
                    var val = GetPropertyValue(transition.CurrentObject, propertyName);
                    anim.From = val;
                    anim.To = val;
                    anim.Property = GetPropertyName(propertyName);
                    item.Animations.Add(new AnimationChidItem(anim));
                    collection.Add(item);
                }
                else
                {
                    if (item.Animations == null)
                    {
                        item.Animations = new ObservableCollection<AnimationChidItem>();
                    }
                    // An item with no animations is removed and Init restarts over the whole
                    // collection, which recreates that item with a starting animation; the return
                    // stops this loop from going on over the changed collection.
                    if (item.Animations.Count < 1)
                    {
                        collection.Remove(item);
                        Init(collection, transition);
                        return;
                    }
                    // Existing items refresh only the first animation's From and To to the current
                    // value; later keyframes keep their values.
                    var ani = item.Animations[0].Animation;
                    if (ani != null)
                    {
                        var val = GetPropertyValue(transition.CurrentObject, propertyName);
                        ani.From = val;
                        ani.To = val;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the element after currItem, or null when currItem is absent or last.
        /// </summary>
        private static T Next<T>(IList<T> collection, T currItem) where T : class
        {
            var i = collection.IndexOf(currItem);
            if (i < 0)
            {
                return null;
            }
            i++;
            if (i < collection.Count)
            {
                return collection[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the element before currItem, or default(T) when currItem is absent or first.
        /// </summary>
        internal static T Prev<T>(IList<T> collection, T currItem)
        {
            var i = collection.IndexOf(currItem);
            if (i < 0)
            {
                return default(T);
            }
            i--;
            if (i > -1 && i < collection.Count)
            {
                return collection[i];
            }
            return default(T);
        }

        /// <summary>
        /// Finds the child wrapping the given animation by reference and returns the animation
        /// after it, or null when the animation is not found or is the last one.
        /// </summary>
        private static GraphicsAnimation Next(IList<AnimationChidItem> collection, GraphicsAnimation animation)
        {
            var currItem = collection.FirstOrDefault(f => f.Animation == animation);
            var i = collection.IndexOf(currItem);
            if (i < 0)
            {
                return null;
            }
            i++;
            if (i > -1 && i < collection.Count)
            {
                return collection[i].Animation;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as Next, but returns the animation before the given one, or null when it is
        /// first or not found.
        /// </summary>
        internal static GraphicsAnimation Prev(IList<AnimationChidItem> collection, GraphicsAnimation animation)
        {
            var currItem = collection.FirstOrDefault(f => f.Animation == animation);
            var i = collection.IndexOf(currItem);
            if (i < 0)
            {
                return null;
            }
            i--;
            if (i > -1 && i < collection.Count)
            {
                return collection[i].Animation;
            }
            return null;
        }

        /// <summary>
        /// 设置关键帧的开始停止时间
        /// </summary>
        internal static void SyncAnimations(IEnumerable<PropertyAnimationItem> collection, KeyFrameTransition transition)
        {
            if (collection == null || transition == null)
            {
                return;
            }
            var animations = transition.Children;
            if (animations == null)
            {
                return;
            }
            // Children is refilled from scratch below, so its order comes only from the items'
            // animations.
            animations.Empty();

            var query = new List<GraphicsAnimation>();
            foreach (var item in collection)
            {
                foreach (var ai in item.Animations)
                {
                    // An animation that appears in several items is added once; children without
                    // an animation are skipped.
                    if (ai.Animation != null && !query.Contains(ai.Animation))
                    {
                        query.Add(ai.Animation);
                    }
                }
            }
            // OrderBy is stable, so animations with equal stop times keep the order they had in
            // the collection.
            foreach (var anim in query.OrderBy(o => o.StopPosition))
            {
                animations.Add(anim);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool TimeEqual(float x, float y)
        {
            // Tolerance of 0.001: 1.0004 and 1.0 count as equal, while 1.002 and 1.0 do not.
            return Math.Abs(x - y) < 0.001;
        }

        /// <summary>
        /// 添加关键帧
        /// 这里处理稍微复杂，把只关键帧分裂了
        /// PS:主要是位置时间不同，貌似原来没处理，后面不好处理
        /// 先左右分开进行预处理
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="transition"></param>
        /// <param name="time">新增关键帧的时间</param>
        /// <param name="propertyName">指定新增关键帧的属性名称 为空代表 时间轴上所有选中的属性</param>
        internal static void AddKeyFrames(this IEnumerable<PropertyAnimationItem> collection, KeyFrameTransition transition, float time, string propertyName)
        {
            if (collection == null || transition == null)
            {
                return;
            }
            GraphicsAnimation prevAni = null;
            AnimationChidItem currItem = null;
            object val = null;
            IEnumerable<PropertyAnimationItem> props = null;

            //所有选中的才可以继续操作添加关键帧
            if (!string.IsNullOrEmpty(propertyName))
            {
                // A named property must exist, since First throws when no item matches; with no
                // name, only selected items are processed.
                props = new PropertyAnimationItem[] {
                    collection.First(f=>f.PropertyName == propertyName)
                };
            }
            else
            {
                props = collection.Where(w => w.IsSelected);
            }
            foreach (var item in props)
            {
                //第一步：如果是当前属性存在动画，则尝试获取当前时间之后的动画
                //当前属性找不到此时间之后的动画，则是添加一个新动画
                currItem = item.Animations.FirstOrDefault(f => f.Animation != null && (TimeEqual(f.Animation.StopPosition, time) || f.Animation.StopPosition > time));
                prevAni = currItem?.Animation;
                // No animation ends at or after time, so a new one is appended from the last stop
                // to time, going from the last To value to the current value. For example, a last
                // stop of 2 and time 3 give a 2→3 animation.
                if (prevAni == null)
                {
                    var lastAnimation = item.Animations.LastOrDefault()?.Animation;
                    if (lastAnimation == null) //说明还没任何其他值
                    {
                        // An item with no animations makes the whole method return, so later items
                        // are skipped and SyncAnimations is not run.
                        return;
                    }
                    prevAni = transition.CreateAnimation(lastAnimation.StopPosition, time, GraphicsInterpolation.Linear);
                    prevAni.To = GetPropertyValue(transition.CurrentObject, item.PropertyName);
                    prevAni.From = LibHelper.ClonePropertyValue(lastAnimation.To);
                    prevAni.Property = GetPropertyName(item.PropertyName);

                    item.Animations.Add(new AnimationChidItem(prevAni));
                }
                //找到了当前属性的动画，判断当前的时间是否与动画的时间重叠？如果重合则直接把这个动画的结束值变了
                else if (prevAni.StopPosition == time)
                {
                    // Reached only on an exact == match of stop time; a stop that is merely within
                    // TimeEqual's tolerance goes to the split branch below.
                    val = GetPropertyValue(transition.CurrentObject, item.PropertyName);
                    // For the first keyframe, From is set too, keeping the zero-length starting
                    // animation's From and To equal.
                    if (item.Animations.IndexOf(currItem) == 0) //首位的关键帧的 从值 也要改过来
                    {
                        prevAni.From = val;
                    }
                    prevAni.To = val;

                    // The following animation now starts from this keyframe's value, so the values
                    // stay continuous across the boundary.
                    var postAni = LibHelper.Next(item.Animations, prevAni);
                    //后面关键帧的 从值 也要重新变
                    if (postAni != null)
                    {
                        postAni.From = ClonePropertyValue(val);
                    }
                }
                //动画的时间不重合，得分2种情况
                else
                {
                    // Time falls inside prevAni, which is cut in two. Given stops at 1 and 3 and
                    // time 2, a new 1→2 animation is built, and the old one becomes 2→3, starting
                    // from the new value.
                    var prevAni2 = prevAni;
                    var prevItem = LibHelper.Prev(item.Animations, prevAni);
                    int i = 0;
                    // No earlier animation, so prevAni is the first one. With the first stop at 5
                    // and time 2, a zero-length animation at 2 holding the current value goes in
                    // at index 0, and the old one becomes 2→5.
                    if (prevItem == null)
                    {
                        //只有第一个关键帧为0才不能分裂和添加直接返回
                        if (time > 0.000001f)
                        {
                            prevAni = transition.CreateAnimation(time, time, GraphicsInterpolation.Linear);
                            prevAni.To = prevAni.From = GetPropertyValue(transition.CurrentObject, item.PropertyName);
                            prevAni.Property = GetPropertyName(item.PropertyName);
                            i = 0;
                        }
                        else
                        {
                            // At time near 0 with no earlier keyframe, the method returns,
                            // skipping later items and the final sync.
                            return;
                        }
                    }
                    else
                    {
                        prevAni = transition.CreateAnimation(prevItem.StopPosition, time, GraphicsInterpolation.Linear);
                        prevAni.To = GetPropertyValue(transition.CurrentObject, item.PropertyName);
                        prevAni.From = LibHelper.ClonePropertyValue(prevItem.To);
                        prevAni.Property = GetPropertyName(item.PropertyName);

                        // Inserting at the shortened animation's index puts the new one just
                        // before it.
                        i = item.Animations.IndexOf(currItem);


                    }
                    // The split animation now begins where the new one ends and starts from its
                    // value.
                    prevAni2.StartPosition = time;
                    prevAni2.From = LibHelper.ClonePropertyValue(prevAni.To);

                    item.Animations.Insert(i, new AnimationChidItem(prevAni));
                }
            }
            // Children is rebuilt once, after all items are processed.
            SyncAnimations(collection, transition);
        }
        /// <summary>
        /// 把时间转为坐标
        /// UI用
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static double Value2PointX(float value)
        {
            // 100 pixels per time unit after a 12 pixel margin, so 1.5 maps to 162.
            return BeginStartX + value * 100;
        }

        /// <summary>
        /// 把坐标转为时间
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static double PointX2Value(double value)
        {

            // Subtracts the 12 pixel margin, divides by 10 and rounds up to a whole number, so 162
            // gives 15 and 163 gives 16.
            return Math.Ceiling((value - BeginStartX) / 10);
        }
    }
}
