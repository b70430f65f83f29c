/*
 * Lets callers invoke methods and read or write properties by name, resolving members at run time.
 * Exec picks an overload by argument count and fit, then passes every argument through ConvertTo
 * before invoking. SetPropertyValue converts the same way, while GetPropertyValue returns the raw
 * value. A missing member raises MissingMethodException or MissingMemberException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace VZUtils
{
    /// <summary>
    /// Late-bound calls on an object's public members by name. Values may come from JSON (Int64, Double, string,
    /// JToken), so each one is converted to the parameter's or property's type.
    /// </summary>
    public static class ReflectionUtil
    {
        /// <summary>
        /// "Name, Version=…, Culture=…, PublicKeyToken=…" gives "Name.dll".
        /// </summary>
        public static string GetDllNameFromAssemblyName(string assemblyName)
        {
            string name;
            try
            {
                name = new AssemblyName(assemblyName).Name;
            }
            catch
            {
                // When AssemblyName rejects the text, the part before the first comma is used, so
                // "Foo, Version=x" still gives "Foo.dll".
                name = assemblyName.Split(',')[0].Trim();
            }
            return name + ".dll";
        }

        /// <summary>
        /// Calls the public method of that name whose parameter count matches args, and returns its result
        /// (null for a void method).
        /// </summary>
        public static object Exec(object obj, string methodName, object[] args)
        {
            args = args ?? new object[0];
            // Same-count overloads are ranked by how many arguments are not already instances of
            // their parameter type, and the fewest mismatches wins: args (5L) score 0 for M(long)
            // and 1 for M(int). A null argument scores 1 for every parameter.
            var method = obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName && m.GetParameters().Length == args.Length)
                .OrderBy(m => m.GetParameters().Select((p, i) => p.ParameterType.IsInstanceOfType(args[i]) ? 0 : 1).Sum())
                .FirstOrDefault();
            if (method == null)
            {
                throw new MissingMethodException(obj.GetType().FullName, methodName);
            }
            var parameters = method.GetParameters();
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                values[i] = ConvertTo(args[i], parameters[i].ParameterType);
            }
            return method.Invoke(obj, values);
        }

        public static object GetPropertyValue(object obj, string propertyName)
        {
            return Property(obj, propertyName).GetValue(obj, null);
        }

        public static void SetPropertyValue(object obj, string propertyName, object value)
        {
            var property = Property(obj, propertyName);
            property.SetValue(obj, ConvertTo(value, property.PropertyType), null);
        }

        private static PropertyInfo Property(object obj, string propertyName)
        {
            var property = obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                throw new MissingMemberException(obj.GetType().FullName, propertyName);
            }
            return property;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
            {
                // A null becomes the default of a value type, so an int parameter gets 0 instead
                // of failing in Invoke.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is JToken token)
            {
                return token.ToObject(type);
            }
            // Nullable<T> is unwrapped, so the enum and IConvertible checks apply to T.
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                // Strings parse by name, ignoring case. Numbers such as a JSON Int64 go through
                // ToObject, so 2L gives the member whose value is 2.
                return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                // Convertible values change type with the invariant culture, so a JSON Double 1.5
                // becomes a float and the string "3" becomes an int.
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            // Any other value is round-tripped through a JToken as a last resort.
            return JToken.FromObject(value).ToObject(type);
        }
    }
}
