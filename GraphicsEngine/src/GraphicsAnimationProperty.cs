/*
 * Property bag holding one string named "Property", empty by default; the getter casts, so a
 * non-string value would throw.
 */
namespace GraphicsEngine
{
    [GraphicsXMLAttribute("AnimationProperty", true)]
    public class GraphicsAnimationProperty : GraphicsProperties
    {
        public string Property
        {
            get
            {
                return (string) GetProperty( "Property").Value;
            }
            set
            {
                GetProperty( "Property").Value = value;
            }
        }

        public GraphicsAnimationProperty()
        {
            AddProperty( "Property", "");
        }
    }
}
