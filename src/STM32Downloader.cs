/*
 * Runs one firmware transfer over a serial port as a chain of phases. It opens the port and pulses
 * the control lines, waits for a first reply, handshakes, erases, announces a page count, sends
 * 512-byte pages, then sends two run commands and closes the port. Each phase sets mState, sends a
 * framed command, and polls until replies decoded by Packet move mState on; the timer ends a
 * stalled phase by writing Error. Bytes reach the parser both from the port's DataReceived thread
 * and from ReadSerial on the caller's thread, serialised by the mutex.
 */
using Eto.Forms;
using System;
using System.Text;
using System.Timers;
using System.IO.Ports;
using System.Threading;

namespace SerialConnection
{
    /// <summary>
    /// Lost, Connecting, Erase and Flash are the states a poll loop waits on; Idel means the last
    /// command was acknowledged, and Error ends the run.
    /// </summary>
    public enum STM32Status
    {
        Lost,
        Connecting,
        Idel,
        Erase,
        Flash,
        RunApp,
        Error
    }

    public class STM32Downloader
    {
        /// <summary>
        /// Every page written is exactly this many bytes; a short last page is padded with 0xFF.
        /// </summary>
        private const int PAGE_SIZE = 512;
        /// <summary>
        /// Receives the text and a whole percent from 0 to 100 after each acknowledged page.
        /// </summary>
        public Action<string, int> DownloadProgressChanged;
        public Action<string> ErrorMesChanged;
        public Action<string> EventDownloadMesage;

        public SerialPort mSerial { get; private set; }
        /// <summary>
        /// Scratch fields shared by both reading paths, used only while the mutex is held.
        /// </summary>
        private int mBytesToRead;
        private byte[] mBuffer;
        private STM32Status mState;
        private System.Timers.Timer mTimer;

        private readonly Mutex mut = new Mutex();
        Packet inPacket;

        public STM32Downloader(SerialPort mSerial)
        {
            this.mSerial = mSerial;
            this.mSerial.DataReceived += mSerial_DataReceived;

            inPacket = new Packet();
            inPacket.DataReceived += InPacket_DataReceived;

            mTimer = new System.Timers.Timer();
            mTimer.Enabled = false;
            // 15000 ms. Stop followed by Start restarts the full interval, so each phase and each
            // page gets its own 15 seconds.
            mTimer.Interval = 15000;
            mTimer.Elapsed += new ElapsedEventHandler(mTimer_Tick);
        }

        /// <summary>
        /// Maps each two-byte reply to a new mState according to the current phase. In Lost only 55
        /// AA is accepted and in Connecting only 01 FF; in any other state, a reply starting 02 or
        /// 04 gives Idel when its second byte is FF and Error otherwise. Other replies leave mState
        /// unchanged. Runs on whichever thread fed the parser.
        /// </summary>
        private void InPacket_DataReceived(object sender, EventArgs e)
        {
            byte[] buffer = inPacket.Payload();
            if (buffer.Length >= 2)
            {
                if (mState == STM32Status.Lost)
                {
                    if (buffer[0] == 0x55 && buffer[1] == 0xAA)
                    {
                        mState = STM32Status.Connecting;
                    }
                    else
                    {
                        mState = STM32Status.Error;
                    }
                }
                else if (mState == STM32Status.Connecting)
                {
                    if (buffer[0] == 0x01 && buffer[1] == 0xff)
                    {
                        mState = STM32Status.Idel;
                    }
                    else
                    {
                        mState = STM32Status.Error;
                    }
                }
                else if (buffer[0] == 0x02)
                {
                    if (buffer[1] == 0xff)
                    {
                        mState = STM32Status.Idel;
                    }
                    else
                    {
                        mState = STM32Status.Error;
                    }
                }
                else if (buffer[0] == 0x04)
                {
                    if (buffer[1] == 0xff)
                    {
                        mState = STM32Status.Idel;
                    }
                    else
                    {
                        mState = STM32Status.Error;
                    }
                }
            }
        }

