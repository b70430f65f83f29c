/*
 * Pairs an event type with an optional data name and formats it for display.
 */
namespace GraphicsEngine
{
    public class GraphicsEventItem
    {
        public GraphicsEventType EventType { get; set; }
        public string DataName { get; set; }

        public GraphicsEventItem(GraphicsEventType e, string dn = "")
        {
            this.EventType = e;
            this.DataName = dn;
        }

        /// <summary>
        /// With a data name the result is the raw enum name followed by the name in parentheses;
        /// when the data name is null or empty, the enum name is passed through
        /// DictNameAlias.EnglishToChinese instead.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.DataName))
            {
                return this.EventType.ToString() + " (" + this.DataName + ")";
            }
            else
            {
                return DictNameAlias.EnglishToChinese(this.EventType.ToString());
            }
        }

    }
}
