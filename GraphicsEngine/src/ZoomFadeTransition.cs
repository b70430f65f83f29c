/*
 * Builds a zoom-in and fade-in transition for one object as two animations on the timeline. The
 * first moves Location from a point pushed back along Z by the larger of the object's two
 * dimensions to its static location. The second moves Opacity from 0 to its static value. When
 * GetReverse(e) is true, each animation is reversed and holds afterwards; otherwise it holds
 * before it starts. The location animation is added before the opacity animation.
 */
using System;

namespace GraphicsEngine
{
    /// <summary>
    /// 缩放与透明度渐变
    /// </summary>
    [GraphicsAnimationBuilderXML("ZoomFade", GraphicsAnimationBuilderType.Fixed, true)]
    public class ZoomFadeTransition : GraphicsAnimationBuilder
    {
        public ZoomFadeTransition(GraphicsCompositionBase c) : base(c)
        {
        }

        /// <summary>
        /// OnBuild
        /// </summary>
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsAnimation anim = CreateAnimation();
            GraphicsProperty prop;

            // LOCATION
            prop = o.GetProperty("Location");
            object dimensions = o.GetProperty("Dimensions").StaticValue;
            // A null Dimensions or Location value falls back to default(GraphicsVector) instead of
            // being cast.
            GraphicsVector size = dimensions == null ? default(GraphicsVector) : (GraphicsVector)dimensions;
            object location = prop.StaticValue;
            GraphicsVector to = location == null ? default(GraphicsVector) : (GraphicsVector)location;
            // The start point keeps X and Y but replaces Z. For example, Dimensions (200, 100) and
            // Location (10, 20, 5) give From (10, 20, -200) and To (10, 20, 5).
            anim.Property = "Location"; anim.From = new GraphicsVector(to.X, to.Y, -Math.Max(size.X, size.Y)); anim.To = to;
            if (GetReverse(e))
            {
                anim.PostAction = GraphicsAnimationAction.Hold;
                anim.Reverse();
            }
            else
            {
                anim.PreAction = GraphicsAnimationAction.Hold;
            }
            t.Animations.Add(anim);

            // OPACITY
            prop = o.GetProperty("Opacity");
            // A fresh animation is created so that the reverse and hold settings from the location
            // step do not carry over.
            anim = CreateAnimation();
            anim.Property = "Opacity"; anim.From = 0f; anim.To = prop.StaticValue;
            if (GetReverse(e))
            {
                anim.PostAction = GraphicsAnimationAction.Hold;
                anim.Reverse();
            }
            else
            {
                anim.PreAction = GraphicsAnimationAction.Hold;
            }
            t.Animations.Add(anim);
        }
    }
}
