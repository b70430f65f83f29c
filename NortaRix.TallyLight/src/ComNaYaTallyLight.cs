/*
 * Writes tally states to a serial device at 115200 baud as text lines built from output and
 * preview indexes. Callers add lines to a queue, and a background task started by Init drains it
 * while opening the port when needed. On any failure the task records the exception, sets an error
 * status, drops pending lines, closes the port and retries after 3 s. Only Send(int[], int[]) and
 * SendStartupData produce data; the other Send overloads do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix
{
    /// <summary>
    /// Sends text "tally XXXXXXXX" lines at 115200 baud, at most one queued line per 100 ms.
    /// </summary>
    public class ComNaYaTallyLight : AbstractTallyLight
    {
        private TallyLightConnectStatus _status;
        private Exception lastException;
        private bool running;
        public string comPortName { get; private set; }
        private SerialPort sp;
        private CancellationTokenSource tokenSource;
        private Task loopTask;
        /// <summary>
        /// Raises OnCallback only when the value changes. A port that keeps failing to open reports
        /// Connecting, then ConnectError, then Connecting again on each retry.
        /// </summary>
        private TallyLightConnectStatus status
        {
            get { return _status; }
            set
            {
                if (_status == value) { return; }
                _status = value;
                OnCallback(new TallyLightEventArgs(_status));
            }
        }
        public ComNaYaTallyLight(string comPortName)
        {
            this.comPortName = comPortName;
            // A plain Queue is used from caller threads and the loop thread under a lock on itself.
            this.dataQueue = new Queue<string>();
        }
        private Queue<string> dataQueue;
        /// <summary>
        /// Clearing running ends the loop after its current pass, and the loop then closes the
        /// port. The loop never checks the token, so Cancel does not interrupt a pass that is still
        /// sleeping, for example during the 3 s wait after an error.
        /// </summary>
        public override void Destory()
        {
            running = false;
            if (!loopTask.Wait(1000))
            {
                tokenSource.Cancel();
            }
        }

        public override TallyLightConnectStatus GetConnectStatus()
        {
            return status;
        }

        public override Exception GetLastException()
        {
            return lastException;
        }

        public override string GetName()
        {
            return comPortName;
        }

        /// <summary>
        /// Must run before Destory, which waits on the task created here.
        /// </summary>
        public override void Init()
        {
            running = true;
            this.tokenSource = new CancellationTokenSource();
            this.loopTask = new Task(sendLoop, tokenSource.Token);
            this.loopTask.Start();
        }

        public override bool IsConnected()
        {
            return status == TallyLightConnectStatus.Connected;
        }

        void sendLoop()
        {
            while (running)
            {
                try
                {

                    // A null sp means not yet opened or reset by close(), so the loop retries
                    // every 3 s after a failure.
                    if (sp == null)
                    {
                        status = TallyLightConnectStatus.Connecting;
                        sp = new SerialPort(comPortName, 115200);
                        sp.Open();
                        status = TallyLightConnectStatus.Connected;
                    }
                    // Takes at most one line per pass under the lock. The write happens outside
                    // the lock, so callers adding lines are not blocked by a slow serial write.
                    string line = null;
                    lock (dataQueue)
                    {
                        if(dataQueue.Count>0)
                        {
                            line = dataQueue.Dequeue();
                        }
                    }
                    if (line != null)
                    {
                        sp.Write(line);
                    }
                    Thread.Sleep(100);

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                    lastException = ex;
                    // Connected here means the port opened and the failure came from a write. Any
                    // other status means the open itself failed.
                    if (status == TallyLightConnectStatus.Connected)
                    {
                        status = TallyLightConnectStatus.WriteError;
                    }
                    else
                    {
                        status = TallyLightConnectStatus.ConnectError;
                    }

                    // Lines queued before the failure are dropped, and no earlier state is
                    // replayed after reconnecting. Only later Send calls reach the device.
                    lock (dataQueue)
                    {
                        dataQueue.Clear();
                    }
                    close();
                    if (running)
                    {
                        Thread.Sleep(3000);
                    }
                }
            }
            close();
        }
        /// <summary>
        /// sp is set to null even if Close throws, so the next loop pass opens a fresh port.
        /// </summary>
        void close()
        {
            if (sp != null)
            {
                try
                {
                    sp.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                finally
                {
                    sp = null;
                }
            }
        }

        /// <summary>
        /// This overload and the next two are empty, so calls to them send nothing.
        /// </summary>
        public override void Send(byte[] buffer)
        {

        }

        public override void Send(int tallyLightNumber, int state)
        {

        }

        public override void Send(int pinNumber)
        {

        }

        /// <summary>
        /// Builds 24 bits: bits 0-11 for outputs 0-11 and bits 12-23 for previews 0-11; numbers 12
        /// and up are ignored. Example: outputs {0} and previews {1} give 0x2001 and "tally
        /// 00002001".
        /// </summary>
        public override void Send(int[] outputs, int[] previews)
        {
            
            int bitCount = 24;
            List<int> bits = new List<int>();
            for (int x = 0; x < bitCount; x++)
            {
                if (x < 12)
                {
                    if(outputs.Contains(x))
                    {
                        bits.Add(1);
                    }
                    else
                    {
                        bits.Add(0);
                    }
                }
                else
                {
                    if(previews.Contains(x-12))
                    {
                        bits.Add(1);
                    }
                    else
                    {
                        bits.Add(0);
                    }

                }
            }
            // Reversing puts index 0 last, so it becomes the least significant bit of the base-2
            // parse.
            bits.Reverse();
            // The largest 24-bit value fits in an int, and "X" gives uppercase hex padded to 8
            // digits. Example: outputs {3, 11} and previews {0} set bits 3, 11 and 12, giving
            // 0x1808 and "tally 00001808".
            string hex = Convert.ToInt32(string.Join("",bits), 2).ToString("X");
            hex=hex.PadLeft(8,'0');
            string line = string.Format("tally {0}\r\n",hex);
            System.Diagnostics.Trace.WriteLine(line);
            lock (dataQueue)
            {
                this.dataQueue.Enqueue(line);
            }
        }

        /// <summary>
        /// This line is the same one Send(int[], int[]) builds from two empty arrays.
        /// </summary>
        public override void SendStartupData()
        {
            lock (dataQueue)
            {
                this.dataQueue.Enqueue("tally 00000000\r\n");
            }
        }

    }
}
