/*
 * Runs a server and a client in one process over a unique pipe name, as the main program and the
 * helper. A MainProgram queue records the events the helper reports, and a Helper opens documents
 * with GetVZOffice. The server's proxy calls into the helper, and the helper calls back through
 * its own client's proxy. The tests check the event order for a PDF that opens and for a missing
 * file, the page paths that come back, and that Stop followed by Start connects again.
 */
using NortaRix.Office.RPC;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NortaRix.Office.Tests
{
    /// <summary>010's Office RPC: the main program's OfficeRPCServer drives a helper's OfficeRPCClient whose operation wraps GetVZOffice.</summary>
    public class OfficeRpcTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "officerpc-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A unique name per test instance, so runs never share a pipe.
        /// </summary>
        readonly string pipe = "officetest" + Guid.NewGuid().ToString("N");
        OfficeRPCServer server;
        OfficeRPCClient client;

        static OfficeRpcTests()
        {
            // The runner's exit watchdog starts the first timer of the process while Mono shuts down: start it now.
            new Timer(_ => { }).Dispose();
        }

        /// <summary>The main program's side: the helper's reports in order.</summary>
        class MainProgram : IOfficeEvent
        {
            /// <summary>
            /// BlockingCollection is FIFO by default, so Next returns events in the order they were
            /// reported.
            /// </summary>
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

            public void LoadStart() => Events.Add("LoadStart");

            public void LoadEnd() => Events.Add("LoadEnd");

            public void OnError(string msg) => Events.Add("OnError");

            /// <summary>
            /// Throws after 60 s, so a lost event fails the test instead of hanging it.
            /// </summary>
            public string Next() => Events.TryTake(out var e, TimeSpan.FromSeconds(60)) ? e : throw new TimeoutException();
        }

        /// <summary>The helper's side: opens the document with GetVZOffice and reports to the main program.</summary>
        class Helper : IOfficeOperation
        {
            public OfficeRPCClient Client;
            VZOffice office;

            /// <summary>
            /// Reached through the server's proxy; Client must be set before this runs, and LoadEnd
            /// is always sent, after OnError when opening returned null or threw.
            /// </summary>
            public void Initialization(InitData data)
            {
                // Blocks this call until the proxy back to the main program is available.
                var events = Client.GetProxy().Result;
                events.LoadStart();
                try
                {
                    office = VZOfficeFactory.GetVZOffice(data.filePath, data.folder, data.prefix, VZSaveImageFormat.PNG);
                    if (office == null)
                    {
                        events.OnError("cannot open " + data.filePath);
                    }
                }
                catch (Exception ex)
                {
                    events.OnError(ex.Message);
                }
                events.LoadEnd();
            }

            public Task<string> GetPageAsync(int index) => Task.FromResult(office.GetPage(index));

            public Task<List<string>> GetAllPageFullPathAsync() => Task.FromResult(office.GetAllPageFullPath());

            public Task<int> GetPageCountAsync() => Task.FromResult(office.PageCount);
        }

        public OfficeRpcTests()
        {
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Stops the client before the server; the null checks cover a test that failed before
        /// creating them.
        /// </summary>
        public void Dispose()
        {
            client?.Stop();
            server?.Stop();
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task ServerDrivesTheHelpersRendererAndGetsItsEvents()
        {
            string pdf = Path.Combine(dir, "doc.pdf");
            // The test then expects this file to have 3 pages.
            TestFiles.WritePdf(pdf, 3);
            var main = new MainProgram();
            var helper = new Helper();
            server = new OfficeRPCServer(pipe, main);
            client = new OfficeRPCClient(pipe, helper);
            helper.Client = client;
            server.Start();
            client.Start();

            IOfficeOperation oper = null;
            // GetProxy can return null until the client has connected, so it is tried up to 12
            // times.
            for (int i = 0; i < 12 && oper == null; i++)
            {
                oper = await server.GetProxy();
            }
            Assert.NotNull(oper);
            string folder = Path.Combine(dir, "pages");
            oper.Initialization(new InitData { filePath = pdf, folder = folder, prefix = "r" });
            Assert.Equal("LoadStart", main.Next());
            Assert.Equal("LoadEnd", main.Next());

            Assert.Equal(3, await oper.GetPageCountAsync());
            string page = await oper.GetPageAsync(2);
            // Page files are named prefix plus zero-based index plus ".png", so with prefix "r"
            // index 2 is r2.png and all three are r0 to r2.
            Assert.Equal(Path.Combine(folder, "r2.png"), page);
            Assert.True(File.Exists(page));
            Assert.Equal(Enumerable.Range(0, 3).Select(i => Path.Combine(folder, "r" + i + ".png")), await oper.GetAllPageFullPathAsync());

            // A second initialization over the same connection, with a file that does not exist,
            // must report OnError between the two load events.
            oper.Initialization(new InitData { filePath = Path.Combine(dir, "missing.pdf"), folder = folder, prefix = "m" });
            Assert.Equal("LoadStart", main.Next());
            Assert.Equal("OnError", main.Next());
            Assert.Equal("LoadEnd", main.Next());
        }

        [Fact]
        public async Task ServerAndHelperConnectAgainAfterStopAndStart()
        {
            var main = new MainProgram();
            var helper = new Helper();
            server = new OfficeRPCServer(pipe, main);
            client = new OfficeRPCClient(pipe, helper);
            helper.Client = client;
            // The same server and client objects run twice, so the second round shows that Start
            // after Stop connects again.
            for (int round = 0; round < 2; round++)
            {
                server.Start();
                client.Start();
                IOfficeOperation oper = null;
                for (int i = 0; i < 12 && oper == null; i++)
                {
                    oper = await server.GetProxy();
                }
                Assert.NotNull(oper);
                oper.Initialization(new InitData { filePath = Path.Combine(dir, "missing.pdf"), folder = dir, prefix = "m" });
                Assert.Equal("LoadStart", main.Next());
                Assert.Equal("OnError", main.Next());
                Assert.Equal("LoadEnd", main.Next());
                client.Stop();
                server.Stop();
                // The stopped loops leave on their own threads.
                await Task.Delay(500);
            }
        }
    }
}
