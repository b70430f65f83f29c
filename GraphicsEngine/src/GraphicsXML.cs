using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Reflection;
using System.Globalization;

namespace GraphicsEngine
{
    /// <summary>
    /// Reads and writes graphics objects as XML, locating classes by the type name in their
    /// GraphicsXMLAttribute.
    /// </summary>
    public class GraphicsXML
    {
        /// <summary>
        /// Culture information for proper parsing and serialization
        /// of floating-point values (force decimal point, not comma)
        /// </summary>
        public static CultureInfo DefaultCulture = new CultureInfo("");

        /// <summary>
        /// Retrieve a property of an XML node as an integer
        /// </summary>
        /// <param name="c">The XML node to process</param>
        /// <param name="name">The name of the property</param>
        /// <returns>The value of the property</returns>
        /// <exception cref="Exception">If the property doesn't exist or if it's invalid</exception>
        public static Int32 GetPropertyInteger(XmlNode c, string name)
        {
            var i = 0;
            // Get the named attribute
            var attribute = c.Attributes.GetNamedItem(name);
            if (attribute == null)
            {
                throw new Exception(c.Name + " " + name + " missing");
            }
            // Uses the current culture and the default integer style, so a value with a decimal
            // part such as "2.0" is rejected rather than truncated.
            if (!int.TryParse(attribute.InnerText, out i))
            {
                throw new Exception(c.Name + " " + name + " is invalid");
            }

            return i;
        }

        /// <summary>
        /// Retrieve a property of an XML node as an enumeration value
        /// </summary>
        /// <param name="c">The XML node to process</param>
        /// <param name="name">The name of the property</param>
        /// <param name="e">The enumeration type</param>
        /// <returns>The value of the property</returns>
        /// <exception cref="Exception">If the property doesn't exist or if it's invalid</exception>
        public static int GetPropertyEnum(XmlNode c, string name, Enum e)
        {
            // Get the named attribute
            var attribute = c.Attributes.GetNamedItem(name);
            if (attribute == null)
            {
                throw new Exception(c.Name + " " + name + " missing");
            }
            // Throws if the text names no member of the enum, and is case sensitive. Only the type
            // of e is used, never its value.
            return Convert.ToInt32(Enum.Parse(e.GetType(), attribute.InnerText));
        }

        /// <summary>
        /// Prefers a one-parameter constructor whose parameter type p1 strictly derives from;
        /// otherwise falls back to the parameterless one, or null if there is none.
        /// </summary>
        private static ConstructorInfo GetConstructor(Type t, object p1)
        {
            ConstructorInfo[] constructors = t.GetConstructors();
            ConstructorInfo parameterless = null;
            foreach (var ctor in constructors)
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                if (parameters.Length == 1)
                {
                    // IsSubclassOf is false when p1 is exactly the parameter type, so passing that
                    // exact type falls through to the parameterless constructor. A null p1 also
                    // falls through.
                    if (p1 != null && p1.GetType().IsSubclassOf(parameters[0].ParameterType))
                    {
                        return ctor;
                    }
                }
                else if (parameters.Length == 0)
                {
                    // Only the last parameterless constructor found is kept, but a class can
                    // declare only one.
                    parameterless = ctor;
                }
            }
            return parameterless;
        }

        /// <summary>
        /// Create an instance of an object using its class name
        /// </summary>
        /// <param name="name">The class name</param>
        /// <param name="p1">(optional) Parameter to pass to the constructor</param>
        /// <returns></returns>
        /// <remarks>The class must be derived from GraphicsProperties</remarks>
        public static object CreateByName(string name, object p1)
        {
            // Only public types in this assembly are searched, so graphics classes elsewhere can
            // never be created by name.
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Type[] types = assembly.GetExportedTypes();
            foreach (Type t in types)
            {
                if (t.IsSubclassOf(typeof(GraphicsProperties)))
                {
                    GraphicsXMLAttribute attribute = GraphicsXMLAttribute.GetAttribute(t);
                    if (attribute != null)
                    {
                        // Matching is ordinal and case sensitive. If two classes share a type
                        // name, the first in reflection order that has a usable constructor wins.
                        if (string.CompareOrdinal(attribute.TypeName, name) == 0)
                        {
                            ConstructorInfo ctor = GetConstructor(t, p1);
                            if (ctor != null)
                            {
                                if (ctor.GetParameters().Length == 1)
                                {
                                    return ctor.Invoke(new object[] { p1 });
                                }
                                else
                                {
                                    return ctor.Invoke(null);
                                }
                            }
                        }
                    }
                }
            }

