/*
 * Exercises both IMeter backends, SCMeter and SCMeter2, by reading back a log that the SDK calls
 * append to, one tab-separated line per call, at the path given in SENSORS_SDK_LOG. Each test sets
 * that variable to a file in its own temp folder in the constructor, and Dispose clears it. The
 * expected lines are compared exactly, so argument order, flag values and how each property value
 * is encoded are all fixed by these tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace NortaRix.Meter.Tests
{
    /// <summary>Both IMeter backends against the SDK stand-ins, which record every call in SENSORS_SDK_LOG.</summary>
    public class MeterTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "meter-" + Guid.NewGuid().ToString("N"));
        readonly string log;

        // Mono: the runner's exit watcher starts the timer scheduler while the process shuts down,
        // which aborts it; started here, it is already running then.
        static MeterTests() => System.Threading.Tasks.Task.Delay(1).Wait();

        public MeterTests()
        {
            Directory.CreateDirectory(dir);
            log = Path.Combine(dir, "sdk.log");
            // The variable is process-wide, so Dispose clears it after the folder's last use.
            Environment.SetEnvironmentVariable("SENSORS_SDK_LOG", log);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SENSORS_SDK_LOG", null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Read only after the calls are done; with no calls logged the file does not exist and
        /// this throws.
        /// </summary>
        string[] Calls() => File.ReadAllLines(log);

        [Fact]
        public void SCMeterSendsInitLoginAndEventJsonToVZDirectorSdk()
        {
            // A folder left at the cache path goes first, so the SDK can stage its file there.
            var cache = Path.Combine(dir, "cache");
            // The subfolder "old" shows that Init removes the whole cache folder, not just an
            // empty one.
            Directory.CreateDirectory(Path.Combine(cache, "old"));
            IMeter meter = new SCMeter();

            Assert.True(meter.Init("http://127.0.0.1:1/sa", true, cache, "uid-7", false));
            Assert.False(Directory.Exists(cache));
            Assert.True(meter.Login("用户7"));
            // SCMeter sends the whole dictionary as one JSON string in insertion order, with the
            // non-ASCII value written as is rather than escaped.
            Assert.True(meter.Submit("play", new Dictionary<string, object> { { "n", 1 }, { "name", "片头" } }));
            meter.Shutdown();

            Assert.Equal(new[]
            {
                "VZDirectorSdk\tStartSensors\t" + cache + "\thttp://127.0.0.1:1/sa\tuid-7\t1\t256\t1",
                "VZDirectorSdk\tSensorsLogin\t用户7",
                "VZDirectorSdk\tTrackSensorsMsg\tplay\t{\"n\":1,\"name\":\"片头\"}",
            }, Calls());
        }

        [Fact]
        public void SCMeter2SetsEachPropertyByTypeOnOneEventAndShutsDown()
        {
            IMeter meter = new SCMeter2();
            // The log writes the date through its default string form, so the expected line builds
            // it the same way with "+ when".
            var when = new DateTime(2026, 12, 14, 1, 2, 3);

            Assert.True(meter.Init("http://127.0.0.1:1/sa", false, Path.Combine(dir, "cache2"), "dev-1", true));
            Assert.True(meter.Login("uid-8"));
            // The long 5000000000 becomes 705032704 (5000000000 − 4294967296), and 1.5 produces no
            // line at all.
            Assert.True(meter.Submit("open", new Dictionary<string, object>
            {
                { "ok", true }, { "count", 3 }, { "size", 5000000000L }, { "at", when }, { "title", "新闻" }, { "skipped", 1.5 },
            }));
            meter.Shutdown();

            var calls = Calls();
            Assert.Equal("SensorsSDK\tStartSensors\t" + Path.Combine(dir, "cache2") + "\thttp://127.0.0.1:1/sa\tdev-1\t0\t256\t0", calls[0]);
            Assert.Equal("SensorsSDK\tSensorsLogin\tuid-8", calls[1]);
            // The event key is whatever CreateSensorsEvent logged; every later property, track and
            // destroy line must use that same key.
            var key = calls[2].Split('\t')[2];
            Assert.Equal("SensorsSDK\tCreateSensorsEvent\t" + key, calls[2]);
            // A long goes over cut to 32 bits; a double has no setter and is left out.
            Assert.Equal(new[]
            {
                "SensorsSDK\tsetProtiesNodeBool\t" + key + "\tok\t1",
                "SensorsSDK\tsetProtiesNodeNumber\t" + key + "\tcount\t3",
                "SensorsSDK\tsetProtiesNodeNumber\t" + key + "\tsize\t" + unchecked((int)5000000000L),
                "SensorsSDK\tsetProtiesNodeDateTime\t" + key + "\tat\t" + when,
                "SensorsSDK\tsetProtiesNodeString\t" + key + "\ttitle\t新闻",
                "SensorsSDK\tTrackSensorsEvent\t" + key + "\topen",
                "SensorsSDK\tDestoryEvent\t" + key,
                "SensorsSDK\tShutdown",
            }, calls.Skip(3).ToArray());
        }

        [Fact]
        public void MissingArgumentsThrowBeforeTheSdkIsCalled()
        {
            IMeter meter = new SCMeter2();
            // An empty URL and a null user id both throw ArgumentNullException, as does a null
            // property dictionary in Submit.
            Assert.Throws<ArgumentNullException>(() => meter.Init("", false, Path.Combine(dir, "c"), "u", false));
            Assert.Throws<ArgumentNullException>(() => meter.Init("http://127.0.0.1:1/sa", false, Path.Combine(dir, "c"), null, false));
            Assert.Throws<ArgumentNullException>(() => meter.Submit("e", null));
            Assert.Throws<ArgumentNullException>(() => new SCMeter().Login(""));
            // No log file at all proves that none of the failing calls reached the SDK.
            Assert.False(File.Exists(log));
        }
    }
}
