/*
 * A two-coordinate value whose X and Y are stored as float properties, so they take part in change
 * events and XML.
 */
namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Point", true)]
    public class GraphicsPoint : GraphicsProperties
    {
        public const string X_PROPERTY = "X";
        public const string Y_PROPERTY = "Y";

        public float X
        {
            get { return GetPropertySingle(X_PROPERTY); }
            set { SetPropertySingle(X_PROPERTY, value); }
        }

        public float Y
        {
            get { return GetPropertySingle(Y_PROPERTY); }
            set { SetPropertySingle(Y_PROPERTY, value); }
        }

        public GraphicsPoint()
        {
            // Both start at 0, which is also their default, so ToXML omits them unless
            // IncludeDefault is set.
            AddProperty(X_PROPERTY, 0.0f);
            AddProperty(Y_PROPERTY, 0.0f);
        }
    }
}
