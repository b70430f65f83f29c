/*
 * Maps image paths to keys in the device's bitmap cache, and extracts a composition's unresolved
 * image items into a temp folder under roaming application data. IsCacheExist builds a key from a
 * path's last two segments and asks the cache whether it holds that key. FilterCacheSource prefers
 * that key, falls back to the path itself when the file exists, and otherwise yields an empty
 * string. ExtractResource fills a caller-owned dictionary that maps each data item's value to the
 * file written for it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace GraphicsEngine
{
    public static class ResourceHelper
    {
        public static bool IsCacheExist(GraphicsFactory factory, GraphicsInstance instance, string fullPath, out string newSource)
        {
            // The out value is set first, so every false return leaves it empty.
            newSource = "";

            if (factory == null)
            {
                return false;
            }
            if (instance == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            var cache = factory.Device.BitmapCache;
            // Both separators are split on, so mixed paths work. For example, "C:\res\img/a.png"
            // gives four items.
            var items = fullPath.Split(new[] { '\\', '/' });
            // A bare file name such as "a.png" has one item and cannot form a key.
            if (items.Length < 2)
            {
                return false;
            }
            // The key is the parent folder plus the file name. Continuing the example, it is
            // "img\a.png" on Windows.
            string key = Path.Combine(items[items.Length - 2], items.Last());
            var result = cache.IsExist(key);
            if (result)
            {
                newSource = key;
            }

            return result;
        }

        public static string FilterCacheSource(GraphicsFactory factory, GraphicsInstance instance, string fullPath)
        {
            if (String.IsNullOrEmpty(fullPath))
            {
                return "";
            }
            // A cache hit wins over a file on disk, and the returned value is then the short key,
            // not the full path.
            if (IsCacheExist(factory, instance, fullPath, out string newSource))
            {
                return newSource;
            }
            if (File.Exists(fullPath))
            {
                return fullPath;
            }

            return "";
        }

        /// <summary>
        /// Existing dictionary entries are never overwritten, so the first path recorded for a
        /// value stays. Null arguments return without touching the dictionary.
        /// </summary>
        public static void ExtractResource(GraphicsFactory factory, GraphicsInstance instance, Dictionary<string, string> m_cacheResources)
        {
            if (factory == null)
            {
                return;
            }
            if (instance == null)
            {
                return;
            }
            if (m_cacheResources == null)
            {
                return;
            }

            var cache = factory.Device.BitmapCache;
            var data = instance.Composition.GetData();
            var names = data.GetNames();
            // A null or empty name list leaves the dictionary unchanged.
            if (names != null && names.Count() > 0)
            {
                foreach (var name in names)
                {
                    var dataItem = data.GetItem(name);
                    // Only items that are both of Image type and lack the Resolved flag are
                    // extracted.
                    if ((dataItem.Flags & GraphicsDataFlags.Resolved) != GraphicsDataFlags.Resolved && dataItem.Type == GraphicsDataType.Image)
                    {
                        string cacheFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\nortarix\\tmp";
                        // Each item's value is treated as a file name relative to the temp folder.
                        // Path.Combine returns the value itself when the value is rooted.
                        string cacheFullPath = Path.Combine(cacheFolder, dataItem.Value);

                        // 判断Uri是否有效
                        try
                        {
                            // Nothing is written outside the temp folder: an item resolving outside
                            // it is listed as it is when its file exists. Items that fail to
                            // parse, or are not absolute file URIs, are skipped.
                            string resolvedPath = Path.GetFullPath(cacheFullPath);
                            // The trailing separator keeps a sibling folder whose name merely
                            // starts with the same text, such as "tmp2", from counting as inside.
                            string folderPrefix = Path.GetFullPath(cacheFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                            if (!resolvedPath.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
                            {
                                if (File.Exists(cacheFullPath) && !m_cacheResources.ContainsKey(dataItem.Value))
                                {
                                    m_cacheResources.Add(dataItem.Value, cacheFullPath);
                                }
                                continue;
                            }
                            var test = new Uri(cacheFullPath, UriKind.RelativeOrAbsolute);
                            if (!test.IsFile)
                            {
                                continue;
                            }
                            if (!test.IsAbsoluteUri)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }

                        // 目录检测
                        if (!Directory.Exists(cacheFolder))
                        {
                            // The folder must exist before the cache is asked to write into it.
                            Directory.CreateDirectory(cacheFolder);
                        }

                        // 提取资源文件
                        bool isSuccess = cache.GetPreviewFilename(dataItem.Value, cacheFullPath);
                        // An entry is recorded only when the cache reports success, so failed
                        // extractions leave no entry for that value.
                        if (isSuccess && !m_cacheResources.ContainsKey(dataItem.Value))
                        {
                            m_cacheResources.Add(dataItem.Value, cacheFullPath);
                        }
                    }
                }
            }
        }
    }
}