        private bool OpenSerialPort(string PortName, int BaudRate, int DataBits, StopBits StopBit, Parity parity)
        {
            try
            {
                // All settings, PortName included, are applied before Open, because a port's name
                // can't be changed while it is open.
                mSerial.ReadBufferSize = 2048;
                mSerial.WriteBufferSize = 2048;
                mSerial.BaudRate = BaudRate;
                mSerial.DataBits = DataBits;
                mSerial.Parity = parity;
                mSerial.StopBits = StopBit;
                mSerial.PortName = PortName;
                mSerial.Open();

                // After a 100 ms pause, raises DTR and RTS for about 100 ms and then drops both.
                // Any exception, such as a busy or missing port, is reported and turned into
                // false.
                Thread.Sleep(100);
                mSerial.DtrEnable = true;
                mSerial.RtsEnable = true;
                Thread.Sleep(100);
                mSerial.DtrEnable = false;
                mSerial.RtsEnable = false;
                return true;
            }
            catch (Exception ex)
            {
                if (ErrorMesChanged != null)
                {
                    ErrorMesChanged("Can't Open" + string.Format(" {0},{1}", PortName, ex));
                }
                return false;
            }
        }

        private bool CloseSerialPort()
        {
            try
            {
                // A port that is already closed counts as success, so every exit path in Download
                // can call this.
                if (mSerial != null && mSerial.IsOpen)
                {
                    mSerial.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ErrorMesChanged != null)
                {
                    ErrorMesChanged("Can't Close Serial Port" + string.Format(".{0}", ex));
                }
                return false;
            }
        }

