/*
 * Sends a string to another window as a WM_COPYDATA message. The text is encoded with
 * Encoding.Default into unmanaged memory, described by a COPYDATASTRUCT, and that struct's address
 * is passed as lParam. The type and content properties are a separate plain data holder.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NortaRix;

internal sealed class JsonResult : object
{
	public int type { get; set; }

	public string? content { get; set; }

	[DllImport("User32.dll", EntryPoint = "SendMessage", SetLastError = true)]
	private static extern nint SendMessage(nint hwnd, uint msg, nint wParam, nint lParam);

	/// <summary>
	/// reserved goes into the struct's Reserved field as a tag the receiver can read.
	/// </summary>
	public static void SendCopyDataStruct(nint hwnd, int reserved, string content)
	{
		byte[] bytes = Encoding.Default.GetBytes(content);
		nint dataPtr = Marshal.AllocHGlobal(bytes.Length);
		Marshal.Copy(bytes, 0, dataPtr, bytes.Length);
		COPYDATASTRUCT structure = default(COPYDATASTRUCT);
		structure.Length = bytes.Length;
		structure.Reserved = new IntPtr(reserved);
		structure.pData = dataPtr;
		IntPtr structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(structure));
		Marshal.StructureToPtr(structure, structPtr, fDeleteOld: false);
		// 74 is WM_COPYDATA; SendMessage waits for the target window to handle it, and the
		// receiver gets exactly Length bytes with no terminating zero.
		SendMessage(hwnd, 74u, IntPtr.Zero, structPtr);
	}

	/// <summary>
	/// Sends with a reserved tag of 0.
	/// </summary>
	public static void SendCopyDataStruct(nint hwnd, string content)
	{
		SendCopyDataStruct(hwnd, 0, content);
	}
}
