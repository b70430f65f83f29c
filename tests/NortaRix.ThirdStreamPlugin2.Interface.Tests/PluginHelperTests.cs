/*
 * Tests PluginHelper<IThirdStream> by compiling a small IThirdStream class with mcs into a fresh
 * temp folder and then reading the helper's FirstProxy. Each test makes its own folders through
 * NewFolder and deletes them in a finally block, so the compiled DLL goes away with the test. The
 * first test also checks that an empty folder gives null and that a second read returns the same
 * instance. The second adds an abstract subclass to the same assembly and checks that the concrete
 * class is still the one picked.
 */
using System;
using System.Diagnostics;
using System.IO;
using NortaRix.ThirdStreamPlugin2.Interface;
using Xunit;

namespace NortaRix.ThirdStreamPlugin2.Interface.Tests
{
    /// <summary>PluginHelper over a folder that holds a plug-in the test compiles into it.</summary>
    public class PluginHelperTests
    {
        /// <summary>
        /// The plug-in source the tests compile. Its constructor stores the Agent it is given, so a
        /// test can check that the helper passed its own agent through. DisplayUrl returns true as
        /// a second sign that a real instance was built.
        /// </summary>
        const string PluginSource = @"
using NortaRix.ThirdStreamPlugin2.Interface;
namespace NortaRix.DemoPlugin
{
    public class DemoStream : IThirdStream
    {
        public DemoStream(Agent agent) { Agent = agent; }
        public Agent Agent { get; private set; }
        public IThirdStream ThirdStream { get { return this; } }
        public IPullPluginLayout CreatePullLayout { get { return null; } }
        public IPushPluginLayout CreatePushLayout { get { return null; } }
        public IPushPlugin Pusher { get { return null; } }
        public IPullPlugin Puller { get { return null; } }
        public bool DisplayUrl { get { return true; } }
        public void Dispose() { }
    }
}";

        public PluginHelperTests()
        {
            // Mono aborts at exit when the runner's first timer is made while the runtime shuts
            // down; one timer made here first avoids that.
            System.Threading.Tasks.Task.Delay(1).Wait();
        }

        static string NewFolder()
        {
            // The N format gives 32 hex digits without dashes, so folders from repeated or
            // parallel runs never share a name.
            var dir = Path.Combine(Path.GetTempPath(), "nortarix-plugin-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void FirstProxyCreatesThePluginInTheFolderWithTheAgentAndNullForAnEmptyFolder()
        {
            var folder = NewFolder();
            var empty = NewFolder();
            try
            {
                var agent = new Agent(null);
                // Checked before anything is compiled: no assembly exists here yet, so FirstProxy
                // must be null.
                Assert.Null(new PluginHelper<IThirdStream>(empty, empty, agent).FirstProxy);

                // The plug-in is built into the folder by Mono's C# compiler.
                var source = Path.Combine(empty, "DemoStream.cs");
                // The source file goes into the empty folder rather than the plug-in folder and is
                // deleted once compiled, so only the DLL sits where the helper looks.
                File.WriteAllText(source, PluginSource);
                var dll = Path.Combine(folder, "NortaRix.DemoPlugin.dll");
                // With UseShellExecute false, mcs starts directly. -r points it at the assembly
                // that declares IThirdStream and Agent, so the plug-in compiles against the same
                // types the helper loads.
                var mcs = Process.Start(new ProcessStartInfo("mcs",
                    $"-target:library -out:\"{dll}\" -r:\"{typeof(IThirdStream).Assembly.Location}\" \"{source}\"")
                { UseShellExecute = false });
                // Two minutes for the compiler, so a hung compile fails the test instead of
                // blocking it. Exit code 0 confirms the DLL was written.
                Assert.True(mcs.WaitForExit(120000));
                Assert.Equal(0, mcs.ExitCode);
                File.Delete(source);

                var helper = new PluginHelper<IThirdStream>(folder, empty, agent);
                var plugin = helper.FirstProxy;
                Assert.NotNull(plugin);
                Assert.Equal("NortaRix.DemoPlugin.DemoStream", plugin.GetType().FullName);
                // The loaded type must come from the DLL just built, not from another copy.
                Assert.Equal(dll, plugin.GetType().Assembly.Location);
                Assert.Same(agent, plugin.Agent);
                Assert.True(plugin.DisplayUrl);
                // A second read of FirstProxy returns the very same object, so the helper keeps
                // its instance instead of creating one per access.
                Assert.Same(plugin, helper.FirstProxy);
            }
            finally
            {
                Directory.Delete(folder, true);
                Directory.Delete(empty, true);
            }
        }

        [Fact]
        public void FirstProxySkipsAnAbstractPluginClass()
        {
            var folder = NewFolder();
            try
            {
                var source = Path.Combine(folder, "DemoStream.cs");
                // DemoStreamBase derives from DemoStream, so both classes in this one assembly are
                // IThirdStream, but only DemoStream can be instantiated.
                File.WriteAllText(source, PluginSource + @"
namespace NortaRix.DemoPlugin
{
    public abstract class DemoStreamBase : DemoStream
    {
        public DemoStreamBase(Agent agent) : base(agent) { }
    }
}");
                var mcs = Process.Start(new ProcessStartInfo("mcs",
                    $"-target:library -out:\"{Path.Combine(folder, "NortaRix.AbstractDemoPlugin.dll")}\" -r:\"{typeof(IThirdStream).Assembly.Location}\" \"{source}\"")
                { UseShellExecute = false });
                Assert.True(mcs.WaitForExit(120000));
                Assert.Equal(0, mcs.ExitCode);

                // Here one folder serves as both folder arguments, and the source file is left
                // inside it next to the DLL.
                var plugin = new PluginHelper<IThirdStream>(folder, folder, new Agent(null)).FirstProxy;
                // DemoStream is expected although DemoStreamBase is also an IThirdStream, so the
                // abstract class was passed over.
                Assert.Equal("NortaRix.DemoPlugin.DemoStream", plugin.GetType().FullName);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
