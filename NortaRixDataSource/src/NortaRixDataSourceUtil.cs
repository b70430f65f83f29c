using System.Collections.Generic;
using System.Linq;

namespace NortaRix
{
    public class NortaRixDataSourceUtil
    {
        /// <summary>
        /// 比较两个List的差异
        /// </summary>
        /// <typeparam name="T">任意类型</typeparam>
        /// <param name="mainList">主列表</param>
        /// <param name="newList">新列表</param>
        /// <param name="addedList">mainList中不存在但newList中存在的，要被添加的列表</param>
        /// <param name="removedList">mainList中存在但newList中不存在的，要被移除的列表</param>
        /// <returns>返回true表示有差异，返回false表示没有差异</returns>
        public static bool ListDiff<T>(List<T> mainList, List<T> newList, out List<T> addedList, out List<T> removedList)
        {
            if (newList == null)
            {
                addedList = new List<T>();
                removedList = new List<T>();
                return false;
            }
            // 找出在 mainList 中不存在但在 newList 中存在的元素
            addedList = newList.Except(mainList).ToList();
            // Except followed by ToList never yields null, so this check and the matching one
            // below never take effect.
            if (addedList == null)
            {
                addedList = new List<T>();
            }

            // 找出在 mainList 中存在但在 newList 中不存在的元素
            removedList = mainList.Except(newList).ToList();
            if (removedList == null)
            {
                removedList = new List<T>();
            }

            // 如果两个列表的差异不为空，则返回 true，否则返回 false
            return addedList.Count > 0 || removedList.Count > 0;
        }


    }
}
