/*
 * Checks StreamDeckWebSocket against a fake companion. The companion is a websocket-sharp server
 * on a free loopback port, an info file naming that port, a UUID, a registration event and a
 * process ID, and a running copy of sleep named after the plugin. The server records every message
 * the client sends, and on registration it replies with one button appearing and three key events.
 * The test then checks the registration, the heartbeat, the events the client raises for known
 * contexts and the setImage message it sends back.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using NortaRix.StreamDeckAPI;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace NortaRix.StreamDeck.Tests
{
    /// <summary>
    /// StreamDeckWebSocket against a websocket-sharp server on 127.0.0.1 playing the companion: the info file
    /// names its port and a live process called NortaRixStreamDeck.
    /// </summary>
    public class StreamDeckWebSocketTests
    {
        /// <summary>Records what the client sends; answers the registration with a button and its key presses.</summary>
        class CompanionService : WebSocketBehavior
        {
            /// <summary>
            /// Set by the service factory, so every session records into the test's own collection.
            /// </summary>
            public BlockingCollection<string> Received;

            protected override void OnMessage(MessageEventArgs e)
            {
                Received.Add(e.Data);
                // Of the messages this test makes the client send, only the registration has a
                // uuid field, so the replies go out once and in this order.
                if (e.Data.Contains("\"uuid\""))
                {
                    Send("{\"event\":\"willAppear\",\"context\":\"ctx1\",\"device\":\"dev1\",\"payload\":{\"coordinates\":{\"row\":1,\"column\":2}}}");
                    Send("{\"event\":\"keyDown\",\"context\":\"unknown\",\"device\":\"dev1\"}");
                    Send("{\"event\":\"keyDown\",\"context\":\"ctx1\",\"device\":\"dev1\"}");
                    Send("{\"event\":\"keyUp\",\"context\":\"ctx1\",\"device\":\"dev1\"}");
                }
            }
        }

        static T Take<T>(BlockingCollection<T> from, string what)
        {
            // Waits 20 s for each item. A timeout fails the test and names what was awaited.
            Assert.True(from.TryTake(out var item, 20000), "nothing came: " + what);
            return item;
        }

        static void Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
            // Waits at most 30 s and requires exit code 0.
            Assert.True(p.WaitForExit(30000));
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public void RegistersRaisesTheButtonEventsAndSendsSetImage()
        {
            // Port 0 lets the OS pick a free port. The listener is then stopped so the websocket
            // server can bind that same port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var received = new BlockingCollection<string>();
            var server = new WebSocketServer(IPAddress.Loopback, port, false);
            server.AddWebSocketService("/", () => new CompanionService { Received = received });
            server.Start();

            // The companion process: a copy of sleep under the expected name.
            var dir = Path.Combine(Path.GetTempPath(), "nortarix-streamdeck-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var exe = Path.Combine(dir, StreamDeckWebSocket.PLUGIN_NAME);
            // Copying /bin/sleep gives a real process whose name is PLUGIN_NAME. It sleeps 120 s
            // and is killed in the finally block.
            Run("cp", "/bin/sleep " + exe);
            var companion = Process.Start(new ProcessStartInfo(exe, "120") { UseShellExecute = false });

            var infoDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "nortarix");
            var infoFile = Path.Combine(infoDir, "streamdeckinfo.txt");
            // Remembered so cleanup deletes the folder only if this test made it.
            var madeDir = !Directory.Exists(infoDir);
            var events = new BlockingCollection<StreamDeckEventArgs>();
            var client = new StreamDeckWebSocket();
            client.EventReceivedEvent += (s, e) => events.Add(e);
            try
            {
                Directory.CreateDirectory(infoDir);
                // Comma-separated fields: the port, the uuid, the registration event and the
                // companion's process ID.
                File.WriteAllText(infoFile, $"{port},uuid-1,registerPlugin,{companion.Id}");
                try
                {
                    client.Start();
                }
                finally
                {
                    // The info file is removed as soon as Start returns, so the client must read
                    // it during Start.
                    File.Delete(infoFile);
                    if (madeDir) Directory.Delete(infoDir);
                }

                var register = JObject.Parse(Take(received, "registration"));
                Assert.Equal("registerPlugin", (string)register["event"]);
                Assert.Equal("uuid-1", (string)register["uuid"]);
                // The heartbeat is the next message after the registration.
                Assert.Equal("HEARTBEAT 1", Take(received, "heartbeat"));

                var appeared = Take(events, "willAppear");
                Assert.Equal(StreamDeckEvent.ButtonRegistered, appeared.Event);
                Assert.Equal(("dev1", "ctx1", 1, 2), (appeared.Button.Device, appeared.Button.Context, appeared.Button.Row, appeared.Button.Column));
                // The key press on a context never announced raises nothing.
                var down = Take(events, "keyDown");
                Assert.Equal(StreamDeckEvent.KeyDown, down.Event);
                // The same instance, not an equal copy: the client keeps the button made on
                // willAppear and hands it back with that context's key events.
                Assert.Same(appeared.Button, down.Button);
                var up = Take(events, "keyUp");
                Assert.Equal(StreamDeckEvent.KeyUp, up.Event);
                Assert.Same(appeared.Button, up.Button);

                client.SetImage("ctx1", "image/png", new byte[] { 1, 2, 3 });
                var image = JObject.Parse(Take(received, "setImage"));
                Assert.Equal("setImage", (string)image["event"]);
                Assert.Equal("ctx1", (string)image["context"]);
                // The bytes 01 02 03 encode in base64 as AQID, placed in a data URI with the given
                // MIME type.
                Assert.Equal("data:image/png;base64,AQID", (string)image["payload"]["image"]);
                Assert.Equal(1, (int)image["payload"]["target"]);
            }
            finally
            {
                client.Dispose();
                server.Stop();
                companion.Kill();
                companion.WaitForExit();
                Directory.Delete(dir, true);
            }
        }
    }
}
