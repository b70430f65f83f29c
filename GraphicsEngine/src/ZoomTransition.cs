/*
 * Builds a zoom transition that animates the object's Transform.Scale from a zero vector to its
 * static scale. When GetReverse(e) is true, the animation is reversed and holds afterwards;
 * otherwise it holds before starting. Nothing is added when the object has no Transform value or
 * the transform has no Scale property.
 */
namespace GraphicsEngine
{
    /// <summary>
    /// 缩放渐变
    /// </summary>
    [GraphicsAnimationBuilderXML("Zoom", GraphicsAnimationBuilderType.Fixed, true)]
    public class ZoomTransition : GraphicsAnimationBuilder
    {
        public ZoomTransition(GraphicsCompositionBase c) : base(c)
        {
        }

        /// <summary>
        /// OnBuild
        /// </summary>
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsAnimation anim = CreateAnimation();
            // A null StaticValue casts to a null transform, which is caught by the check that
            // follows.
            GraphicsTransform transform = (GraphicsTransform)o.GetProperty("Transform").StaticValue;
            if (transform == null)
            {
                return;
            }

            // SCALE
            GraphicsProperty prop = transform.GetProperty("Scale");
            if (prop != null)
            {
                // From is zero on all three axes, so the object grows from a point to its stored
                // scale.
                anim.Property = "Transform.Scale"; anim.From = new GraphicsVector(0f, 0f, 0f); anim.To = prop.StaticValue;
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
}
