/*
 * Per-instance server for the title-editor pipe channel. It answers INIT with its shared handle
 * and tracks the client's render-type flag, raising OnRenderTypeChanged when it changes. It
 * records a reload path before raising OnReloadZip, and replies to SAVE_SRC with a saved archive
 * path or an empty string. Handlers are registered in the constructor, but the server only runs
 * after Start.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;
using NortaRix.IPC;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public sealed class SignalGTTitleServer : SignalGTTitleBase, System.IDisposable
	{
		public GraphicsInstance Instance { get; set; }
		public IntPtr SharedHandle { get; set; } = IntPtr.Zero;
		public string GTZipPath { get; private set; }
		public bool RenderType { get; set; } = false;
		public event EventHandler OnRenderTypeChanged;
		public event EventHandler OnSizeChanged;
		public event EventHandler OnReloadZip;

		private Server serv;

		/// <summary>
		/// The finalizer calls Dispose. Repeated calls are harmless because Dispose nulls serv and
		/// uses a null-conditional call.
		/// </summary>
		~SignalGTTitleServer()
		{
			Dispose();
		}

		public SignalGTTitleServer(string pipeName)
		{
			this.serv = new Server("NORTARIX_TITLE_EDITOR_CHANNEL_" + pipeName);
			serv.AddHandler<string>(INIT, InitHandle);
			serv.AddHandler<string>(UPDATE_RENDER_TYPE, UpdateRenderTypeHandler);
			serv.AddHandler<string>(RELOAD_GTZIP, ReloadGTZipHandler);
			serv.AddHandler<string>(SAVE_SRC, SaveZipHandler);
		}

		private void SaveZipHandler(NortaRix.IPC.Protocol.PacketHeader header, IConnection conn, string msgObj)
		{
			string gtzipPath = "";
			// Uses the client's save routine, so the archive is written to a temporary file.
			bool b = SignalGTTitleClient.SaveGTZip(this.Instance, out gtzipPath);
			if (b)
			{
				conn.Send(SAVE_SRC_RESULT, gtzipPath);
			}
			else
			{
				// An empty path tells the requester the save produced no file.
				conn.Send(SAVE_SRC_RESULT, "");
			}
		}

		private void ReloadGTZipHandler(NortaRix.IPC.Protocol.PacketHeader header, IConnection conn, string msgObj)
		{
			string p = msgObj;
			if (string.IsNullOrEmpty(p))
			{
				return;
			}
			// An empty or nonexistent path is dropped without raising OnReloadZip.
			if (!System.IO.File.Exists(p))
			{
				return;
			}
			GTZipPath = p;
			OnReloadZip?.Invoke(this, System.EventArgs.Empty);
		}

		private void UpdateRenderTypeHandler(NortaRix.IPC.Protocol.PacketHeader header, IConnection conn, string msgObj)
		{
			bool tmp = false;
			if (bool.TryParse(msgObj, out tmp))
			{
				// Only a real change updates the flag and raises the event. When it becomes true
				// and a handle is known, the handle is sent again.
				if (this.RenderType != tmp)
				{
					this.RenderType = tmp;
					OnRenderTypeChanged?.Invoke(this, System.EventArgs.Empty);
					if (this.RenderType && !(this.SharedHandle == System.IntPtr.Zero))
					{
						SendSharedHandle();
					}
				}
			}
		}

		private void InitHandle(NortaRix.IPC.Protocol.PacketHeader header, NortaRix.IPC.IConnection conn, string msgObj)
		{
			SendSharedHandle();
		}

		public void SendSharedHandle()
		{
			SendSharedHandle(System.IntPtr.Zero);
		}

		/// <summary>
		/// A non-zero argument replaces the stored handle, while zero keeps it. Nothing is sent
		/// while the stored handle is zero, so an INIT that arrives before any handle is set gets
		/// no reply.
		/// </summary>
		public void SendSharedHandle(System.IntPtr handle)
		{
			if (handle != System.IntPtr.Zero)
			{
				this.SharedHandle = handle;
			}

			if (!(SharedHandle == IntPtr.Zero))
			{
				// Sent as a decimal Int64 string, the form the client parses with long.TryParse.
				this.serv.Send(SEND_SHARED_HANDLE, ((System.IntPtr)SharedHandle).ToInt64().ToString());
			}
		}

		public void Start()
		{
			this.serv?.Start();
		}

		public void DeleteFile(string path)
		{
			try
			{
				System.IO.File.Delete(path);
			}
			catch
			{
			}
		}

		public void Dispose()
		{
			try
			{
				this.serv?.Dispose();
			}
			catch
			{

			}
			this.serv = null;
		}

		public void Release()
		{
			Dispose();
		}
	}
}
