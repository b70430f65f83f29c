using System;

namespace GraphicsEngine
{
    /// <summary>
    /// Allows serialization/deserialization (XML) of the class.
    /// </summary>
    /// <remarks>Each type of graphics object must have a  "GraphicsXMLAttribute" attribute so it can
    /// be serialized. The class attribute defines the type (xml) of the class.
    /// </remarks>
    public class GraphicsXMLAttribute : Attribute
    {
        /// <summary>
        /// The name of the type to which the class belongs
        /// </summary>
        private string m_TypeName;

        /// <summary>
        /// Gets the type value as a string
        /// </summary>
        /// <returns>The type of the object</returns>
        public string TypeName
        {
            // This name is the key that CreateByName matches against the XML type name.
            get { return m_TypeName; }
        }

        /// <summary>
        /// Specifies whether this object type is offered in the editor
        /// </summary>
        private bool m_EditorVisible;

        /// <summary>
        /// Gets a value whether to include this object type in the editor's Add Object feature.
        /// </summary>
        /// <value>True if it can be included, otherwise false.</value>
        /// <returns></returns>
        public bool EditorVisible
        {
            // When false, the type can still be loaded from XML; it is only kept out of the
            // editor's Add Object list.
            get { return m_EditorVisible; }
        }

        /// <summary>
        /// Initializes a new instance of the GraphicsXMLAttribute class
        /// </summary>
        /// <param name="szTypeName">The name of the class</param>
        /// <param name="editorVisible">Editor visibility</param>
        public GraphicsXMLAttribute(string szTypeName, bool editorVisible = true)
        {
            m_TypeName = szTypeName;
            m_EditorVisible = editorVisible;
        }

        /// <summary>
        /// Gets the XML attribute associated with a type
        /// </summary>
        /// <param name="t">The object type</param>
        /// <returns>The GraphicsXMLAttribute object</returns>
        public static GraphicsXMLAttribute GetAttribute(System.Type t)
        {
            // Inherited is true, so a subclass without its own attribute takes its base class's
            // type name. Such a subclass could be matched in place of its base in CreateByName.
            object[] attributes = t.GetCustomAttributes(typeof(GraphicsXMLAttribute), true);
            if (attributes == null || attributes.Length == 0)
                return null;
            // AllowMultiple is not set, so at most one attribute exists per declaration and the
            // first is used.
            return (GraphicsXMLAttribute)attributes[0];
        }

        /// <summary>
        /// Gets the XML attribute associated with an object instance
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static GraphicsXMLAttribute GetAttribute(object obj)
        {
            return GetAttribute(obj.GetType());
        }
    }
}
