/*
 * Broadcasts a 12-byte UDP frame to port 54321 every 300 ms, built from two sets of numbers from 0
 * to 11 for outputs and previews. Send(int[], int[]) only rebuilds the shared volatile buffer. The
 * loop started by Init sends whatever buffer holds, and sends nothing until the first build.
 * Status stays Connected because nothing in the class changes it, and send errors only update
 * LastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix
{

    [OtherTallyLight(1, "纳雅网口协议", "nayaUDP", typeof(UDPNaYaTallyLight))]
    public class UDPNaYaTallyLight : AbstractTallyLight, IOtherTallyLight
    {

        public Exception LastException { get; private set; }
        public TallyLightConnectStatus Status { get; private set; } = TallyLightConnectStatus.Connected;
        private Task loopTask;
        private bool running;
        private CancellationTokenSource tokenSource;

        public override void Destory()
        {
            SendStartupData();
            running = false;
            // Sends the all-zero frame once, then waits up to 1 s for the loop to see running =
            // false.
            if (loopTask?.Wait(1000) == false)
            {
                tokenSource?.Cancel();
            }
        }

        public override TallyLightConnectStatus GetConnectStatus()
        {
            return Status;
        }

        public override Exception GetLastException()
        {
            return LastException;
        }

        public override string GetName()
        {
            return "nayaUDP";
        }

        public override void Init()
        {
            running = true;
            this.tokenSource = new CancellationTokenSource();
            this.loopTask = new Task(sendLoop, tokenSource.Token);
            this.loopTask.Start();
        }
        void sendLoop()
        {
            try
            {
                while (running)
                {

                    // Reads the field on each pass, so a frame rebuilt by Send goes out within
                    // about 300 ms and repeats until it is replaced.
                    SendUDPMessage(buffer);
                    Thread.Sleep(300);
                }
            }
            catch { }
        }
        public override bool IsConnected()
        {
            return Status == TallyLightConnectStatus.Connected;
        }

        public override void Send(byte[] buffer)
        {
        }

        public override void Send(int tallyLightNumber, int state)
        {
        }

        public override void Send(int pinNumber)
        {
        }

        public override void Send(int[] outputs, int[] previews)
        {
            // Builds 24 flags: positions 0 to 11 mark output numbers 0 to 11, and positions 12 to
            // 23 mark preview numbers 0 to 11. Other numbers are ignored.
            int i = 24;
            List<int> result = new List<int>();
            for (int x = 0; x < i; x++)
            {
                if (x < 12)
                {
                    if (outputs.Contains(x))
                    {
                        result.Add(1);
                    }
                    else
                    {
                        result.Add(0);
                    }
                }
                else
                {
                    if (previews.Contains(x - 12))
                    {
                        result.Add(1);
                    }
                    else
                    {
                        result.Add(0);
                    }

                }
            }
            // After the reverse, output 0 is the least significant bit and preview 11 the most
            // significant. Example: outputs {1} and previews {0} give 2 + 4096 = 0x1002, padded to
            // "001002" and split into "00 10 02".
            result.Reverse();
            string s = Convert.ToInt32(string.Join("", result), 2).ToString("X");
            // 24 bits never need more than six hex digits, so padding always yields exactly three
            // bytes.
            s = s.PadLeft(6, '0');
            string newS = "";
            for (var x = 0; x < s.Length; x = x + 2)
            {
                newS = newS + s[x] + s[x + 1] + " ";
            }
            newS = newS.Trim(' ');
            // Nine fixed header bytes plus the three flag bytes make the 12-byte frame.
            s = "00 0C 00 00 00 00 F7 C2 00 " + newS;
            System.Diagnostics.Trace.WriteLine(s);
            buffer = TallyLightUtils.hexToBytes(s);
        }

        /// <summary>
        /// Written by Send on the caller's thread and read by the loop thread.
        /// </summary>
        private volatile byte[] buffer;
        void SendUDPMessage(byte[] buffer)
        {

            if (buffer != null)
            {
                try
                {
                    // Each frame uses a new socket with broadcast enabled, sent to the limited
                    // broadcast address.
                    using (Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        IPEndPoint ipPoint = new IPEndPoint(IPAddress.Broadcast, 54321);//将IP和端口号绑定到网络节点point

                        clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                        clientSocket.SendTo(buffer, ipPoint);

                        System.Diagnostics.Trace.WriteLine("Send naya completed");
                        clientSocket.Shutdown(SocketShutdown.Both);

                    }

                }
                catch (Exception ex)
                {
                    // The error is kept for GetLastException, and the loop keeps sending.
                    LastException = ex;
                }
            }

        }

        public override void SendStartupData()
        {
            // Empty arrays give an all-zero flag frame, which is sent immediately rather than
            // waiting for the loop.
            Send(new int[] { }, new int[] { });
            SendUDPMessage(buffer);
        }
    }

}
