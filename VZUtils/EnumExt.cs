using System;
using System.ComponentModel;

namespace VZUtils
{
    /// <summary>
    /// Enum helpers.
    /// </summary>
    public static class EnumExt
    {
        /// <summary>
        /// The value's [Description] text; its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? name;
        }
    }
}
