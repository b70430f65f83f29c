/*
 * Exercises each tally light driver against a peer that sees its raw output: a socat pseudo
 * terminal for the serial drivers and a UDP listener for the network one. A test that needs the
 * pty shim or a private network first calls Child to run itself again alone in a child process. It
 * returns once that child passes and does its real work only inside the child, where the marker
 * variable is set. Expected writes are compared byte for byte, and a driver's state is read
 * through IsConnected, GetConnectStatus or its Callback.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace NortaRix.TallyLight.Tests
{
    /// <summary>
    /// Each driver sends a preview/program state to its peer: the serial ones over a pty pair (in a child
    /// process with the pty shim), the UDP one inside a network namespace of its own.
    /// </summary>
    public class TallyLightTests
    {
        public TallyLightTests()
        {
            // Mono aborts at exit when the runner's first timer is made while the runtime shuts
            // down; one timer made here first avoids that.
            System.Threading.Tasks.Task.Delay(1).Wait();
        }

        /// <summary>
        /// The full method name that Child hands to the runner's -method filter.
        /// </summary>
        static string Name(string method) => typeof(TallyLightTests).FullName + "." + method;

        /// <summary>
        /// "EB 90 04" becomes { 0xEB, 0x90, 0x04 }. Bytes must be separated by single spaces.
        /// </summary>
        static byte[] Hex(string hex) => hex.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();

        static void WaitFor(Func<bool> condition, string what)
        {
            // Checks up to 200 times, 50 ms apart (about 10 s), and then one last check decides.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), what);
        }

        [Fact]
        public void SerialPortTallyLightWritesEB90FramesForProgramAndPreview()
        {
            // In the parent this only runs the child and returns. The asserts below run only in
            // the child.
            if (!Child.IsSerialChild) { Child.RunSerial(Name(nameof(SerialPortTallyLightWritesEB90FramesForProgramAndPreview))); return; }
            using (var peer = new PtyPeer())
            {
                var light = new SerialPortTallyLight(peer.Port, 9600, 1000);
                light.Init();
                Assert.True(light.IsConnected());
                // Init writes the same 9-byte frame that Destory writes later. Each Read takes
                // exactly one frame, so the next Read starts at the next frame.
                Assert.Equal(Hex("EB 90 04 00 00 00 00 AC 9E"), peer.Read(9));
                light.Send(3, 1);
                Assert.Equal(Hex("EB 90 04 00 04 00 00 ED 5F"), peer.Read(9));
                light.Send(3, 2);
                Assert.Equal(Hex("EB 90 04 04 00 00 00 AD AE"), peer.Read(9));
                // Light 1 on program, light 2 on preview.
                light.Send(new[] { 1, 2 }, new[] { 1, 2 });
                Assert.Equal(Hex("EB 90 04 02 01 00 00 FC E6"), peer.Read(9));
                // The two arrays must be the same length. A mismatch throws without writing a
                // frame, since the next Read gets the Destory frame.
                Assert.Throws<ArgumentException>(() => light.Send(new[] { 1, 2 }, new[] { 1 }));
                light.Destory();
                Assert.Equal(Hex("EB 90 04 00 00 00 00 AC 9E"), peer.Read(9));
                Assert.False(light.IsConnected());
            }
        }

        [Fact]
        public void SerialPortTallyLightOutlivesItsDeviceGoingAway()
        {
            if (!Child.IsSerialChild) { Child.RunSerial(Name(nameof(SerialPortTallyLightOutlivesItsDeviceGoingAway))); return; }
            // Not in a using block, because the peer is disposed partway through the test.
            var peer = new PtyPeer();
            var light = new SerialPortTallyLight(peer.Port, 9600, 1000);
            light.Init();
            Assert.Equal(Hex("EB 90 04 00 00 00 00 AC 9E"), peer.Read(9));
            // The port still counts as open, so the send thread's write fails.
            peer.Dispose();
            light.Send(3, 1);
            // No assertion follows. The test passes if the child survives the failing write on the
            // send thread for 2 s and still reports no errors.
            Thread.Sleep(2000);
        }

        [Fact]
        public void SerialPortTallyLightClosesOnDestoryWhenItsPortIsNotOpen()
        {
            // This port does not exist, so the test runs in process with no pty and no child.
            var light = new SerialPortTallyLight("/dev/ttyUSBnrxmissing", 9600, 1000);
            var closed = false;
            // The |= keeps the flag true once any Closed state is seen, whatever states come
            // later.
            light.Callback += (s, e) => closed |= e.state == TallyLightConnectStatus.Closed;
            light.Init();
            Assert.False(light.IsConnected());
            light.Destory();
            Assert.True(closed);
        }

        [Fact]
        public void ComNaYaTallyLightWritesTallyLines()
        {
            if (!Child.IsSerialChild) { Child.RunSerial(Name(nameof(ComNaYaTallyLightWritesTallyLines))); return; }
            using (var peer = new PtyPeer())
            {
                var light = new ComNaYaTallyLight(peer.Port);
                light.Init();
                // Output 0 and preview 1.
                light.Send(new[] { 0 }, new[] { 1 });
                // The line is 16 bytes: "tally ", eight digits, then CR LF.
                Assert.Equal("tally 00002001\r\n", Encoding.ASCII.GetString(peer.Read(16)));
                Assert.True(light.IsConnected());
                // SendStartupData sets every digit back to 0.
                light.SendStartupData();
                Assert.Equal("tally 00000000\r\n", Encoding.ASCII.GetString(peer.Read(16)));
                light.Destory();
            }
        }

        [Fact]
        public void ComNaYaTallyLightClosesItsPortOnDestory()
        {
            if (!Child.IsSerialChild) { Child.RunSerial(Name(nameof(ComNaYaTallyLightClosesItsPortOnDestory))); return; }
            using (var peer = new PtyPeer())
            {
                var light = new ComNaYaTallyLight(peer.Port);
                light.Init();
                light.SendStartupData();
                Assert.Equal("tally 00000000\r\n", Encoding.ASCII.GetString(peer.Read(16)));
                light.Destory();
                // socat ends once the driver closes its end of the pty, so a timeout means the
                // port stayed open.
                Assert.True(peer.Ended(5000), "port still open");
            }
        }

        [Fact]
        public void ArduinoTallyLightDrivesPinsUpToMaxPinAndReplaysThemAfterTheBoardComesBack()
        {
            if (!Child.IsSerialChild) { Child.RunSerial(Name(nameof(ArduinoTallyLightDrivesPinsUpToMaxPinAndReplaysThemAfterTheBoardComesBack))); return; }
            var peer = new PtyPeer();
            // 4 is the highest pin the driver drives.
            var light = new ArduinoTallyLight(peer.Port, 4);
            try
            {
                light.Init();
                // The firmware query must be the first three bytes written.
                Assert.Equal(Hex("F0 79 F7"), peer.Read(3));
                // Any answer to the firmware query counts as a live board.
                peer.Write(Hex("F9 02 05"));
                // ReadUntil skips anything before the pin setup for pins 1 to 4. The four frames
                // right after it are the all-off state.
                peer.ReadUntil(Hex("F4 01 01 F4 02 01 F4 03 01 F4 04 01"));
                Assert.Equal(Hex("90 00 00 90 00 00 90 00 00 90 00 00"), peer.Read(12));
                WaitFor(light.IsConnected, "not connected");

                // Pins 1 and 4 (the highest) on; the last frame is written again while nothing else comes.
                light.Send(new[] { 1, 4 }, new int[0]);
                // Frames may repeat while pins change, so ReadUntil skips up to the first time the
                // final frame follows the pin 1 frame. The extra Read shows that the last frame is
                // written again.
                peer.ReadUntil(Hex("90 02 00 90 12 00"));
                Assert.Equal(Hex("90 12 00"), peer.Read(3));

                // The board goes away and comes back on the same port: the lit pins are sent again.
                var port = peer.Port;
                // Killing socat and removing the link makes the driver's writes fail.
                peer.Dispose();
                WaitFor(() => light.GetConnectStatus() == TallyLightConnectStatus.WriteError, "no write error");
                // Same path, new pty: the driver reopens it, sends the query again, and on an
                // answer restores the pin setup and then the lit-pin frame instead of all-off.
                peer = new PtyPeer(port);
                peer.ReadUntil(Hex("F0 79 F7"));
                peer.Write(Hex("F9 02 05"));
                peer.ReadUntil(Hex("F4 04 01"));
                Assert.Equal(Hex("90 12 00 90 12 00 90 12 00 90 12 00"), peer.Read(12));
                WaitFor(light.IsConnected, "not connected again");

                light.Destory();
                // Destory's writes end with all pins off, and only then does the status turn
                // Closed.
                peer.ReadUntil(Hex("90 10 00 90 00 00"));
                WaitFor(() => light.GetConnectStatus() == TallyLightConnectStatus.Closed, "not closed");
            }
            finally
            {
                // Disposes whichever peer is current. Dispose ignores a socat that has already
                // exited.
                peer.Dispose();
            }
        }

        [Fact]
        public void UDPNaYaTallyLightBroadcastsItsFrameToPort54321()
        {
            // Runs in a child inside a fresh network namespace, where loopback is up and the
            // default route points at it.
            if (!Child.IsNetworkChild) { Child.RunInOwnNetwork(Name(nameof(UDPNaYaTallyLightBroadcastsItsFrameToPort54321))); return; }
            // The broadcast goes out only where loopback is the one interface.
            Assert.All(NetworkInterface.GetAllNetworkInterfaces(), n => Assert.Equal(NetworkInterfaceType.Loopback, n.NetworkInterfaceType));
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Any, 54321)))
            {
                // A missing frame makes Receive fail after 10 s instead of hanging.
                listener.Client.ReceiveTimeout = 10000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                var light = new UDPNaYaTallyLight();
                light.Init();
                Assert.True(light.IsConnected());
                // Output 0 and preview 1; the frame goes out again every 300 ms.
                light.Send(new[] { 0 }, new[] { 1 });
                Assert.Equal(Hex("00 0C 00 00 00 00 F7 C2 00 00 20 01"), listener.Receive(ref from));
                // A second identical frame shows the frame is sent again, not just once.
                Assert.Equal(Hex("00 0C 00 00 00 00 F7 C2 00 00 20 01"), listener.Receive(ref from));
                light.Destory();
                var off = Hex("00 0C 00 00 00 00 F7 C2 00 00 00 00");
                var frame = listener.Receive(ref from);
                // Frames sent before Destory may still be queued, so up to five more are read
                // while looking for the off frame, which differs only in its last two bytes.
                for (int i = 0; i < 5 && !frame.SequenceEqual(off); i++)
                    frame = listener.Receive(ref from);
                Assert.Equal(off, frame);
            }
        }
    }
}
