/*
 * Base for converters that turn one document into one image file per page and return the file
 * paths. A subclass supplies init, which must set pageCount, and ToImage, which writes one page to
 * the path from getPath. GetPage goes through GetOrAddCache, which checks bounds, reuses a cached
 * path whose file still exists, and otherwise renders under a single lock shared by all pages of
 * the instance. With cacheNearby set, the two pages on each side are then rendered on background
 * tasks.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace NortaRix.Office
{
	public abstract class VZOffice : IVZOffice, IDisposable
	{
		/// <summary>
		/// Set by the derived init and read through PageCount for every bounds check.
		/// </summary>
		protected volatile int pageCount;
		protected abstract void init();

		protected abstract string ToImage(int index);

		public string FilePath
		{
			get;
			private set;
		}

		public Stream Source
		{
			get;
			private set;
		}

		public bool IsFromStream => Source != null;

		public float Scale { get; set; } = 1.2f;

		public int Resoultion { get; set; } = 160;

		public string Folder { get; private set; }

		public string Prefix { get; private set; }

		public VZSaveImageFormat Format
		{
			get;
			private set;
		}

		/// <summary>
		/// Matches the extension getPath builds, for example JPEG gives ".jpeg".
		/// </summary>
		public string Ext => "." + Format.ToString().ToLower();

		/// <summary>
		/// Keyed by page index plus format; entries are added but never removed.
		/// </summary>
		protected ConcurrentDictionary<CacheKey, string> cache = new ConcurrentDictionary<CacheKey, string>();

		private readonly object renderLock = new object();

		public int PageCount
		{
			get
			{
				return pageCount;
			}
		}

		private VZOffice(string folder, string prefix, VZSaveImageFormat fotmat)
		{
			Folder = folder;
			Prefix = prefix;
			Format = fotmat;
		}

		/// <summary>
		/// init runs here, before the derived constructor body, so an override sees FilePath or
		/// Source but nothing the derived constructor sets.
		/// </summary>
		public VZOffice(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : this(folder, prefix, fotmat)
		{
			FilePath = filePath;
			init();
		}

		public VZOffice(Stream stream, string folder, string prefix, VZSaveImageFormat fotmat) : this(folder, prefix, fotmat)
		{
			Source = stream;
			init();
		}

		protected void DoCacheNearBy(int index)
		{
			// For index 5 the loops queue pages 3, 4, 6 and 7.
			int firstBefore = index - 2;
			int firstAfter = index + 1;

			for (int i = firstBefore; i < index; i++)
			{
				// Each task goes through GetPage and waits on renderLock; an index outside the
				// document throws inside its task and nothing observes it.
				Task.Factory.StartNew((arg) =>
				{
					int page = Convert.ToInt32(arg);
					GetPage(page);
				}, i);
			}
			for (int i = firstAfter; i < firstAfter + 2; i++)
			{
				Task.Factory.StartNew((arg) =>
				{
					int page = Convert.ToInt32(arg);
					GetPage(page);
				}, i);
			}
		}

		/// <summary>
		/// Unmatched values fall back to PNG.
		/// </summary>
		protected System.Drawing.Imaging.ImageFormat getOptFormat()
		{
			switch (Format)
			{
				case VZSaveImageFormat.PNG:
					return System.Drawing.Imaging.ImageFormat.Png;
				case VZSaveImageFormat.BMP:
					return System.Drawing.Imaging.ImageFormat.Bmp;
				case VZSaveImageFormat.JPEG:
					return System.Drawing.Imaging.ImageFormat.Jpeg;
			}
			return System.Drawing.Imaging.ImageFormat.Png;
		}

		public virtual string GetPage(int index, bool cacheNearby)
		{
			return GetOrAddCache(index, cacheNearby);
		}

		public virtual string GetPage(int index)
		{
			return GetOrAddCache(index, false);
		}

		/// <summary>
		/// With prefix "p", index 3 and PNG this gives Folder\p3.png; indices are zero-based, so
		/// the first page ends in 0.
		/// </summary>
		protected string getPath(int index)
		{
			string fileName = Prefix + index.ToString() + "." + Format.ToString().ToLower();
			return Path.Combine(Folder, fileName);
		}

		/// <summary>
		/// Paths are computed without rendering, so files exist only for pages already requested.
		/// </summary>
		public List<string> GetAllPageFullPath()
		{
			List<string> list = new List<string>();
			for (int i = 0; i < PageCount; i++)
			{
				list.Add(getPath(i));
			}

			return list;
		}

		protected string GetOrAddCache(int index, bool cacheNearby)
		{
			// The valid range is 0 to PageCount - 1; with PageCount 0 every index throws.
			if (index < 0 || index > (PageCount - 1))
			{
				throw new IndexOutOfRangeException(nameof(index));
			}
			CacheKey key = new CacheKey(index, Format);
			string path;
			// The file check also sits inside the lock, so a cache hit is returned only after any
			// render in progress has finished.
			lock (renderLock)
			{
				if (cache.ContainsKey(key))
				{
					var fromCachePath = cache[key];
					// A cached entry whose file has been deleted falls through and is rendered
					// again.
					if (File.Exists(fromCachePath))
					{
						return fromCachePath;
					}
				}
				if (!Directory.Exists(Folder))
				{
					Directory.CreateDirectory(Folder);
				}
				// Rendering is serialized, so one thread renders a page while others wait for it.
				// TryAdd keeps the first entry, and both paths are equal.
				path = ToImage(index);
				cache.TryAdd(key, path);
			}
			// Neighbours are queued after the lock is released, so this call returns without
			// waiting for them.
			if (cacheNearby)
			{
				DoCacheNearBy(index);
			}

			return path;
		}

		public virtual void Dispose()
		{
			// Disposes the stream passed to the constructor; overrides dispose their own document
			// first and then call this.
			Source?.Dispose();
		}
	}

	public class OfficeEventArgs : EventArgs
	{
		public int PageNumber { get; private set; }

		public OfficeEventArgs(int pageNumber)
		{
			PageNumber = pageNumber;
		}
	}
}
