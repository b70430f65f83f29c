/*
 * Static client for the title-editor pipe channel. Initialization connects to a channel named from
 * the given suffix, listens for shared-handle messages and sends INIT, which the server answers
 * with its handle. A changed handle is stored, the current instance rebuilds its shared
 * destination, and ForceUpdate is reported as the render type. Release reports false, waits, then
 * closes. SaveGTZip writes the composition to a temporary archive.
 */
using System;
using NortaRix.IPC;
using Microsoft.VisualBasic;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public sealed class SignalGTTitleClient : SignalGTTitleBase
	{
		private static Client client;
		public static GraphicsInstance Instance { get; set; }
		public static bool ForceUpdate { get; set; } = true;

		public static IntPtr SharedHandle { get; set; } = IntPtr.Zero;

		/// <summary>
		/// Tracked only by whether the client field is set, so it is true from Initialization until
		/// Release.
		/// </summary>
		public static bool IsWorking
		{
			get
			{
				return !(client == null);
			}
		}

		public static void Initialization(string pipeName)
		{
			SignalGTTitleClient.client = new Client("NORTARIX_TITLE_EDITOR_CHANNEL_" + pipeName);
			// The handler is registered before Start and INIT, so it is in place for the reply.
			SignalGTTitleClient.client.AddHandler<string>(SEND_SHARED_HANDLE, SharedHandler);
			SignalGTTitleClient.client.Start();

			SignalGTTitleClient.client.Send(INIT, "");
		}

		private static void SharedHandler(NortaRix.IPC.Protocol.PacketHeader header, IConnection conn, string msgObj)
		{
			if (!string.IsNullOrEmpty(msgObj))
			{
				long h = 0;
				System.IntPtr n = System.IntPtr.Zero;
				// The handle arrives as a decimal 64-bit number; text that does not parse is
				// ignored.
				if (long.TryParse(msgObj, out h))
				{
					System.IntPtr prev = SharedHandle;
					n = new System.IntPtr(h);
					// A repeat of the same handle does nothing; only a change rebuilds the
					// destination and resends the update flag.
					if (prev != n)
					{
						SharedHandle= n;
						Instance?.CreateOrRemoveSharedDst();
						SendForceUpdate(ForceUpdate);
					}
				}
			}
		}

		public static void SendForceUpdate(bool b)
		{
			if (!(client == null))
			{
				client.Send(UPDATE_RENDER_TYPE, b.ToString());
			}
		}

		public static void Release()
		{
			client?.Send(UPDATE_RENDER_TYPE, false.ToString());
			// Waits half a second after the final message before stopping the connection.
			System.Threading.Thread.Sleep(500);
			client?.Stop();
			client?.Dispose();
			client = null;
			SharedHandle = IntPtr.Zero;
		}

		public static void DeleteFile(string path)
		{
			try
			{
				System.IO.File.Delete(path);
			}
			catch
			{
			}
		}

		/// <summary>
		/// 保存 GTZip 文件. 
		/// </summary>
		public static bool SaveGTZip(GraphicsInstance instance, out string gtzipPath)
		{
			gtzipPath = "";
			if (instance == null)
			{
				return false;
			}

			if (instance.Composition == null)
			{
				return false;
			}

			// GetTempFileName creates the file and returns a rooted path already ending in .tmp.
			// Combine returns that rooted path unchanged, so the archive overwrites that file.
			gtzipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(System.IO.Path.GetTempFileName(), ".tmp"));
			GraphicsDocumentZip gtz = instance.Composition.ToZip(true);
			gtz.Save(gtzipPath);

			return System.IO.File.Exists(gtzipPath);
		}

		/// <summary>
		/// Returns false with no connection or when saving fails; a path is sent only after a
		/// successful save.
		/// </summary>
		public static bool SendReloadGTZip()
		{
			if (client == null)
			{
				return false;
			}

			string gtzipPath = "";
			bool b = SaveGTZip(SignalGTTitleClient.Instance, out gtzipPath);
			if (b)
			{
				client.Send(RELOAD_GTZIP, gtzipPath);
			}

			return b;
		}

	}
}
