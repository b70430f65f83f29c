/*
 * Chooses the interpolator for a property type. float, string and bool map to shared static
 * instances, and any other type is searched for a GraphicsAnimatorAttribute, inherited ones
 * included. GraphicsAnimation.Animate skips the update when this returns null.
 */
using System;
using Microsoft.VisualBasic;

namespace GraphicsEngine
{
    public abstract class GraphicsAnimatorAttribute : Attribute
    {
        private static SingleAnimatorAttribute m_SingleAnimator = new SingleAnimatorAttribute();
        private static SimpleAnimatorAttribute m_SimpleAnimator = new SimpleAnimatorAttribute();

        private static BooleanAnimatorAttribute m_BooleanAnimator = new BooleanAnimatorAttribute();

        public abstract object Animate(float position, object fromValue, object toValue);

        public static GraphicsAnimatorAttribute GetAnimator(Type t)
        {
            if (t == typeof(float))
            {
                return m_SingleAnimator;
            }
            else if (t == typeof(string))
            {
                return m_SimpleAnimator;
            }
            else if (t == typeof(bool))
            {
                return m_BooleanAnimator;
            }
            else
            {
                // When several attributes match, the first one returned is used; a null type
                // passes the three checks and then throws here.
                object[] o = t.GetCustomAttributes(typeof(GraphicsAnimatorAttribute), true);
                if (o == null || o.Length == 0)
                {
                    return null;
                }
                else
                {
                    return (GraphicsAnimatorAttribute)o[0];
                }
            }
        }
    }
}
