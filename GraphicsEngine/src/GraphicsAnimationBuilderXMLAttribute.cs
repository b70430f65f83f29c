/*
 * Adds a builder kind, Fixed unless another is given, alongside the XML name and editor visibility
 * passed to the base attribute, as in the Fixed and Continuous tags on the transition classes.
 */
using System;

namespace GraphicsEngine
{
    public class GraphicsAnimationBuilderXMLAttribute : GraphicsXMLAttribute
    {
        private GraphicsAnimationBuilderType m_Type;

        public GraphicsAnimationBuilderType Type
        {
            get
            {
                return m_Type;
            }
        }

        public GraphicsAnimationBuilderXMLAttribute(string szTypeName, GraphicsAnimationBuilderType t = GraphicsAnimationBuilderType.Fixed, bool editorVisible = true) : base(szTypeName, editorVisible)
        {
            m_Type = t;
        }
    }
}
