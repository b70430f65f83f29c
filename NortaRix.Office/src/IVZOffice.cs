using System;
using System.Collections.Generic;

namespace NortaRix.Office
{
	/// <summary>
	/// A document rendered page by page to image files (VZOffice and its renderers).
	/// </summary>
	public interface IVZOffice : IDisposable
	{
		int PageCount { get; }

		string GetPage(int index);

		string GetPage(int index, bool cacheNearby);

		List<string> GetAllPageFullPath();
	}
}
