/*
 * Tests two plug-in data sources as a host uses them: each is found by reflection in its assembly,
 * configured with a file or URL and a settings dictionary, and given a recording handler. On each
 * content change the handler reads the single table back and queues it, so a test waits on queued
 * tables until one matches the expected columns and rows. Tests cover text splitting and
 * row-to-column settings, JSON flattening from files and from a local HTTP server, error
 * reporting, a handler that throws, and polling that stops on dispose. Each test instance owns a
 * temp folder and disposes every source it made before deleting that folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using NortaRix;
using Xunit;

namespace NortaRixDataSource.Tests
{
    /// <summary>The Text (014) and Json (020) sources, found and driven as a host does.</summary>
    public class DataSourceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives each test its own folder
        /// and file names never collide.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "datasource-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every source made by Create, kept so Dispose can stop them before the folder they read
        /// from is deleted.
        /// </summary>
        readonly List<IDisposable> sources = new List<IDisposable>();

        public DataSourceTests() => Directory.CreateDirectory(dir);

        public void Dispose()
        {
            // Sources are disposed first so that no poll still reads a file while the folder is
            // being removed.
            sources.ForEach(s => s.Dispose());
            Directory.Delete(dir, true);
        }

        /// <summary>A host: scans the plug-in assemblies for the attribute and creates the source named.</summary>
        INortaRixDataSource Create(string name, int loopTimeMS = 100)
        {
            // Each call loads both assemblies and collects every type that carries the attribute.
            // Type is set from the reflected type so the named source can be built from its
            // attribute.
            var found = new List<NortaRixDataSourceAttribute>();
            foreach (var file in new[] { "TextNortaRixDataSource.dll", "JsonNortaRixDataSource.dll" })
                foreach (var type in Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)).GetTypes())
                {
                    var attr = type.GetCustomAttribute<NortaRixDataSourceAttribute>();
                    if (attr == null) continue;
                    attr.Type = type;
                    found.Add(attr);
                }
            // Checks discovery itself: exactly these two attributes are found, and ordering by
            // Sort puts Text before Json.
            Assert.Equal(new[] { "Text", "Json" }, found.OrderBy(a => a.Sort).Select(a => a.Name));
            // The constructor argument is the poll period in milliseconds. Single throws if no
            // source, or more than one, has the name.
            var source = (INortaRixDataSource)Activator.CreateInstance(found.Single(a => a.Name == name).Type, loopTimeMS);
            // The cast throws if a source does not implement IDisposable, which this test helper
            // requires.
            sources.Add((IDisposable)source);
            return source;
        }

        /// <summary>The setting defaults (IsChecked) as a host's form hands them on, "True"/"False".</summary>
        static Dictionary<string, object> Defaults(INortaRixDataSource source) =>
            source.GetSettingElements().SelectMany(e => e.controlList)
                .ToDictionary(c => c.Name, c => (object)(c.Type == NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.TextBox ? "" : c.IsChecked.ToString()));

        /// <summary>
        /// Returns the full path so it can go straight into a Uri.
        /// </summary>
        string Write(string name, string text)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Every non-null cell is cast to string, so this only fits tables whose columns are all
        /// strings. DBNull becomes null to match the nulls in the expected rows.
        /// </summary>
        static string[][] Rows(DataTable t) =>
            t.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v is DBNull ? null : (string)v).ToArray()).ToArray();

        /// <summary>
        /// Columns n,v and rows [x,1],[y,null] give "n,v: x,1 | y,null". Comparisons and failure
        /// messages therefore use the same text.
        /// </summary>
        static string Dump(string[] columns, string[][] rows) =>
            string.Join(",", columns) + ": " + string.Join(" | ", rows.Select(r => string.Join(",", r.Select(v => v ?? "null"))));

        static string[] Columns(DataTable t) => t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();

        /// <summary>Records the callbacks; on a content change it reads the table, as a host does.</summary>
        class Handler : NortaRixDataSourceEventHandler
        {
            /// <summary>
            /// Kept so the content callback can read the table on whatever thread raised it.
            /// </summary>
            readonly INortaRixDataSource source;
            /// <summary>
            /// Each callback's text form, e.g. "names:a,b" or "content", in arrival order.
            /// </summary>
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            public readonly BlockingCollection<DataTable> Tables = new BlockingCollection<DataTable>();
            /// <summary>
            /// Exceptions passed to OnError. Tests assert this is empty or take from it.
            /// </summary>
            public readonly BlockingCollection<Exception> Errors = new BlockingCollection<Exception>();
            public Handler(INortaRixDataSource source) => this.source = source;
            public void OnTableNamesChanged(bool isUriChanged, List<string> names) => Events.Add("names:" + string.Join(",", names));
            public void OnTableColumnNameChanged(bool isUriChanged, string table, List<string> cols) => Events.Add("columns:" + table + ":" + string.Join(",", cols));
            public void OnTableContentChanged()
            {
                Events.Add("content");
                // Reading inside the callback checks that GetTable already sees the new data.
                // Single throws if the source does not report exactly one table name.
                Tables.Add(source.GetTable(source.GetTableNameList().Single()));
            }
            public void OnError(Exception ex) => Errors.Add(ex);
            /// <summary>The first poll may report twice (timer and first call), so later tables are awaited by content.</summary>
            public DataTable AwaitTable(string[] columns, string[][] rows)
            {
                // Sixty seconds in total for the whole wait, not for each table taken.
                var deadline = DateTime.UtcNow.AddSeconds(60);
                var want = Dump(columns, rows);
                var seen = new List<string>();
                // The timeout shrinks with the time left. Math.Max stops it going negative after
                // the deadline, so TryTake returns false at once and the loop ends.
                while (Tables.TryTake(out var t, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
                {
                    // A table that does not match is recorded rather than treated as a failure,
                    // because earlier or repeated polls may still be queued ahead of the wanted
                    // one.
                    seen.Add(Dump(Columns(t), Rows(t)));
                    if (seen.Last() == want) return t;
                }
                // The message lists every table seen and every error, to show how far the source
                // got.
                Assert.Fail("no content change to " + want + "; seen: " + string.Join(" / ", seen) + " errors: " + string.Join(" / ", Errors.Select(e => e.Message)));
                // Assert.Fail throws, so this return is never reached.
                return null;
            }
            public void AwaitEvent(string e)
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                // Events other than the wanted one are taken and dropped. A later AwaitEvent only
                // sees events that arrive after this match.
                while (Events.TryTake(out var got, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
                    if (got == e) return;
                Assert.Fail("no " + e);
            }
        }

        [Fact]
        public void TextSourceSplitsAsConfiguredAndFollowsEdits()
        {
            // Two lines, the first holding commas, so the split setting visibly changes the column
            // count.
            var path = Write("a.txt", "a,b,c\nd");
            var source = Create("Text");
            var cfg = Defaults(source);
            // Configure comes before SetCallback. The awaits below rely on the source reporting
            // the configured file once a handler is set.
            source.Configure(new Uri(path), cfg);
            var handler = new Handler(source);
            source.SetCallback(handler);
            // Defaults: no split, so one column holding whole lines.
            handler.AwaitEvent("names:默认");
            handler.AwaitEvent("columns:默认:列A");
            handler.AwaitTable(new[] { "列A" }, new[] { new[] { "a,b,c" }, new[] { "d" } });

            // Comma split, configured again on the same file.
            cfg["NoSplit"] = "False";
            // The keys are control names from GetSettingElements, and the values are strings as
            // Defaults produces them. Turning NoSplit off and Dot on splits on commas.
            cfg["Dot"] = "True";
            // Configuring again on the same URI must raise a column change, not only a content
            // change. The short second line is padded with nulls.
            source.Configure(new Uri(path), cfg);
            handler.AwaitEvent("columns:默认:列A,列B,列C");
            handler.AwaitTable(new[] { "列A", "列B", "列C" }, new[] { new[] { "a", "b", "c" }, new[] { "d", null, null } });

            // Editing the file (now UTF-8 with a BOM): the poll reports it and GetTable reads the new content.
            File.WriteAllText(path, "x，y\nz,w", Encoding.UTF8);
            // The first line uses a full-width comma and the second an ASCII comma, and the test
            // expects both to split into two columns. Encoding.UTF8 writes a BOM, and the expected
            // first cell "x" shows the BOM is not read as data.
            handler.AwaitEvent("columns:默认:列A,列B");
            handler.AwaitTable(new[] { "列A", "列B" }, new[] { new[] { "x", "y" }, new[] { "z", "w" } });

            // Row to column: the whole table in one row.
            cfg["RowToCol"] = "True";
            source.Configure(new Uri(path), cfg);
            // Each cell gets a column named by its column letter and row number: row one gives
            // A1,B1 and row two gives A2,B2.
            handler.AwaitTable(new[] { "A1", "B1", "A2", "B2" }, new[] { new[] { "x", "y", "z", "w" } });
            // All the reconfigurations and the edit must pass without OnError.
            Assert.Empty(handler.Errors);
        }

        [Fact]
        public void JsonSourceOnFileFlattensAndHandsNewDataToTheHandler()
        {
            // One record has a nested object o and the other has a boolean w and an array tags.
            // The records have different key sets, which tests how columns are merged.
            var path = Write("a.json", "{\"data\":[{\"n\":\"x\",\"v\":1,\"o\":{\"a\":\"p\"}},{\"n\":\"y\",\"v\":2,\"w\":true,\"tags\":[\"t1\",\"t2\"]}]}");
            var source = Create("Json");
            source.Configure(new Uri(path), Defaults(source));
            var handler = new Handler(source);
            source.SetCallback(handler);
            // Columns appear in first-seen order. o.a becomes o_a, the two array items become tags
            // and tags2, and numbers and booleans come back as their JSON text. Keys a record
            // lacks are null.
            handler.AwaitTable(new[] { "n", "v", "o_a", "w", "tags", "tags2" },
                new[] { new[] { "x", "1", "p", null, null, null }, new[] { "y", "2", null, "true", "t1", "t2" } });

            // The handler reads the table inside the callback and must get the new data.
            File.WriteAllText(path, "[{\"n\":\"z\"}]");
            // A top-level array without the data wrapper is read as well, and the table shrinks to
            // the one column it has.
            handler.AwaitTable(new[] { "n" }, new[] { new[] { "z" } });

            // An array of plain values gives one column of them.
            File.WriteAllText(path, "{\"data\":[1,\"two\"]}");
            // Plain values, whether number or string, fill one column named Column1.
            handler.AwaitTable(new[] { "Column1" }, new[] { new[] { "1" }, new[] { "two" } });
            Assert.Empty(handler.Errors);
        }

        /// <summary>The host's web request, handed in through NortaRixDataSourceBase.WebReq.</summary>
        class WebRequest : INortaRixDataSourceWebRquest
        {
            /// <summary>
            /// Only url, method and timeout are used. The headers and param dictionaries are not
            /// sent.
            /// </summary>
            public string DoRequestString(string url, Dictionary<string, string> headers, Dictionary<string, string> param, string method, bool thorwException, int timeout)
            {
                try
                {
                    // The body is read as UTF-8 whatever the response says its encoding is.
                    var req = (HttpWebRequest)System.Net.WebRequest.Create(url);
                    req.Method = method;
                    req.Timeout = timeout;
                    using (var resp = req.GetResponse())
                    using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                        return reader.ReadToEnd();
                }
                catch when (!thorwException)
                {
                    // With thorwException false, any failure yields null, which DoRequestStream
                    // turns into an empty stream.
                    return null;
                }
            }

            /// <summary>
            /// The stream is built from the same string request, so both entry points behave alike.
            /// </summary>
            public Stream DoRequestStream(string url, Dictionary<string, string> headers, Dictionary<string, string> param, string method, bool thorwException, int timeout) =>
                new MemoryStream(Encoding.UTF8.GetBytes(DoRequestString(url, headers, param, method, thorwException, timeout) ?? ""));
        }

        [Fact]
        public void JsonSourceOnUrlFetchesThroughWebReq()
        {
            // Binding port 0 makes the OS pick a free loopback port. The listener is stopped so
            // HttpListener can take that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var body = "{\"data\":[{\"n\":\"web\"}]}";
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // Answers every request with the current body, whatever the path. When the listener
            // stops, GetContext throws, the catch swallows it, and the loop ends because
            // IsListening is now false.
            var serving = new Thread(() =>
            {
                while (server.IsListening)
                {
                    try
                    {
                        var ctx = server.GetContext();
                        // Volatile.Read pairs with the Volatile.Write below, so this thread sees
                        // the changed body.
                        var bytes = Encoding.UTF8.GetBytes(Volatile.Read(ref body));
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                // WebReq is static and shared by every source. The finally block resets it so
                // later tests do not use this request object.
                NortaRixDataSourceBase.WebReq = new WebRequest();
                // Polls overlap (a timer thread each) and block on the request: keep them apart.
                var source = Create("Json", 1000);
                source.Configure(new Uri("http://127.0.0.1:" + port + "/feed.json"), Defaults(source));
                var handler = new Handler(source);
                source.SetCallback(handler);
                handler.AwaitTable(new[] { "n" }, new[] { new[] { "web" } });
                // The next poll fetches the new body, a top-level array, and the content callback
                // must report it.
                Volatile.Write(ref body, "[{\"n\":\"changed\"}]");
                handler.AwaitTable(new[] { "n" }, new[] { new[] { "changed" } });
                Assert.Empty(handler.Errors);
            }
            finally
            {
                // Reset before stopping the server, so no other test keeps the request object set
                // here.
                NortaRixDataSourceBase.WebReq = null;
                server.Stop();
            }
        }

        [Fact]
        public void MissingFileAndBadJsonReachOnError()
        {
            // Three failing inputs: a missing text file, a missing JSON file and a JSON file cut
            // off mid-array.
            foreach (var (name, path) in new[] { ("Text", Path.Combine(dir, "none.txt")), ("Json", Path.Combine(dir, "none.json")), ("Json", Write("bad.json", "{\"data\":[")) })
            {
                var source = Create(name);
                source.Configure(new Uri(path), Defaults(source));
                var handler = new Handler(source);
                source.SetCallback(handler);
                // A direct read, without waiting for a poll. It must return an empty table instead
                // of throwing.
                var t = source.GetTable("默认");
                Assert.Equal(0, t.Rows.Count);
                // The error may come from this read or from a poll, so up to 30 seconds is allowed
                // for it.
                Assert.True(handler.Errors.TryTake(out _, 30000), name + " " + path);
            }
        }

        class ThrowingHandler : NortaRixDataSourceEventHandler
        {
            /// <summary>
            /// Incremented before the throw, so it counts calls even though each call fails.
            /// </summary>
            public int Errors;
            public void OnTableNamesChanged(bool isUriChanged, List<string> names) { }
            public void OnTableColumnNameChanged(bool isUriChanged, string table, List<string> cols) { }
            public void OnTableContentChanged() { }
            public void OnError(Exception ex)
            {
                Errors++;
                throw new InvalidOperationException("handler failed");
            }
        }

        [Fact]
        public void HandlerThatThrowsCanStillBeCleared()
        {
            // A ten-minute poll period keeps the timer out of the test, so only the explicit reads
            // reach the handler.
            var source = Create("Text", 600000);
            source.Configure(new Uri(Path.Combine(dir, "none.txt")), Defaults(source));
            var handler = new ThrowingHandler();
            source.SetCallback(handler);
            // Read on another thread, as a poll does; the handler's exception ends that read.
            var reader = new Thread(() => { try { source.GetTable("默认"); } catch (InvalidOperationException) { } });
            reader.Start();
            reader.Join();
            // The failed read reached the handler exactly once, and its exception did not escape
            // the catch as another type.
            Assert.Equal(1, handler.Errors);
            // Clearing the callback must still work after the handler threw inside a read.
            source.SetCallback(null);
            // The file is still missing, but with no handler set, nothing is called and nothing
            // throws, so the count stays at one.
            source.GetTable("默认");
            Assert.Equal(1, handler.Errors);
        }

        [Fact]
        public void DisposeStopsPolling()
        {
            // A one-row file, so the wait below has a single table to match.
            var path = Write("b.json", "[{\"n\":\"x\"}]");
            var source = Create("Json");
            source.Configure(new Uri(path), Defaults(source));
            var handler = new Handler(source);
            source.SetCallback(handler);
            handler.AwaitTable(new[] { "n" }, new[] { new[] { "x" } });
            ((IDisposable)source).Dispose();
            // Gives any poll already running time to finish before the file changes.
            Thread.Sleep(50);
            File.WriteAllText(path, "[{\"n\":\"y\"}]");
            // With the default 100 ms period, one second would cover about ten polls if polling
            // had not stopped.
            Assert.False(handler.Tables.TryTake(out _, 1000));
        }
    }
}
