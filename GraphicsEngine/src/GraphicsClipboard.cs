/*
 * Holds clipboard content as a type plus a list of items, and moves it to and from the user
 * interface's clipboard as an XML string. ToClipboard writes the whole object, items included, as
 * one XML element. FromClipboard reads the string back; if it cannot be loaded as this object, it
 * is kept as a single text item. SetText and GetText are helpers for the common case of one text
 * item.
 */
using System;
using System.Xml;
using Microsoft.VisualBasic.CompilerServices;

 
namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Clipboard", false)]
    public class GraphicsClipboard : GraphicsProperties
    {
        public const string TYPE_PROPERTY = "Type";
        public const string ITEMS_PROPERTY = "Items";

        public GraphicsClipboardType Type
        {
            get
            {
                return (GraphicsClipboardType)Conversions.ToInteger(GetProperty(TYPE_PROPERTY).Value);
            }
            set
            {
                GetProperty(TYPE_PROPERTY).Value = value;
            }
        }

        public GraphicsPropertiesList Items
        {
            get
            {
                return (GraphicsPropertiesList)GetProperty(ITEMS_PROPERTY).Value;
            }
        }

        /// <summary>
        /// A new clipboard starts with Type None and an empty item list.
        /// </summary>
        public GraphicsClipboard()
        {
            AddProperty(ITEMS_PROPERTY, new GraphicsPropertiesList());
            AddProperty(TYPE_PROPERTY, GraphicsClipboardType.None);
        }

        public void SetText(string v)
        {
            // Any earlier content is replaced, so text mode always holds exactly one item.
            this.Type = GraphicsClipboardType.Text;
            this.Items.Clear();
            var item = new GraphicsClipboardItem();
            item.Value = v;
            this.Items.Add(item);
        }

        public string GetText()
        {
            // Returns null unless the type is Text and at least one item exists; only the first
            // item's value is returned.
            if (this.Type == GraphicsClipboardType.Text)
            {
                if (this.Items.Count > 0)
                {
                    return ((GraphicsClipboardItem)this.Items[0]).Value;
                }
            }
            return null;
        }

        public void ToClipboard(GraphicsUserInterface ui)
        {
            var doc = new XmlDocument();
            // The element built from this object becomes the document root, so OuterXml is exactly
            // this clipboard's XML.
            var node = this.ToXML(doc, GraphicsXMLFlags.None);
           doc.AppendChild(node);
            ui.SetClipboard(doc.OuterXml);
        }

        public static GraphicsClipboard FromClipboard(GraphicsUserInterface ui)
        {
            var p = new GraphicsClipboard();
            var xml = ui.GetClipboard();
            // A null or empty clipboard string gives a clipboard of type None with no items.
            if (!string.IsNullOrEmpty(xml))
            {
                var doc = new XmlDocument();
                // With no resolver, the parser does not fetch external entities or DTDs named in
                // the clipboard text.
                doc.XmlResolver = null;
                try
                {
                    doc.LoadXml(xml);
                    p.FromXML(doc.DocumentElement, null, null);
                    return p;
                }
                catch (Exception ex)
                {
                    // If loading or reading fails, the raw string is kept as text; for example, a
                    // plain sentence that is not XML becomes one text item holding that sentence.
                    p.Type = GraphicsClipboardType.Text;
                    var item = new GraphicsClipboardItem();
                    item.Value = xml;
                    p.Items.Add(item);
                    return p;
                }
            }
            return p;
        }
    }

    [GraphicsXMLAttribute("ClipboardItem", false)]
    public class GraphicsClipboardItem : GraphicsProperties
    {
        public const string VALUE_PROPERTY = "Value";
        public string Value
        {
            get
            {
                return Conversions.ToString(GetProperty(VALUE_PROPERTY).Value);
            }
            set
            {
                GetProperty(VALUE_PROPERTY).Value = value;
            }
        }

        public GraphicsClipboardItem()
        {
            // New items start with an empty string as their value.
            this.AddProperty(VALUE_PROPERTY, "");
        }
    }
}
