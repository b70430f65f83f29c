/*
 * Runs a pipe server and client in one process and checks typed packets in both directions, then
 * reuse of the pipe name after dispose. Handlers are registered by key and payload type before
 * listening starts. Received items go into blocking collections that Take drains with a time
 * limit. A GUID in the pipe name keeps runs apart.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using NortaRix.IPC;
using NortaRix.IPC.Protocol;
using Xunit;

namespace NortaRixIPC.Tests
{
    /// <summary>A 025 Server and Client in this process, on a pipe name of their own.</summary>
    public class NortaRixIPCTests
    {
        public class Ping
        {
            public int Id { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Waits up to 20 seconds, then fails with "nothing received" instead of hanging.
        /// </summary>
        static T Take<T>(BlockingCollection<T> received)
        {
            Assert.True(received.TryTake(out var item, 20000), "nothing received");
            return item;
        }

        [Fact]
        public void TypedPacketsGoBothWaysAndDisposeFreesThePipeName()
        {
            var name = "nortarix-ipc-test-" + Guid.NewGuid().ToString("N");
            var atServer = new BlockingCollection<Ping>();
            var atClient = new BlockingCollection<string>();
            var server = new Server(name);
            var client = new Client(name);
            // The server answers on the connection the packet came in on.
            server.AddHandler<Ping>("ping", (header, conn, ping) =>
            {
                atServer.Add(ping);
                // The reply includes header.Key, so the client's text proves the server saw key
                // "ping"; the first packet gives "ping:一1".
                conn.Send("pong", header.Key + ":" + ping.Text + ping.Id);
            });
            client.AddHandler<string>("pong", (header, conn, text) => atClient.Add(text));
            server.StartListen();
            client.Start();

            client.Send("ping", new Ping { Id = 1, Text = "一" });
            client.Send("ping", new Ping { Id = 2, Text = "two" });
            // A key with no handler. The zero counts checked later show it added nothing to either
            // collection.
            client.Send("unknown", "no handler");
            // Items come back in send order, and the non-ASCII text survives the round trip.
            Assert.Equal("一", Take(atServer).Text);
            Assert.Equal(2, Take(atServer).Id);
            Assert.Equal("ping:一1", Take(atClient));
            Assert.Equal("ping:two2", Take(atClient));

            // Once disposed, the old pair takes nothing more: a new pair on the same name gets it all.
            server.Dispose();
            client.Dispose();
            var server2 = new Server(name);
            var client2 = new Client(name);
            var atServer2 = new BlockingCollection<Ping>();
            server2.AddHandler<Ping>("ping", (header, conn, ping) => atServer2.Add(ping));
            server2.Start();
            client2.Start();
            try
            {
                client2.Send("ping", new Ping { Id = 3 });
                Assert.Equal(3, Take(atServer2).Id);
                // Gives the disposed pair time to pick up anything sent to the name. Both old
                // collections must stay empty.
                Thread.Sleep(500);
                Assert.Equal(0, atServer.Count);
                Assert.Equal(0, atClient.Count);
            }
            finally
            {
                server2.Dispose();
                client2.Dispose();
            }
        }
    }
}
