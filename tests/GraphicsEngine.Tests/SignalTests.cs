/*
 * Runs both ends of the two IPC signal channels inside one process. One is the title server and
 * its static client, which exchange a shared handle, the render type and a request to reload the
 * package. The other is the UI server and client, which carry editor loaded and closed notices.
 * Pipe names are made unique with a guid so runs cannot meet each other's pipes.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace GraphicsEngine.Tests
{
    /// <summary>Editor and renderer processes' signals over the IPC pipes (both ends in this process).</summary>
    public class SignalTests
    {
        [Fact]
        public void TitleServerAndClientExchangeHandleRenderTypeAndReload()
        {
            string pipe = "ge-tests-" + Guid.NewGuid().ToString("N");
            using (var f = new TestFactory())
            using (var inst = TestUtil.MakeTitle(f, ""))
            using (var server = new SignalGTTitleServer(pipe))
            {
                // The client's static Instance is expected to be the title just made.
                Assert.Same(inst, SignalGTTitleClient.Instance);
                var renderType = new ManualResetEventSlim();
                var reload = new ManualResetEventSlim();
                server.OnRenderTypeChanged += (s, e) => renderType.Set();
                server.OnReloadZip += (s, e) => reload.Set();
                // The handle is queued before Start, so it goes out with INIT, and the client is
                // checked for the same value.
                server.SendSharedHandle(new IntPtr(4242));
                server.Start();
                try
                {
                    // INIT brings the handle; the client answers with its render type
                    SignalGTTitleClient.Initialization(pipe);
                    Assert.True(TestUtil.WaitFor(() => SignalGTTitleClient.SharedHandle == new IntPtr(4242)));
                    Assert.True(renderType.Wait(60000));
                    Assert.True(server.RenderType);

                    // The reload request makes the server write the title to GTZipPath, which must
                    // open with the same text; the file is deleted afterwards.
                    Assert.True(SignalGTTitleClient.SendReloadGTZip());
                    Assert.True(reload.Wait(60000));
                    var result = new OpenResult();
                    using (var copy = f.OpenInstance(server.GTZipPath, result))
                    {
                        Assert.True(result.IsOK, result.Message);
                        Assert.Equal("Hello", TestUtil.Find<TextObject>(copy.Composition, "Title").Text);
                    }
                    File.Delete(server.GTZipPath);
                }
                finally
                {
                    // Release runs even if an assertion fails, so the static client state does not
                    // carry over.
                    SignalGTTitleClient.Release();
                }
            }
        }

        [Fact]
        public void UIClientTellsTheServerThatTheEditorLoadedAndClosed()
        {
            // The pipe name is set in the environment before the server and client are created, so
            // both pick up this name.
            Environment.SetEnvironmentVariable("SIGNAL_UI_PIPE_NAME", "ge-tests-ui-" + Guid.NewGuid().ToString("N"));
            var server = new SignalUIServer();
            var got = new System.Collections.Concurrent.BlockingCollection<SignalUIPacket>();
            server.PacketHandler += (s, p) => got.Add(p);
            SignalUIClient.Current.OnEditorLoad(7, 99);
            SignalUIClient.Current.OnEditorClosed(7);
            // Packets come through a BlockingCollection with a timeout, in the order sent: Loaded
            // carries source id 7 and value 99, then Closed.
            Assert.True(got.TryTake(out var loaded, 60000));
            Assert.Equal(SignalUIType.Loaded, loaded.type);
            Assert.Equal(7, loaded.SourceId);
            Assert.Equal(99L, loaded.l1);
            Assert.True(got.TryTake(out var closed, 60000));
            Assert.Equal(SignalUIType.Closed, closed.type);
        }
    }
}
