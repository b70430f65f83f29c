/*
 * Drives digital pins on an Arduino over a serial port, using Firmata-style frames, from one
 * background loop. Callers only enqueue 3-byte frames into a synchronized queue and record the
 * desired pin states in flags. sendLoop owns the port: it opens the port once the name appears,
 * waits for a reply, queues pin setup and the remembered states, then every 100 ms drains the
 * queue or resends the last frame when idle. Port failures close the port, and the loop retries
 * after 3 s. Status changes reach the Callback event through the status setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix
{
    public class ArduinoTallyLight:AbstractTallyLight
    {
        /// <summary>
        /// Every SerialPort that sendLoop creates is appended here, one per connection attempt that
        /// reaches the open step.
        /// </summary>
        public List<SerialPort> serialPorts = new List<SerialPort>();

        private SerialPort sp;



        /// <summary>
        /// Current output bits for each 8-pin port, indexed by calc's portIndex, so 16 entries
        /// cover pins up to 127. calc sends the whole port byte from this array, so it must persist
        /// between frames.
        /// </summary>
        private int[] pinData;
        /// <summary>
        /// Desired on/off state per pin at index pin - 1, replayed by preinstall(false) after each
        /// reconnect.
        /// </summary>
        private bool[] flags;
        public int MaxPin { get { return maxPin; } }
        private int maxPin;
        private Task loopTask;
        private CancellationTokenSource tokenSource;
        private bool stop;
        private Queue dataQueue;

        public string comPortName { get; }
        /// <summary>
        /// The setter raises Callback only when the value changes, so the retry loop's repeated
        /// Connecting assignments produce one event.
        /// </summary>
        private TallyLightConnectStatus status { 
            get { return _status; }
            set {
                if (_status == value) { return; }
                _status = value;
                OnCallback(new TallyLightEventArgs(_status)); 
            }
        }
        public Exception LastException {
            get { return lastException;}
            set { lastException = value;  }
        }

        private TallyLightConnectStatus _status;
        private byte[] lastFrame;
        public ArduinoTallyLight(string comPortName,int maxPin) 
        {
            this.maxPin = maxPin;
            this.comPortName = comPortName;
            flags = new bool[maxPin];
            this.pinData = new int[16];
            this.stop = false;
            this.dataQueue = Queue.Synchronized(new Queue());
            this.status = TallyLightConnectStatus.Connecting;
        }
        bool destory = false;
        public override void Destory()
        {
            // Queues off frames for every pin before stopping. The loop's finally block also
            // queues all-off frames if the port is still open.
            SendStartupData();
            Dispose();

        }

        public override string GetName()
        {
            return comPortName;
        }

        public override TallyLightConnectStatus GetConnectStatus()
        {
            return status;
        }

        public override void Init()
        {
            tokenSource = new CancellationTokenSource();
            // sendLoop does all the connecting, so Init returns at once and the status stays
            // Connecting until the first open succeeds.
            loopTask = new Task(sendLoop, tokenSource.Token);
            loopTask.Start();

        }

        public override bool IsConnected()
        {
            return status == TallyLightConnectStatus.Connected;
        }

        public override void Send(byte[] buffer)
        {
            dataQueue.Enqueue(buffer);
        }

        public override void Send(int tallyLightNumber, int state)
        {
           
        }

        /// <summary>
        /// Only tallyLightNumbers is used; states is ignored, and a pin is on when its number is in
        /// the array. Pin 0 is outside 1..maxPin and calc drops it.
        /// </summary>
        public override void Send(int[] tallyLightNumbers, int[] states)
        {
            // Index i runs from 0 to maxPin, so every pin from 1 to maxPin gets an explicit frame,
            // on or off.
            for (int i = 0; i <= maxPin; i++)
            {
                Send(i, tallyLightNumbers.Contains(i));
            }
        }

        public override void SendStartupData()
        {
            // No pin is numbered 0, so this queues an off frame for every pin from 1 to maxPin.
            Send(0);
        }

        void preinstall(bool allOff)
        {
            // With allOff true, off frames are queued without touching flags, so the remembered
            // states survive for the next connection.
            for (int i = 1; i <= maxPin; i++)
            {
                if (allOff)
                {
                    dataQueue.Enqueue(calc(i, false));
                }
                else
                {
                    dataQueue.Enqueue(calc(i, flags[i - 1]));
                }
            }
        }

        void pingpong()
        {
            // Sends the query up to 20 times, 500 ms apart (about 10 s), and returns as soon as
            // any byte is waiting; the reply itself is left unread. If there is no reply, or if
            // stop is set, it throws, and sendLoop's catch records that as ConnectError.
            for (var i = 1; !stop && i < 21; i++)
            {
                byte[] versionQuery = new byte[] {0xF0, 0x79, 0xF7 };
                sp.Write(versionQuery, 0, versionQuery.Length);
                Thread.Sleep(500);

                if (sp.BytesToRead > 0)
                {
                    return;
                }

            }

            throw new Exception("等待Firmata版本响应超时");
        }

        private void close()
        {
            // Each step is guarded separately so that a failing DiscardInBuffer or Close still
            // leads to Dispose and sp = null, which makes sendLoop reopen the port on its next
            // pass.
            if (sp != null)
            {
                try
                {
                    if (sp.IsOpen)
                    {
                        try
                        {
                            sp.DiscardInBuffer();
                        }
                        catch { }
                        
                        sp.Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                finally
                {
                    try
                    {
                        sp.Dispose();
                    }
                    catch { }
                    sp = null;
                }
            }
        }

        void pre()
        {
            // Queues one 3-byte pin-mode frame per pin from 1 to maxPin, ahead of the state frames
            // that preinstall adds.
            for (int i = 1; i <= maxPin; i++)
            {
                byte[] pinModeMessage = new byte[] {0xf4, (byte)i, 0x01};
                dataQueue.Enqueue(pinModeMessage);
            }
        }

        void sendAction()
        {
            // Drains the queue, and lastFrame keeps the last frame written so the loop can repeat it
            // when idle.
            while (dataQueue.Count > 0)
            {
                lastFrame = (byte[])dataQueue.Dequeue();
                sp.Write(lastFrame, 0, lastFrame.Length);
            }
        }

        void sendLoop()
        {
            try
            {
                while (!stop)
                {
                    try
                    {

                        // sp is null at start and after every close, so this block handles both
                        // the first connection and each reconnect.
                        if (sp == null)
                        {
                            status = TallyLightConnectStatus.Connecting;
                            // Polls every 2 s until the OS lists the port name, without opening
                            // anything.
                            if (!SerialPort.GetPortNames().Contains(comPortName))
                            {
                                Thread.Sleep(2000);
                                continue;
                            }


                            var port = new SerialPort(comPortName, 57600);
                            this.serialPorts.Add(port);
                            this.sp = port;
                            this.sp.Open();

                            pingpong();

                            // Clearing drops frames queued while disconnected. The current states
                            // are rebuilt from flags by preinstall(false), which runs after pre.
                            dataQueue.Clear();
                            pre();
                            preinstall(false);
                            status = TallyLightConnectStatus.Connected;
                        }





                        // When idle, the last frame is rewritten every 100 ms, so a lost port
                        // still raises an exception here even when nothing new is queued.
                        if (dataQueue.Count == 0 && lastFrame != null)
                        {
                            sp.Write(lastFrame, 0, lastFrame.Length);
                        }
                        else
                        {
                            sendAction();
                        }


                        Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                        // A failure while Connected counts as a write error; otherwise the open or
                        // the reply check failed.
                        if (status == TallyLightConnectStatus.Connected)
                        {
                            LastException = ex;
                            status = TallyLightConnectStatus.WriteError;
                        }
                        else
                        {
                            LastException = ex;
                            status = TallyLightConnectStatus.ConnectError;
                        }

                        // Queued frames are dropped; after reconnect the pin states come back from
                        // flags.
                        dataQueue.Clear();
                        close();
                        if (!stop)
                        {
                            // The pause is skipped when stopping, so the finally block runs
                            // promptly.
                            Thread.Sleep(3000);
                        }

                    }
                }
            }
            finally
            {
                try
                {
                    // On shutdown with an open port, all pins are switched off before closing,
                    // which also clears their bits in pinData through calc.
                    if (sp != null)
                    {
                        if (sp.IsOpen)
                        {
                            preinstall(true);
                            sendAction();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                finally
                {
                    close();
                    status = TallyLightConnectStatus.Closed;
                }

            }

        }

        /// <summary>
        /// Frames are queued and flags updated only for pins 1..maxPin, which keeps flags[index -
        /// 1] in range. Other indexes are ignored without error.
        /// </summary>
        public void Send(int index, bool flag)
        {
            var message = calc(index, flag);
            if (message != null)
            {
                dataQueue.Enqueue(message);
                flags[index - 1] = flag;
            }

        }

        /// <summary>
        /// Builds a 3-byte Firmata digital message for the pin and updates pinData. Returns null for
        /// a pin outside 1..maxPin.
        /// </summary>
        byte[] calc(int pin, bool isOn)
        {
            if (pin<= 0 || pin > maxPin)
            {
                return null;
            }
            // Example: pin 10 gives portIndex 1 and bitMask 1 << 2 = 4, so the header becomes 0x91
            // and bit 2 of port 1 changes.
            int portIndex = pin >>3 &0xF;    // 寄存器（byte）位置
            int bitMask = 1 << (pin  & 7); // 二进制位掩码

            var message = new byte[3];
            if (isOn)
            {
                pinData[portIndex] |= bitMask;
            }
            else
            {
                pinData[portIndex] &= ~bitMask;

            } 

            // 拼装消息：[消息头] [字节数据D0~D6] [字节D7~D13]
            message[0] = (byte)(0x90 | portIndex);  // 报文头 = 0x90 | 寄存器号
            // The port byte is split into 7-bit data bytes. With only pin 7 on, pinData[0] = 0x80,
            // so message[1] = 0x00 and message[2] = 0x01.
            message[1] = (byte)(pinData[portIndex] & 0x7F); // 低7位
            message[2] = (byte)(pinData[portIndex] >> 7);   // 高7位

            return message;
        }

        protected virtual void Dispose(bool disposing)
        {
            // After the first call destory is true, so later calls neither set stop nor wait
            // again.
            if (!destory)
            {
                if (disposing)
                {
                    stop = true;
                    // Waits up to 1 s for the loop to finish, including its all-off shutdown
                    // frames, before cancelling the token.
                    if (!loopTask.Wait(1000))
                    {
                        tokenSource.Cancel();
                    }
                }
            }
            destory = true;
        }

        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Lights only pinNumber. Loop index 0 is rejected by calc.
        /// </summary>
        public override void Send(int pinNumber)
        {
            for (int i = 0; i <= maxPin; i++)
            {
                Send(i, i == pinNumber);
            }

        }
        /// <summary>
        /// Written on the loop thread and read by callers through GetLastException.
        /// </summary>
        private volatile Exception lastException;

        public override Exception GetLastException()
        {
            return lastException;
        }
    }
}