        public bool Download(string port, byte[] buffer, long length)
        {
            // Set before the port opens, because replies can start arriving as soon as it does and
            // the first wait loop polls on Lost.
            mState = STM32Status.Lost;

            // 500000 baud, 8 data bits, no parity, one stop bit. A failed open is reported twice:
            // once with the exception from OpenSerialPort and once here.
            if (!OpenSerialPort(port, 500000, 8, StopBits.One, Parity.None))
            {
                if (ErrorMesChanged != null)
                {
                    ErrorMesChanged("Can't open port " + port);
                }
                return false;
            }

            try
            {
                //reset and enter bootloader
                mTimer.Start();
                while (mState == STM32Status.Lost)
                {
                    // RunIteration lets the UI show queued label and progress changes while this
                    // method holds the thread that called it; ReadSerial polls the port directly
                    // as well as relying on the DataReceived event.
                    Application.Instance.RunIteration();

                    ReadSerial();

                    Thread.Sleep(10);
                }
                mTimer.Stop();

                // The loop ends when a reply has set Connecting or Error, or when the timer has
                // written Error.
                if (mState == STM32Status.Error)
                {
                    if (ErrorMesChanged != null)
                    {
                        ErrorMesChanged("Can't connect to bootloader");
                    }
                    CloseSerialPort();
                    return false;
                }

                if (EventDownloadMesage != null)
                {
                    EventDownloadMesage("bootloader found");
                }

                Application.Instance.RunIteration();
                Thread.Sleep(50);

                //connect
                mState = STM32Status.Connecting;
                // mState is set to Connecting even if it is already there, then the 01 command is
                // sent; only a 01 FF reply moves it to Idel.
                SendShakeHand();
                mTimer.Start();
                while (mState == STM32Status.Connecting)
                {
                    Application.Instance.RunIteration();

                    ReadSerial();

                    Thread.Sleep(50);
                }
                mTimer.Stop();

                if (mState == STM32Status.Error)
                {
                    if (ErrorMesChanged != null)
                    {
                        ErrorMesChanged("Can't connect to bootloader");
                    }
                    CloseSerialPort();
                    return false;
                }

                if (EventDownloadMesage != null)
                {
                    EventDownloadMesage("bootloader connected");
                }

                Application.Instance.RunIteration();
                Thread.Sleep(200);

                // For about 400 ms plus read time, feeds any further bytes to the parser while
                // mState is Idel, so they are consumed before the erase phase starts.
                for (int i = 0; i < 20; i++)
                {
                    ReadSerial();
                    Thread.Sleep(20);
                }

                // Set before the erase command, so a reply handled on the DataReceived thread is
                // judged against Erase. Idel is the only state accepted after the wait.
                mState = STM32Status.Erase;

                SendEraseFlash();

                if (EventDownloadMesage != null)
                {
                    EventDownloadMesage("Erasing flash");
                }

                ReadSerial();
                Thread.Sleep(100);

                mTimer.Start();
                while (mState == STM32Status.Erase)
                {
                    Application.Instance.RunIteration();
                    ReadSerial();
                    Thread.Sleep(20);
                }
                mTimer.Stop();

                if (mState != STM32Status.Idel)
                {
                    if (ErrorMesChanged != null)
                    {
                        ErrorMesChanged("Erase flash fail");
                    }
                    CloseSerialPort();
                    return false;
                }

                if (EventDownloadMesage != null)
                {
                    EventDownloadMesage("Downloading");
                }

                Application.Instance.RunIteration();
                Thread.Sleep(100);

                // Rounds up to whole pages: 1300 bytes gives 2 full pages plus a 276-byte
                // remainder, so 3.
                int totalPackets = (int)(length / PAGE_SIZE) + (length % PAGE_SIZE > 0 ? 1 : 0);
                int currentPacket = 0;

                // No reply is awaited here. A 04 reply arriving in the next 200 ms sets Idel or
                // Error, and Error stops the page loop before any page is sent.
                SendBeginFlash(totalPackets);

                Application.Instance.RunIteration();
                Thread.Sleep(200);

                while (currentPacket < totalPackets && mState != STM32Status.Error)
                {
                    byte[] packet = new byte[PAGE_SIZE];

                    // The bytes left in the file, capped at 512: for 1300 bytes the third page
                    // copies 276 and fills the remaining 236 with 0xFF.
                    long currentLen = length - (currentPacket * PAGE_SIZE) < PAGE_SIZE ? (length - (currentPacket * PAGE_SIZE)) : PAGE_SIZE;
                    Buffer.BlockCopy(buffer, currentPacket * PAGE_SIZE, packet, 0, (int)currentLen);
                    for (int i = (int)currentLen; i < PAGE_SIZE; i++)
                    {
                        packet[i] = 0xff;
                    }

                    // Set before the raw page goes out, with no start bytes, so that a fast
                    // acknowledgement handled on the DataReceived thread is not overwritten by
                    // this assignment.
                    mState = STM32Status.Flash;
                    mSerial.Write(packet, 0, PAGE_SIZE);


                    mTimer.Start();
                    // Only a reply starting 02 or 04 ends this wait; any other first byte leaves
                    // mState at Flash until the timer fires.
                    while (mState == STM32Status.Flash)
                    {
                        Application.Instance.RunIteration();
                        ReadSerial();
                        Thread.Sleep(20);
                    }
                    mTimer.Stop();

                    if (mState != STM32Status.Idel)
                    {
                        if (ErrorMesChanged != null)
                        {
                            ErrorMesChanged("Flashing fail");
                        }
                        CloseSerialPort();
                        return false;
                    }

                    Thread.Sleep(50);
                    currentPacket++;
                    // A whole percent after each acknowledged page: with 3 pages it reports 33,
                    // 66, then 100.
                    int progressUpdate = (int)(100.0 * currentPacket / totalPackets);
                    if (DownloadProgressChanged != null)
                    {
                        DownloadProgressChanged("Downloading" + string.Format("... {0}%", progressUpdate), progressUpdate);
                    }
                    Application.Instance.RunIteration();
                
                }

                // Catches an Error set while waiting after the begin-flash command, which ends the
                // loop without the per-page check. With a zero-length file no page is sent, and
                // the Idel left by the erase phase passes.
                if (mState != STM32Status.Idel)
                {
                    if (ErrorMesChanged != null)
                    {
                        ErrorMesChanged("Flashing fail");
                    }
                    CloseSerialPort();
                    return false;
                }

                Application.Instance.RunIteration();
                Thread.Sleep(100);

                // The run command is written twice, 100 ms apart, with no reply awaited; each call
                // sets mState back to Lost.
                RunFirmware();

                Application.Instance.RunIteration();
                Thread.Sleep(100);

                RunFirmware();

                Application.Instance.RunIteration();
                Thread.Sleep(100);

                if (!CloseSerialPort())
                {
                    if (ErrorMesChanged != null)
                    {
                        ErrorMesChanged("Can't close port " + port);
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // A write or read that fails midway, as when the board is unplugged, still stops
                // the timer and closes the port, so the next download can open it.
                mTimer.Stop();
                if (ErrorMesChanged != null)
                {
                    ErrorMesChanged("Download fail" + string.Format(".{0}", ex.Message));
                }
                CloseSerialPort();
                return false;
            }
        }

        /// <summary>
        /// Writes the framed F2 command and sets mState back to Lost without waiting for a reply.
        /// </summary>
        private void Reset()
        {
            PayloadStruct pay = new PayloadStruct(0xf2);
            byte[] data = pay.Buffer();
            mSerial.Write(data, 0, data.Length);
            mState = STM32Status.Lost;
        }

        private void RunFirmware()
        {
            PayloadStruct pay = new PayloadStruct(0xf3);
            byte[] data = pay.Buffer();
            mSerial.Write(data, 0, data.Length);
            mState = STM32Status.Lost;
        }

        private void SendShakeHand()
        {
            PayloadStruct pay = new PayloadStruct(0x01);
            byte[] data = pay.Buffer();
            mSerial.Write(data, 0, data.Length);
        }

        private void SendEraseFlash()
        {
            PayloadStruct pay = new PayloadStruct(0x02);
            byte[] data = pay.Buffer();
            mSerial.Write(data, 0, data.Length);
        }

        private void SendBeginFlash(long pageCount)
        {
            // GetBytes on a long gives eight bytes in host byte order, and only the first four are
            // kept. On a little-endian host, 300 pages becomes 04 2C 01 00 00, framed to seven
            // bytes.
            byte[] count = BitConverter.GetBytes(pageCount);

            byte[] data = new byte[5];
            data[0] = 0x04;
            Buffer.BlockCopy(count, 0, data, 1, count.Length < 4 ? count.Length : 4);

            PayloadStruct pay = new PayloadStruct(data);
            byte[] buffer = pay.Buffer();

            mSerial.Write(buffer, 0, buffer.Length);
        }

        private void mSerial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The mutex keeps this handler and ReadSerial from feeding the parser at the same
            // time.
            mut.WaitOne();
            mBytesToRead = mSerial.BytesToRead;
            mBuffer = new byte[mBytesToRead];
            mSerial.Read(mBuffer, 0, mBytesToRead);

            for (int i = 0; i < mBytesToRead; i++)
            {
                inPacket.Receiver(mBuffer[i]);
            }
            mut.ReleaseMutex();
        }

        /// <summary>
        /// Called from the poll loops on the caller's thread. The finally block releases the mutex
        /// even if Read throws, so the DataReceived handler is not left blocked.
        /// </summary>
        private void ReadSerial()
        {
            mut.WaitOne();
            try
            {
                mBytesToRead = mSerial.BytesToRead;
                if (mBytesToRead > 0)
                {
                    mBuffer = new byte[mBytesToRead];
                    mSerial.Read(mBuffer, 0, mBytesToRead);

                    for (int i = 0; i < mBytesToRead; i++)
                    {
                        inPacket.Receiver(mBuffer[i]);
                    }
                }
            }
            finally
            {
                mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; its write of Error is what ends whichever poll loop is
        /// waiting. A tick that comes in after Stop is ignored, so it cannot fail the next phase.
        /// </summary>
        private void mTimer_Tick(object sender, EventArgs e)
        {
            if (mTimer.Enabled)
            {
                mState = STM32Status.Error;
            }
        }
    }
}
