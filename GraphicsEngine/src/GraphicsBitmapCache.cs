using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// The bitmaps of one device, keyed by the source they came from (file path, URL, or the name a
    /// document gave its packed resource). Documents add their packed resources; other sources are
    /// loaded on the dispatcher the first time they are asked for. Bitmaps in the cache are shared:
    /// the cache disposes them, not the objects that draw them. '/' and '\' count as the same
    /// character in keys.
    /// </summary>
    public class GraphicsBitmapCache : GraphicsBase
    {
        public delegate void BitmapCallback(string source, GraphicsBitmapResource[] resources);

        private class Entry
        {
            public GraphicsBitmapResource[] Resources;
            public int Documents;
            public int Uses;
            public List<BitmapCallback> Pending;
        }

        private class KeyComparer : IEqualityComparer<string>
        {
            private static string Norm(string s)
            {
                return s == null ? null : s.Replace('/', '\\');
            }

            public bool Equals(string x, string y)
            {
                return string.Equals(Norm(x), Norm(y), StringComparison.Ordinal);
            }

            public int GetHashCode(string s)
            {
                return Norm(s).GetHashCode();
            }
        }

        private readonly GraphicsDevice m_Device;
        private readonly Dictionary<string, Entry> m_Entries = new Dictionary<string, Entry>(new KeyComparer());

        public GraphicsBitmapCache(GraphicsDevice dev)
        {
            m_Device = dev;
        }

        private static void MarkShared(GraphicsBitmapResource[] r)
        {
            if (r == null)
                return;
            foreach (var b in r)
            {
                if (b != null)
                    b.Shared = true;
            }
        }

        private Entry GetEntry(string key, bool create)
        {
            Entry e;
            if (!m_Entries.TryGetValue(key, out e) && create)
            {
                e = new Entry();
                m_Entries.Add(key, e);
            }
            return e;
        }

        /// <summary>
        /// Registers the bitmaps a document carries under the name its objects use as Source.
        /// </summary>
        public void AddFromDocument(string key, GraphicsBitmapResource[] r)
        {
            if (string.IsNullOrEmpty(key))
                return;
            MarkShared(r);
            lock (m_Lock)
            {
                Entry e = GetEntry(key, true);
                if (e.Resources == null || e.Resources.Length == 0)
                    e.Resources = r;
                e.Documents++;
            }
        }

        /// <summary>
        /// Drops a document's registration; the bitmaps go when no document and no object uses them.
        /// </summary>
        public void RemoveFromDocument(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            lock (m_Lock)
            {
                Entry e = GetEntry(key, false);
                if (e == null)
                    return;
                e.Documents = Math.Max(0, e.Documents - 1);
                RemoveIfUnused(key, e);
            }
        }

        private void RemoveIfUnused(string key, Entry e)
        {
            if (e.Documents > 0 || e.Uses > 0 || e.Pending != null)
                return;
            m_Entries.Remove(key);
            DisposeResources(e.Resources);
        }

        private static void DisposeResources(GraphicsBitmapResource[] r)
        {
            if (r == null)
                return;
            foreach (var b in r)
                b?.Dispose();
        }

        public bool IsExist(string key)
        {
            if (string.IsNullOrEmpty(key))
                return false;
            lock (m_Lock)
            {
                Entry e = GetEntry(key, false);
                return e != null && e.Resources != null && e.Resources.Length > 0;
            }
        }

        public GraphicsBitmapResource[] GetResources(string key)
        {
            if (string.IsNullOrEmpty(key))
                return new GraphicsBitmapResource[0];
            lock (m_Lock)
            {
                Entry e = GetEntry(key, false);
                return e?.Resources ?? new GraphicsBitmapResource[0];
            }
        }

        /// <summary>
        /// The sources objects are showing now: what a document saves as its resources.
        /// </summary>
        public string[] GetURLsInUse()
        {
            lock (m_Lock)
            {
                return m_Entries.Where(x => x.Value.Uses > 0 && x.Value.Resources != null && x.Value.Resources.Length > 0)
                    .Select(x => x.Key).ToArray();
            }
        }

        /// <summary>
        /// An object shows the bitmaps of key.
        /// </summary>
        internal void AddUse(string key, GraphicsBitmapResource[] r)
        {
            if (string.IsNullOrEmpty(key) || r == null || r.Length == 0)
                return;
            MarkShared(r);
            lock (m_Lock)
            {
                Entry e = GetEntry(key, true);
                if (e.Resources == null || e.Resources.Length == 0)
                    e.Resources = r;
                e.Uses++;
            }
        }

        /// <summary>
        /// An object no longer shows the bitmaps of key.
        /// </summary>
        internal void ReleaseUse(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            lock (m_Lock)
            {
                Entry e = GetEntry(key, false);
                if (e == null || e.Uses == 0)
                    return;
                e.Uses--;
                RemoveIfUnused(key, e);
            }
        }

        /// <summary>
        /// Calls back with the bitmaps of url: at once when they are in the cache, else after they
        /// have been loaded on the dispatcher (with null when loading failed).
        /// </summary>
        public void RequestResource(string url, BitmapCallback callback)
        {
            if (callback == null)
                return;
            GraphicsBitmapResource[] found = null;
            bool load = false;
            lock (m_Lock)
            {
                Entry e = GetEntry(url, true);
                if (e.Resources != null && e.Resources.Length > 0)
                {
                    found = e.Resources;
                }
                else if (e.Pending != null)
                {
                    e.Pending.Add(callback);
                    return;
                }
                else
                {
                    e.Pending = new List<BitmapCallback> { callback };
                    load = true;
                }
            }
            if (!load)
            {
                callback(url, found);
                return;
            }
            GraphicsDispatcher.Current.BeginInvoke((state) => Load(url));
        }

        private void Load(string url)
        {
            GraphicsBitmapResource[] r = null;
            try
            {
                GraphicsBitmapResource b = m_Device.CreateBitmap(url);
                if (b != null)
                {
                    r = new GraphicsBitmapResource[] { b };
                    MarkShared(r);
                }
            }
            catch (Exception ex)
            {
                GraphicsLogging.WriteError(ex, "BitmapCache.Load " + url);
            }
            List<BitmapCallback> callbacks;
            lock (m_Lock)
            {
                Entry e = GetEntry(url, true);
                callbacks = e.Pending;
                e.Pending = null;
                if (r != null && (e.Resources == null || e.Resources.Length == 0))
                    e.Resources = r;
                else if (r == null)
                    RemoveIfUnused(url, e);
            }
            foreach (var c in callbacks)
            {
                try
                {
                    c(url, r);
                }
                catch (Exception ex)
                {
                    GraphicsLogging.WriteError(ex, "BitmapCache.Callback");
                }
            }
        }

        private static byte[] GetData(GraphicsBitmapResource b)
        {
            if (b == null)
                return null;
            if (b.SourceData != null)
                return b.SourceData;
            if (!string.IsNullOrEmpty(b.Source) && File.Exists(b.Source))
                return File.ReadAllBytes(b.Source);
            return null;
        }

        /// <summary>
        /// Writes the first bitmap of key, as it was loaded, to the file outPath.
        /// </summary>
        public bool GetPreviewFilename(string key, string outPath)
        {
            GraphicsBitmapResource[] r = GetResources(key);
            byte[] data = r.Length > 0 ? GetData(r[0]) : null;
            if (data == null)
                return false;
            try
            {
                File.WriteAllBytes(outPath, data);
                return true;
            }
            catch (Exception ex)
            {
                GraphicsLogging.WriteError(ex, "BitmapCache.GetPreviewFilename");
                return false;
            }
        }

        /// <summary>
        /// Writes the bitmap registered as resName to the file fullPath.
        /// </summary>
        public bool SaveToDisk(string fullPath, string resName)
        {
            return GetPreviewFilename(resName, fullPath);
        }

        protected override void DisposeInternal()
        {
            lock (m_Lock)
            {
                foreach (var e in m_Entries.Values)
                    DisposeResources(e.Resources);
                m_Entries.Clear();
            }
            base.DisposeInternal();
        }
    }
}
