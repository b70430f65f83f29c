using System.Collections.Generic;
using System.Linq;

namespace VZUtils
{
    public static class CollectionUtil
    {
        /// <summary>
        /// True when some items are equal (by Equals); repeats gets one of each such item.
        /// </summary>
        public static bool HasRepeat<T>(List<T> list, out List<T> repeats)
        {
            repeats = (list ?? new List<T>()).GroupBy(x => x).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            return repeats.Count > 0;
        }
    }
}
