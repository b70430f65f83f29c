/*
 * Mirrors the Win32 copy-data record that JsonResult fills and passes by pointer.
 */
using System;

namespace NortaRix;

internal struct COPYDATASTRUCT
{
	public IntPtr Reserved;

	public int Length;

	public IntPtr pData;
}
