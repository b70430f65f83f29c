/*
 * Carries packets between editor and UI processes over one named pipe. The fixed default name is
 * replaced by the SIGNAL_UI_PIPE_NAME environment variable when that is set. SignalUIClient is a
 * process-wide singleton that sends Loaded and Closed packets for a source id, and SignalUIServer
 * listens on the same name. Both forward each received packet to the base PacketHandler event.
 */
using System;
using NortaRix.IPC.Protocol;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public abstract class SignalUIBase
	{
		public static readonly string PIPE_NAME = "{59DB045E-631B-40FF-8E74-3CA3936506DC}";
		public static readonly string SIGNAL_UI_PKG = "SIGNAL_UI_PKG";

		static SignalUIBase()
		{
			// The static constructor runs before PIPE_NAME is first read, so any override applies
			// before a client or server is built.
			string pn = System.Environment.GetEnvironmentVariable("SIGNAL_UI_PIPE_NAME");
			if (!string.IsNullOrEmpty(pn))
			{
				PIPE_NAME = pn;
			}
		}

		public event EventHandler<SignalUIPacket> PacketHandler;

		public void OnPacketHandler(SignalUIPacket pkg)
		{
			// Null packets are dropped before the event is raised.
			if (pkg != null)
			{
				PacketHandler?.Invoke(this, pkg);
			}
		}
	}

	public class SignalUIClient : SignalUIBase
	{
		public static SignalUIClient Current { get; private set; }

		static SignalUIClient()
		{
			// Creating Current here connects and starts the client as soon as the class is first
			// used.
			SignalUIClient.Current = new SignalUIClient();
		}

		private NortaRix.IPC.Client client;

		private SignalUIClient()
		{
			this.client = new NortaRix.IPC.Client(SignalUIBase.PIPE_NAME);
			this.client.AddHandler<SignalUIPacket>(SignalUIBase.SIGNAL_UI_PKG, PKGHandler);
			this.client.Start();
		}

		private void PKGHandler(PacketHeader header, NortaRix.IPC.IConnection conn, SignalUIPacket msgObj)
		{
			OnPacketHandler(msgObj);
		}

		public void OnEditorClosed(int sourceId)
		{
			SignalUIPacket pkg = new SignalUIPacket();
			pkg.type = SignalUIType.Closed;
			pkg.SourceId = sourceId;

			client?.Send(SignalUIBase.SIGNAL_UI_PKG, pkg);
		}

		public void OnEditorLoad(int sourceId, long hWnd)
		{
			SignalUIPacket pkg = new SignalUIPacket();
			pkg.type = SignalUIType.Loaded;
			pkg.SourceId = sourceId;
			// The window handle is carried in l1.
			pkg.l1 = hWnd;

			client?.Send(SignalUIBase.SIGNAL_UI_PKG, pkg);
		}
	}

	public class SignalUIServer : SignalUIBase
	{
		private NortaRix.IPC.Server serv;

		public SignalUIServer()
		{
			serv = new NortaRix.IPC.Server(SignalUIBase.PIPE_NAME);
			serv.AddHandler<SignalUIPacket>(SignalUIBase.SIGNAL_UI_PKG, PKGHandler);
			serv.Start();
		}

		private void PKGHandler(PacketHeader header, NortaRix.IPC.IConnection conn, SignalUIPacket msgObj)
		{
			OnPacketHandler(msgObj);
		}
	}

	/// <summary>
	/// Payload with an id, a type and one slot each of long, int, bool, double and string,
	/// defaulting to zero, false and null.
	/// </summary>
	public class SignalUIPacket
	{
		public int SourceId { get; set; }
		public SignalUIType type { get; set; }
		public long l1 { get; set; } = 0;
		public int i1 { get; set; } = 0;
		public bool b1 { get; set; } = false;
		public double d1 { get; set; } = 0;
		public string s1 { get; set; } = null;
	}
}
