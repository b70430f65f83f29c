/*
 * Connects BaseWebSocket clients of each ClientType to a websocket-sharp echo server on a free
 * loopback port. The client opens, its heartbeat arrives, and a text is echoed. "drop" makes the
 * server close the session, and the client must reopen, beat again and echo again. Events cross
 * threads through BlockingCollections; each wait gives up after 20 seconds and fails the test.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using NortaRix;
using NortaRix.WebSocket;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace WebSocketSharp.Tests
{
    /// <summary>A BaseWebSocket client of each ClientType against a websocket-sharp server on 127.0.0.1.</summary>
    public class BaseWebSocketTests
    {
        /// <summary>Echoes each text but the heartbeat; "drop" makes the server close the connection.</summary>
        class EchoService : WebSocketBehavior
        {
            /// <summary>
            /// The service factory sets this, so every session, including the one after
            /// reconnecting, writes into the test's collection.
            /// </summary>
            public BlockingCollection<string> Received;

            protected override void OnMessage(MessageEventArgs e)
            {
                Received.Add(e.Data);
                // "drop" is recorded before the session is closed, so it stays queued in received.
                if (e.Data == "drop")
                    Sessions.CloseSession(ID);
                else if (e.Data != "HEARTBEAT 1")
                    Send(e.Data);
            }
        }

        class Client : BaseWebSocket
        {
            public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
            public readonly BlockingCollection<string> Opened = new BlockingCollection<string>();

            public Client(ClientType type) : base(type, 300) { }

            protected override void onMessageReceived(string msg) => Messages.Add(msg);
            protected override void onOpend() => Opened.Add("open");
            protected override void onStart() { }
            protected override void onStop() { }
        }

        /// <summary>
        /// On a timeout it fails with the given label instead of blocking.
        /// </summary>
        static T Take<T>(BlockingCollection<T> from, string what)
        {
            Assert.True(from.TryTake(out var item, 20000), "nothing came: " + what);
            return item;
        }

        /// <summary>
        /// Asks the OS for a free loopback port, then releases it so the server can bind it.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Theory]
        [InlineData(ClientType.WebSocket4Net)]
        [InlineData(ClientType.WebSocketSharp)]
        [InlineData(ClientType.MS)]
        [InlineData(ClientType.MS2)]
        [InlineData(ClientType.WebSocket4Net2)]
        public void SendsReceivesBeatsAndReconnectsAfterTheServerDropsIt(ClientType type)
        {
            var received = new BlockingCollection<string>();
            var port = FreePort();
            var server = new WebSocketServer(IPAddress.Loopback, port, false);
            server.AddWebSocketService("/echo", () => new EchoService { Received = received });
            server.Start();
            var client = new Client(type);
            try
            {
                client.Start($"ws://127.0.0.1:{port}/echo");
                Take(client.Opened, "open");
                // The first text the server receives on a connection is the heartbeat.
                Assert.Equal("HEARTBEAT 1", Take(received, "heartbeat"));
                client.Send("hello");
                Assert.Equal("hello", Take(client.Messages, "echo"));

                client.Send("drop");
                // Reconnects 3 s after the close, and beats again on the new connection.
                Take(client.Opened, "reopen");
                // Discards the queued "hello" and "drop" until a heartbeat comes.
                while (Take(received, "heartbeat after reopen") != "HEARTBEAT 1") { }
                client.Send("again");
                Assert.Equal("again", Take(client.Messages, "echo after reopen"));
            }
            finally
            {
                // Runs even when an assert fails: the client is disposed before the server stops.
                client.Dispose();
                server.Stop();
            }
        }
    }
}
