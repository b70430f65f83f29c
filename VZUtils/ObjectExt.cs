using System;
using Newtonsoft.Json;

namespace VZUtils
{
    public static class ObjectExt
    {
        public static void CheckSelfNullThrow(this object self, string name)
        {
            if (self == null)
                throw new ArgumentNullException(name);
        }

        /// <summary>
        /// A deep copy made through JSON (public properties and fields).
        /// </summary>
        public static T Clone<T>(this T self)
        {
            if (self == null)
                return default(T);
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(self));
        }
    }
}