            // Returns null for an unknown name, or when no usable constructor exists, so callers
            // that cast and dereference the result must handle null.
            return null;
        }

        /// <summary>
        /// Get a list of types derived from a base class
        /// </summary>
        /// <param name="baseClass">The base class</param>
        /// <returns></returns>
        public static GraphicsType[] GetTypes(Type baseClass)
        {
            // Only types that carry a GraphicsXMLAttribute are listed; undecorated subclasses are
            // skipped.
            var found = new List<GraphicsType>();
            var assembly = Assembly.GetExecutingAssembly();
            var types = assembly.GetExportedTypes();
            foreach (var type in types)
            {
                if (type.IsSubclassOf(baseClass))
                {
                    GraphicsXMLAttribute attribute = GraphicsXMLAttribute.GetAttribute(type);
                    if (attribute != null)
                    {
                        found.Add(new GraphicsType(type, attribute));
                    }
                }
            }

            return found.ToArray();
        }

        /// <summary>
        /// Create a property value from the string representation
        /// </summary>
        /// <param name="t"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object CreateFromString(Type t, string value)
        {
            // The switch is on the short type name, so any same-named type in another namespace
            // takes the same branch.
            switch (t.Name)
            {
                case "Int32":
                    // Convert uses the current culture here, unlike the Single branch, which uses
                    // DefaultCulture.
                    return Convert.ToInt32(value);

                case "Int64":
                    return Convert.ToInt64(value);

                case "Single":
                    return SingleParse(value);

                case "String":
                    return value;

                case "GraphicsVector":
                    var vector = new GraphicsVector();
                    vector.FromString(value);
                    return vector;

                case "GraphicsRange":
                    var range = new GraphicsRange();
                    range.FromString(value);
                    return range;

                case "GraphicsVector2":
                    var vector2 = new GraphicsVector2();
                    vector2.FromString(value);
                    return vector2;

                case "ColorF":
                    var color = new ColorF();
                    color.FromString(value);
                    return color;

                case "Boolean":
                    return Convert.ToBoolean(value);

                case "GraphicsRational":
                    var rational = new GraphicsRational();
                    rational.FromString(value);
                    return rational;

                // Untyped values are tried as a vector first and then as a float, falling back to
                // the raw string. Text that parses as a vector never comes back as a float.
                case "Object":
                    var parsedVector = new GraphicsVector();
                    if (GraphicsVector.TryParse(value, ref parsedVector))
                        return parsedVector;
                    var parsedSingle = 0.0f;
                    if (SingleTryParse(value, ref parsedSingle))
                        return parsedSingle;
                    return value;

                default:
                    if (t.IsEnum)
                    {
                        return Enum.Parse(t, value);
                    }
                    else
                    {
                        // Needs a parameterless constructor. A type without FromString is returned
                        // with default values and the input is ignored.
                        object instance = Activator.CreateInstance(t);
                        var fromString = t.GetMethod("FromString");
                        fromString?.Invoke(instance, new object[] { value });
                        return instance;
                    }
            }
        }

        /// <summary>
        /// Clone a property
        /// </summary>
        /// <param name="src">The property to clone</param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static GraphicsProperties Clone(GraphicsProperties src, GraphicsCompositionBase c)
        {
            // Clones by round-tripping through XML, so only state written by ToXML survives. The
            // new object is created under composition c, which need not be the source's owner.
            var doc = new XmlDocument();
            var n = src.ToXML(doc, GraphicsXMLFlags.None);
            
            GraphicsProperties clone = (GraphicsProperties) CreateByName(src.XMLAttribute.TypeName, c);
            clone.FromXML(n, null, null);
            return clone;
        }

        public static bool DoubleTryParse(string s, ref double @out)
        {
            // The invariant culture makes thousands separators commas, so "1,000.5" parses as
            // 1000.5.
            return double.TryParse(s, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, DefaultCulture, out @out);
        }

        public static bool SingleTryParse(string s, ref float @out)
        {
            // Uses the same number styles and culture as DoubleTryParse, so both read the same
            // text the same way.
            return Single.TryParse(s, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, DefaultCulture, out @out);
        }

        public static float SingleParse(string s)
        {
            return Single.Parse(s, DefaultCulture);
        }

        public static string SingleToString(float s)
        {
            // Uses the invariant culture so that SingleParse can read the text back.
            return s.ToString(DefaultCulture);
        }

        public static string ObjectToString(object o)
        {
            // Null becomes an empty string. Only float is formatted culture-independently; double
            // and other types use their own ToString.
            if (o == null)
                return "";
            if (o is float)
                return SingleToString(Convert.ToSingle(o));
            return o.ToString();
        }
    }
}
