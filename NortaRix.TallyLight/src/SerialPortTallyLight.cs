/*
 * Sends 9-byte frames to a serial tally device: the seven bytes of FORMAT, carrying a preview byte
 * and a program byte, followed by two CRC bytes from TallyLightUtils. The Send overloads only
 * enqueue frames. A background thread writes at most one frame per 300 ms while the port is open,
 * and a timer retries opening the port every reconnectInterval ms. Init must run on an instance
 * made by the three-argument constructor, which creates the port, queue, timer and thread.
 * Connection state is read straight from SerialPort.IsOpen.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace NortaRix
{
    public class SerialPortTallyLight : AbstractTallyLight
    {
        private SerialPort sp;
        private System.Timers.Timer connectTimer;
        /// <summary>
        /// The placeholders are the preview byte, then the program byte, as two hex digits each.
        /// </summary>
        private const string FORMAT = "EB 90 04 {0} {1} 00 00";
        private ConcurrentQueue<byte[]> bufferQueue;
        private Thread sendThread;
        private bool sendFlag;


        public SerialPortTallyLight(string comPortName, int baud, int reconnectInterval) : this()
        {
            sp = new SerialPort(comPortName, baud);
            connectTimer = new System.Timers.Timer(reconnectInterval);
            connectTimer.Elapsed += ConnectTimer_Elapsed;
            bufferQueue = new ConcurrentQueue<byte[]>();
            // Frames wait in the queue while the port is closed and leave at one per 300 ms pass
            // once it is open.
            sendThread = new Thread(() => {
                byte[] buffer = null;
                while (sendFlag)
                {
                    if (IsConnected() && bufferQueue.TryDequeue(out buffer))
                    {
                        try
                        {
                            sp.Write(buffer, 0, buffer.Length);
                        }
                        catch (Exception)
                        {
                            // The device was lost; the frame is dropped.
                        }
                    }
                    Thread.Sleep(300);
                }
            });
            sendThread.IsBackground = true;


        }
        /// <summary>
        /// Leaves sp, the timer, the queue and the thread null, so Init and the Send overloads need
        /// the three-argument constructor.
        /// </summary>
        public SerialPortTallyLight()
        {
        }
        private void TryOpenAndStartup()
        {
            // A timer tick while the port is already open raises Connected again on every tick,
            // not only when the state changes.
            if (IsConnected())
            {
                OnCallback(new TallyLightEventArgs(TallyLightConnectStatus.Connected));
                return;
            }

            try
            {

                sp.Open();
                if (IsConnected())
                {
                    OnCallback(new TallyLightEventArgs(TallyLightConnectStatus.Connected));
                    // The startup frame is queued after every successful open, so the device
                    // begins from a frame with both bit fields zero.
                    SendStartupData();
                }
                else
                {
                    OnCallback(new TallyLightEventArgs(TallyLightConnectStatus.Connecting));
                }


            }
            catch (Exception ex)
            {
                OnCallback(new TallyLightEventArgs(TallyLightConnectStatus.ConnectError, ex));
                // Runs on a timer or task thread, so the 2 s pause only delays the Connecting
                // report for this attempt.
                Thread.Sleep(2000);
                OnCallback(new TallyLightEventArgs(TallyLightConnectStatus.Connecting));
            }
        }

        private void ConnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TryOpenAndStartup();
        }

        public override void Destory()
        {
            sendFlag = false;
            // Clearing sendFlag before Join lets the send loop exit after its current 300 ms
            // sleep. Frames still queued are not sent.
            sendThread.Join();
            connectTimer.Stop();

            //发送退出数据(一定程度上说让无线抠像地编报错更明显)
            byte[] buffer = TallyLightUtils.hexToBytes(GetStartupData());
            try
            {
                // Written directly because the send thread has already stopped.
                if (IsConnected())
                {
                    sp.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception)
            {
            }
            sp.Close();

            OnCallback(new TallyLightEventArgs(TallyLightConnectStatus.Closed));
        }

        public override void Init()
        {
            // Waits at most 2 s for the first open attempt; the attempt may still be running when
            // Init returns.
            Task.Factory.StartNew(() =>
            {
                TryOpenAndStartup();
            }).Wait(2000);
            connectTimer.Start();
            // sendFlag must be true before the thread starts, otherwise its loop exits at once.
            sendFlag = true;
            sendThread.Start();
        }

        private string GetStartupData()
        {
            // Both bit fields are zero. This frame is used at shutdown, for light numbers of 0 or
            // less, and for empty arrays.
            string frame = string.Format(FORMAT, "00", "00");

            string[] calcRes = TallyLightUtils.CRCCalc(frame);

            frame = frame + " " + calcRes[0] + " " + calcRes[1];
            return frame;
        }
        public override void SendStartupData()
        {
            Send(TallyLightUtils.hexToBytes(GetStartupData()));
        }
        public override bool IsConnected()
        {
            return sp.IsOpen;
        }

        public override void Send(byte[] buffer)
        {
            bufferQueue.Enqueue(buffer);

            //用来截取数据 最大保存长度为100的发送队列
            // Caps the queue near 100 frames by dropping the oldest, so a long disconnect cannot
            // grow it without limit.
            if (bufferQueue.Count > 100)
            {
                bufferQueue.TryDequeue(out _);
            }
        }

        public override void Send(int tallyLightNumber, int state)
        {

            if (tallyLightNumber <= 0)
            {
                SendStartupData();
                return;
            }
            bool isInput = ((state & 1) == 1);//输入在 程序输出
            bool isPreview = ((state & 2) == 2);//预选在 预选
            // The subtraction binds before the shift: light 3 gives 1 << 2 = 4, hex "04". Lights 1
            // to 8 fit in one byte; from 9 up, the field has three or more digits and hexToBytes
            // throws OverflowException.
            int lightBit = 1 << tallyLightNumber - 1;
            string hex = lightBit.ToString("x2");
            string frame = "";

            // Program (bit 0) wins over preview (bit 1) when both are set; a state with neither
            // bit set sends nothing.
            if (isInput)
            {
                frame = string.Format(FORMAT, "00", hex);
            }
            else if (isPreview)
            {
                frame = string.Format(FORMAT, hex, "00");
            }
            else
            {
                return;
            }

            // Example: light 3 on program gives "EB 90 04 00 04 00 00" followed by the CRC's low
            // and high bytes.
            string[] calcRes = TallyLightUtils.CRCCalc(frame);

            frame = frame + " " + calcRes[0] + " " + calcRes[1];
            Send(TallyLightUtils.hexToBytes(frame));
        }

        public override void Send(int[] tallyLightNumbers, int[] states)
        {
            if (tallyLightNumbers.Length != states.Length)
            {
                throw new ArgumentException("tallightNumbers length no eq states length");
            }

            if (tallyLightNumbers.Length == 0)
            {
                SendStartupData();
                return;
            }

            int previewBits = 0;
            int programBits = 0;

            // All listed lights are combined into one frame, so any light not listed ends up with
            // both bits clear. The 1..8 range of the single-light overload applies here too.
            for (int i = 0; i < tallyLightNumbers.Length; i++)
            {
                int tallyLightNumber = tallyLightNumbers[i];
                int state = states[i];
                int lightBit = 1 << tallyLightNumber - 1;

                bool isInput = ((state & 1) == 1);//输入在 程序输出
                bool isPreview = ((state & 2) == 2);//预选在 预选

                // Program bits go into the second byte and preview bits into the first, consistent
                // with Send(int, int).
                if (isInput)
                {
                    programBits += lightBit;
                }
                else if (isPreview)
                {
                    previewBits += lightBit;
                }
            }

            // Example: light 1 on program and light 2 on preview give preview "02" and program
            // "01".
            string previewHex = previewBits.ToString("x2");
            string programHex = programBits.ToString("x2");

            string frame = string.Format(FORMAT, previewHex, programHex);
            string[] calcRes = TallyLightUtils.CRCCalc(frame);

            frame = frame + " " + calcRes[0] + " " + calcRes[1];
            Send(TallyLightUtils.hexToBytes(frame));

        }

        public override string GetName()
        {
            return sp?.PortName??"";
        }

        public override TallyLightConnectStatus GetConnectStatus()
        {
            // Returns only Connecting or Connected; a null port counts as not open.
            if(!(sp?.IsOpen??false))
            {
                return TallyLightConnectStatus.Connecting;
            }

            return TallyLightConnectStatus.Connected;
        }

        public override void Send(int pinNumber)
        {
            // State 1 sets the program bit, so the frame carries only this lamp's bit.
            Send(pinNumber,1);
        }

        public override Exception GetLastException()
        {
            // Open failures are reported only through the ConnectError callback, which carries the
            // exception.
            return null;
        }
    }
}
