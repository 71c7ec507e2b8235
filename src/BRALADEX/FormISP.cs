/*
 * Runs a firmware update over a serial port as a state machine driven by replies from the target.
 * The constructor opens the port on a worker thread and sends 0x7F bytes until the target answers.
 * serialPort1_DataReceived gathers incoming bytes in dataReceived, cuts out each complete reply
 * frame and passes it to decode, which picks the next step from the reply's length and command
 * bytes and sends the next request through Send_CMD. The steps go in a fixed order: frequency
 * query, frequency trial, baud change, CMD_UNKNOW, erase, an optional key download, 128-byte code
 * chunks, hardware options, then CMD_RUN. The progress value also shows whether the update is
 * still moving: timer_checkState fails the update when progress stalls, and status decides whether
 * the form may close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace BRALADEX
{
    public partial class FormISP : Form
    {
        //fixed commands
        byte[] CMD_GET_START_AND_CENTER_FREQ = { 0x00, 0x02, 0x00, 0x00, 0x80, 0x00 };//0x0080 is freq factor 1/2 center freq
        /// <summary>
        /// Only the two leading bytes keep these initial values, because decode overwrites all 12
        /// byte pairs before sending this command.
        /// </summary>
        byte[] CMD_SETFREQ = { 0x00, 0x0C,
        0x89, 0x00, 0x8A, 0x01, 0x8B, 0x02, 0x8C, 0x03,
        0x80, 0x00, 0x8E, 0x01, 0x8F, 0x02, 0x90, 0x03,
        0x91, 0x00, 0x92, 0x01, 0x93, 0x02, 0x94, 0x03};
        /// <summary>
        /// decode overwrites bytes 3 and 4 to match the chosen download baud rate before sending. A
        /// rate with no case in the switch keeps the bytes shown here.
        /// </summary>
        byte[] CMD_REHELLO = { 0x01, 0x00, 0x00, 0xFF, 0xF8, 0x01, 0x8B, 0x81 };
        byte[] CMD_UNKNOW = { 0x05, 0x00, 0x00, 0x5A, 0xA5 };
        byte[] CMD_ERASER = { 0x03, 0x00, 0x00, 0x5A, 0xA5 };
        /// <summary>
        /// decode overwrites bytes 33 and 34 with the frequency pair measured closest to 24 MHz
        /// before this is sent as the last command of the update.
        /// </summary>
        byte[] CMD_HARDOPTION = { 0x04, 0x00, 0x00, 0x5A, 0xA5, 0xFF, 0xFF, 0xFF, 0x00, 0xFF, 0xFF, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0xFF, 0x3D, 0x09, 0x00, 0x00, 0x8F, 0x01, 0x01, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x87, 0xBF, 0xF7, 0xFF };//0x3D090000
        byte[] CMD_RUN = { 0xFF };

        //isp related
        byte[] KEY = new byte[256];//placeholder for the 256-byte device key

        /// <summary>
        /// Set once in the constructor. BIN, baudRate and the two flags are read at each step of
        /// decode.
        /// </summary>
        IspConfig ispConfig;
        /// <summary>
        /// Loops until decode sets its Name to "STOP", which happens when the first handshake reply
        /// arrives.
        /// </summary>
        Thread threadSend0x7F;
        /// <summary>
        /// Started after the handshake and stopped, by setting its Name to "STOP", when the
        /// frequency trial reply arrives.
        /// </summary>
        Thread threadSend0xFE;
        /// <summary>
        /// Every path that ends the update sets status before calling Close, so that
        /// Form_ISP_FormClosing does not cancel the close while the state is AT_ISP.
        /// </summary>
        public enum STATUS
        {
            OPEN_FAILED,
            DETECTING,
            PORT_CLOSED_AT_DETECTING,
            AT_ISP,
            ISP_FAILED,
            ISP_SUCCESS,
        }
        /// <summary>
        /// Download rates in bits per second. They match the case values that decode maps into
        /// CMD_REHELLO.
        /// </summary>
        public enum BAUD
        {
            At4800bps = 4800,
            At57600bps = 57600,
            At250Kbps = 250000,
            At500Kbps = 500000,
            At750Kbps = 750000,
            At1Mbps = 1000000
        }
        /// <summary>
        /// needDownloadKey sends the 256-byte KEY before the code. isBinEncryped adds 128 to each
        /// code command byte.
        /// </summary>
        public struct IspConfig
        {
            public byte[] BIN;
            public string portName;
            public int baudRate;
            public bool needDownloadKey;
            public bool isBinEncryped;
        }
        public STATUS status;
        /// <summary>
        /// Receive buffer. It holds bytes that do not yet form a complete frame across DataReceived
        /// events, and it is null when empty.
        /// </summary>
        byte[] dataReceived;

        public FormISP(Point startPosition, IspConfig ispConfig)
        {
            InitializeComponent();
            this.Location = startPosition;
            this.ispConfig = ispConfig;
            new Thread(() =>
            {
                Thread.Sleep(100);

                try
                {
                    serialPort1.PortName = ispConfig.portName;
                    serialPort1.Open();
                    myTextBox1.AddText("Open Port " + ispConfig.portName + " success!");

                    myProgressBar1.progress = 1;
                    threadSend0x7F = new Thread(() =>
                    {
                        status = STATUS.DETECTING;
                        myTextBox1.AddText("Detecting...");
                        int watchdog = 0;
                        // Sends one 0x7F every 10 ms until the target's handshake reply makes
                        // decode stop this loop.
                        while (threadSend0x7F.Name != "STOP")
                        {
                            try
                            {
                                serialPort1.Write(new byte[] { 0x7F }, 0, 1);
                                // The hint is shown once, when the counter passes 300, which is
                                // after roughly 3 s of 10 ms sleeps.
                                if (watchdog++ == 300)
                                {
                                    myTextBox1.AddText("No response...");
                                    myTextBox1.AddText("Please try turn off power then turn on the power.");
                                    myTextBox1.AddText("NOTE: USB connection cannot be removed, just Toggle switch.");
                                }
                            }
                            catch
                            {
                                status = STATUS.PORT_CLOSED_AT_DETECTING;
                                // This runs on a worker thread, so Close is marshalled to the UI
                                // thread with BeginInvoke.
                                this.BeginInvoke((Action)Close);
                            }
                            Thread.Sleep(10);
                        }
                    });
                    threadSend0x7F.Start();
                }
                catch
                {
                    status = STATUS.OPEN_FAILED;
                    // Reached when opening the port fails, for example when the port name is wrong
                    // or the port is busy.
                    this.BeginInvoke((Action)Close);
                }

            }).Start();

        }

        /// <summary>
        /// Runs on the serial port's event thread, so decode and every Send_CMD it triggers also
        /// run there.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Sized once, as more bytes may arrive before the read.
            int bytesToRead = serialPort1.BytesToRead;
            // Bytes arriving later are appended behind any partial frame already in the buffer.
            if (dataReceived == null)
            {
                dataReceived = new byte[bytesToRead];
                serialPort1.Read(dataReceived, 0, bytesToRead);
            }
            else
            {
                byte[] dataCache = new byte[bytesToRead + dataReceived.Length];
                dataReceived.CopyTo(dataCache, 0);
                serialPort1.Read(dataCache, dataReceived.Length, bytesToRead);
                dataReceived = dataCache;
            }

            // Only the first frame in the buffer is decoded per event. Any bytes before its 0x46
            // are dropped when the frame is cut out, and the rest stays buffered.
            if (dataReceived.Contains((byte)0x46) && dataReceived.Contains((byte)0x16))
            {
                int index0X46 = Array.IndexOf(dataReceived, (byte)0x46);
                // The length byte after the header counts the frame minus 2, so the frame ends
                // there even when its body holds 0x16, and it waits until all of it is here. A
                // reply must start with 46 B9 68 00, whereas sent frames carry 0x6A there.
                int index0X16 = index0X46 + 4 < dataReceived.Length ? index0X46 + dataReceived[index0X46 + 4] + 1 : dataReceived.Length;//to support defferent length cmd.
                if (index0X16 < dataReceived.Length && dataReceived[index0X46] == 0x46 && dataReceived[index0X46 + 1] == 0xB9 && dataReceived[index0X46 + 2] == 0x68 && dataReceived[index0X46 + 3] == 0x00)
                {
                    //receivec a full cmd
                    byte[] cmdArray = new byte[index0X16 - index0X46 + 1];
                    // Example: the buffer holds 46 B9 68 00 07 ... with 0x46 at index 0, so the
                    // length byte 7 makes index0X16 = 0 + 7 + 1 = 8, giving a 9-byte frame.
                    Array.Copy(dataReceived, index0X46, cmdArray, 0, index0X16 - index0X46 + 1);
                    this.decode(cmdArray);
                    if (index0X16 == (dataReceived.Length - 1))
                    {
                        dataReceived = null;
                    }
                    else
                    {
                        byte[] data = new byte[dataReceived.Length - index0X16 - 1];
                        Array.Copy(dataReceived, index0X16 + 1, data, 0, dataReceived.Length - index0X16 - 1);
                        dataReceived = data;
                    }
                }
            }
        }
        void decode(byte[] cmdArray)
        {
            // Reply bytes: 0-3 are the header, 4 is the length, 5 onward is the body, and the last
            // three are the checksum and 0x16. Each branch matches the length byte together with
            // the first body byte.
            if (cmdArray[4] == 0x30 && cmdArray[5] == 0x50)//0x30
            {
                // The clock is the 16-bit value at bytes 18-19 times 4800. For example, 5000 gives
                // 24,000,000 Hz.
                myTextBox1.AddText(string.Format("Target MCU Freqency: {0}Hz", (cmdArray[18] * 256 + cmdArray[19]) * 4800));
                threadSend0x7F.Name = "STOP";
                myProgressBar1.progress = 2;


                myTextBox1.AddText("Acquire frequency range...");
                Send_CMD(CMD_GET_START_AND_CENTER_FREQ);
                myProgressBar1.progress = 3;

                //start sending 0xFE
                threadSend0xFE = new Thread(() =>
                {
                    while (threadSend0xFE.Name != "STOP")
                    {
                        Thread.Sleep(10);
                        serialPort1.Write(new byte[] { 0xFE }, 0, 1);
                    };
                });
                threadSend0xFE.Start();

                //set status
                status = STATUS.AT_ISP;

                //start checking if ISP failed
                this.Invoke((Action)(() => { timer_checkState.Enabled = true; }));
            }
            else if (cmdArray[4] == 0x0C && cmdArray[5] == 0x00)//response of 0x02 0x00 0x00 0x00 0x80 0x00
            {
                myProgressBar1.progress = 4;

                // Both frequencies are 16-bit values times 2400. For example, 8500 gives
                // 20,400,000 Hz and 9500 gives 22,800,000 Hz.
                int freq_start = (cmdArray[7] * 256 + cmdArray[8]) * 4800 / 2;
                int freq_center = (cmdArray[9] * 256 + cmdArray[10]) * 4800 / 2;
                myTextBox1.AddText(string.Format("Start frequency: {0}Hz", freq_start));
                myTextBox1.AddText(string.Format("Center frequency: {0}Hz", freq_center));
                float coefficient_f = (freq_center - freq_start) / 128f;
                // Spreads the start-to-center span over 128 steps around the value 128. With the
                // example above, each step is 18,750 Hz, and (24,000,000 - 22,800,000) / 18,750 =
                // 64, so the result is 192.5 + 0.5 cast down to 192 (0xC0).
                byte Cfreq24MHZ = (byte)(((24000000 - freq_center) / coefficient_f) + 0.5 + 128);
                myTextBox1.AddText("24MHz freq parameter: 0x" + ByteToString(Cfreq24MHZ));
                for (int i = 0; i < 12; i++)
                {
                    // The 12 pairs are the parameter minus 1, the parameter itself and the
                    // parameter plus 1, each paired with 0, 1, 2 and 3. With 0xC0 they are BF,00
                    // ... BF,03, C0,00 ... C0,03, C1,00 ... C1,03.
                    CMD_SETFREQ[2 + i * 2] = (byte)((i / 4 - 1) + Cfreq24MHZ);
                    CMD_SETFREQ[2 + i * 2 + 1] = (byte)(i % 4);
                }

                myTextBox1.AddText("Regulating frequency...");
                Send_CMD(CMD_SETFREQ);

                myProgressBar1.progress = 5;
            }
            else if (cmdArray[4] == 0x20 && cmdArray[5] == 0x00)//the CMD_SETFREQ settings before a reset
            {
                myProgressBar1.progress = 6;

                this.threadSend0xFE.Name = "STOP";

                //judge freq setting, which is nearest to 24MHZ
                List<int> freqs = new List<int>();
                List<int> freqOffSets = new List<int>();

                for (int i = 0; i < 3 * 4; i++)
                {
                    // Reads back one measured frequency for each of the 12 trial pairs, in the
                    // same order as CMD_SETFREQ, using the same scale of value times 2400.
                    freqs.Add((cmdArray[7 + i * 2] * 256 + cmdArray[8 + i * 2]) * 4800 / 2);
                }
                foreach (int i in freqs)
                {
                    freqOffSets.Add(Math.Abs(24000000 - i));
                }
                // On a tie, IndexOf returns the first pair with the smallest error.
                int nearestFreqIndex = freqOffSets.IndexOf(freqOffSets.Min());

                myTextBox1.AddText(string.Format("Set freq at: {0}Hz  error: {1}%", freqs[nearestFreqIndex], ((freqs[nearestFreqIndex] - 24000000) * 100d / 24000000)));

                // The same index picks the matching pair out of CMD_SETFREQ, because the replies
                // follow its order.
                CMD_HARDOPTION[33] = CMD_SETFREQ[2 + 2 * nearestFreqIndex];
                CMD_HARDOPTION[34] = CMD_SETFREQ[2 + 2 * nearestFreqIndex + 1];
                myTextBox1.AddText("Use parameter：0x" + ByteToString(CMD_HARDOPTION[33]) + ",0x" + ByteToString(CMD_HARDOPTION[34]));


                switch (ispConfig.baudRate)
                {
                    case 4800: CMD_REHELLO[3] = 0xFB; CMD_REHELLO[4] = 0x1E; break;
                    case 57600: CMD_REHELLO[3] = 0xFF; CMD_REHELLO[4] = 0x98; break;
                    case 250000: CMD_REHELLO[3] = 0xFF; CMD_REHELLO[4] = 0xE8; break;
                    case 500000: CMD_REHELLO[3] = 0xFF; CMD_REHELLO[4] = 0xF4; break;
                    case 750000: CMD_REHELLO[3] = 0xFF; CMD_REHELLO[4] = 0xF8; break;
                    case 1000000: CMD_REHELLO[3] = 0xFF; CMD_REHELLO[4] = 0xFA; break;
                }
                myTextBox1.AddText("Setting Download Baud Rate: " + ispConfig.baudRate.ToString() + "bps...");
                Send_CMD(CMD_REHELLO);

                myProgressBar1.progress = 7;
            }
            else if (cmdArray[4] == 0x07 && cmdArray[5] == 0x01)//sended 0x01 0x00 0x00 0xFF 0xF8 0x01 0x8B 0x81, got response
            {
                myProgressBar1.progress = 8;
                // The port switches rates only after the reply to CMD_REHELLO, which still arrives
                // at the old rate. Every later command goes out at ispConfig.baudRate.
                serialPort1.BaudRate = ispConfig.baudRate;

                myTextBox1.AddText("Unlocking...");
                Send_CMD(CMD_UNKNOW);

                myProgressBar1.progress = 9;
            }
            else if (cmdArray[4] == 0x07 && cmdArray[5] == 0x05)//sended 0x05 0x00 0x00 0x5A 0xA5, got response
            {
                myProgressBar1.progress = 10;

                myTextBox1.AddText("Erasing...");
                Send_CMD(CMD_ERASER);//0x03 0x00 0x00 0x5A 0xA5

                myProgressBar1.progress = 11;
            }
            else if (cmdArray[4] == 0x0E && cmdArray[5] == 0x03)//sended 0x03 0x00 0x00 0x5A 0xA5, got response
            {
                // Progress jumps to 30 here. Key acks then add one each, and code acks recompute
                // it within the range 34 to 97.
                myProgressBar1.progress = 30;

                //start sending code...
                if (ispConfig.needDownloadKey)
                {
                    // For 256 key bytes in 64-byte chunks, progress goes from 31 to 35 by the time
                    // the code starts.
                    myProgressBar1.progress++;

                    keyAddr = 0;

                    myTextBox1.AppendText("Writting Key");
                    Download_key();
                }
                else
                {
                    this.addr = 0;

                    myTextBox1.AppendText("Writting Code...\r\n");
                    Download_code();
                }

            }
            else if (cmdArray[4] == 0x08)
            {

                if (cmdArray[5] == 0x06 && cmdArray[6] == 0x54)
                {
                    myProgressBar1.progress++;

                    myTextBox1.AppendText(">");

                    // Each key ack sends the next chunk. When Download_key returns false, the code
                    // download starts from address 0.
                    if (!Download_key())
                    {
                        addr = 0;
                        myTextBox1.AppendText("\r\nWritting Code");
                        Download_code();
                    }
                }
                else if (cmdArray[5] == 0x02 && cmdArray[6] == 0x54)
                {
                    // Maps the bytes sent onto 34 to 97. For example, 512 of 1024 bytes gives 34 +
                    // 31.5 + 0.5, which truncates to 66.
                    myProgressBar1.progress = (int)(34 + (double)addr / ispConfig.BIN.Length * 100 * 0.63 + 0.5);

                    myTextBox1.AppendText(">");
                    // When all of BIN has been sent, the next step is the hardware option command,
                    // whose ack is handled in the 0x04 branch below.
                    if (!Download_code())
                    {
                        myTextBox1.AddText("\r\nFinal setting...");
                        Send_CMD(CMD_HARDOPTION);//0x04 0x00 0x00 0x5A 0xA5 ....
                        myProgressBar1.progress++;
                    }
                }
                else if (cmdArray[5] == 0x04 && cmdArray[6] == 0x54)//sended 0x04 0x00 0x00 0x5A 0xA5 ...., got response, then send 0xFF to boot
                {
                    myProgressBar1.progress++;

                    myTextBox1.AddText("Bootting...");
                    Send_CMD(CMD_RUN);

                    myTextBox1.AddText(">>>>>>>>>>>>SUCCESS<<<<<<<<<<<<<<<");

                    // Status is set after the port closes and before Close, so
                    // Form_ISP_FormClosing lets the form close.
                    serialPort1.Close();

                    myProgressBar1.progress++;
                    status = STATUS.ISP_SUCCESS;
                    BeginInvoke((Action)Close);
                }


            }
        }
        void Send_CMD(byte[] data)
        {
            // Frame: 46 B9 6A 00, a length byte equal to the total minus 2, the body, a 16-bit
            // big-endian checksum, then 0x16. The 8 extra bytes are the 5-byte head and the 3-byte
            // tail.
            byte[] cmdArray = new byte[data.Length + 8];
            //header and cmd_len
            cmdArray[0] = 0x46;
            cmdArray[1] = 0xB9;
            cmdArray[2] = 0x6A;
            cmdArray[3] = 0x00;
            cmdArray[4] = (byte)(cmdArray.Length - 2);
            for (int i = 0; i < data.Length; i++)
            {
                cmdArray[5 + i] = data[i];
            }
            //checksum
            int sum = 0;
            // The sum runs from byte 2 through the end of the body. For CMD_RUN it is 0x6A + 0x00
            // + 0x07 + 0xFF = 368, so the frame is 46 B9 6A 00 07 FF 01 70 16.
            for (int i = 2; i < cmdArray.Length - 3; i++)
            {
                sum += cmdArray[i];
            }
            cmdArray[cmdArray.Length - 3] = (byte)(sum / 256);
            cmdArray[cmdArray.Length - 2] = (byte)(sum % 256);
            //end
            cmdArray[cmdArray.Length - 1] = 0x16;

            serialPort1.Write(cmdArray, 0, cmdArray.Length);
        }

        /// <summary>
        /// Sends the key chunk at keyAddr and advances keyAddr by 64. It returns true while a chunk
        /// was sent and false once all of KEY is out.
        /// </summary>
        bool Download_key()
        {
            if (keyAddr < KEY.Length)
            {
                byte[] cmdArray = new byte[64 + 5];
                if (keyAddr == 0)
                {
                    // 32 is added to the command byte only on the first chunk, at address 0.
                    cmdArray[0] = 0x06 + 32;
                }
                else
                {
                    cmdArray[0] = 0x06;
                }
                // The address goes out as two bytes, high byte first, followed by the two fixed
                // bytes 5A A5.
                cmdArray[1] = (byte)(keyAddr / 256);
                cmdArray[2] = (byte)(keyAddr % 256);
                cmdArray[3] = 0x5A;
                cmdArray[4] = 0xA5;

                for (int i = 0; i < 64; i++)
                {
                    cmdArray[5 + i] = KEY[keyAddr++];
                }

                Send_CMD(cmdArray);
                return true;
            }
            else
            {
                addr = 0;
                return false;//key download done
            }
        }
        /// <summary>
        /// Sends the 128 BIN bytes starting at addr and advances addr by 128. It returns false once
        /// addr has reached the end of BIN, and resets addr to 0 at that point.
        /// </summary>
        bool Download_code()
        {
            if (addr < ispConfig.BIN.Length)
            {
                byte[] cmdArray = new byte[128 + 5];
                //cmd
                if (ispConfig.isBinEncryped)
                {
                    if (addr == 0)
                    {
                        // Adds 32 for the first chunk and 128 for an encrypted image, so an
                        // encrypted first chunk gets 0xA2.
                        cmdArray[0] = 0x02 + 32 + 128;
                    }
                    else
                    {
                        cmdArray[0] = 0x02 + 128;
                    }
                }
                else
                {
                    if (addr == 0)
                    {
                        cmdArray[0] = 0x02 + 32;
                    }
                    else
                    {
                        cmdArray[0] = 0x02;
                    }
                }
                //addr
                cmdArray[1] = (byte)(addr / 256);
                cmdArray[2] = (byte)(addr % 256);
                cmdArray[3] = 0x5A;
                cmdArray[4] = 0xA5;

                //data
                for (int i = 0; i < 128; i++)
                {
                    cmdArray[5 + i] = ispConfig.BIN[addr++];
                }
                Send_CMD(cmdArray);

                return true;
            }
            else
            {
                addr = 0;
                return false;
            }
        }
        int keyAddr;
        int addr;
        /// <summary>
        /// Ticks every 3000 ms. If progress has not changed since the last tick, the update is
        /// failed. Status is set first so that the close is not cancelled.
        /// </summary>
        private void timer_checkState_Tick(object sender, EventArgs e)
        {
            //every time timer_checkState enbaled, should set a new value to "lastProgress"
            if (lastProgress == myProgressBar1.progress)
            {
                status = STATUS.ISP_FAILED;
                Close();
            }
            else
            {
                lastProgress = myProgressBar1.progress;
            }
        }
        int lastProgress;

        private void Form_ISP_FormClosing(object sender, FormClosingEventArgs e)
        {
            //将正处于"AT_ISP"状态时的关闭锁止
            if (status == STATUS.AT_ISP)
            {
                // This is why every failure and success path sets status before calling Close.
                // The sender threads keep running, as the update goes on.
                e.Cancel = true;
                return;
            }

            //结束擦除阶段发送0x7F的线程
            if (threadSend0x7F != null)
            {
                // Stops the threads that send 0x7F and 0xFE, which would otherwise keep writing to
                // the port.
                threadSend0x7F.Abort();
            }
            //结束擦除完成发送0xFE的线程
            if (threadSend0xFE != null)
            {
                threadSend0xFE.Abort();
            }
        }

        private void Form_ISP_Load(object sender, EventArgs e)
        {

        }

        private void Form_ISP_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the port after any close, whether it ended in success, failure or a close
            // during detection.
            serialPort1.Close();
        }
        /// <summary>
        /// Formats a byte as two uppercase hex digits. For example, 0x0A gives "0A".
        /// </summary>
        private string ByteToString(byte b)
        {
            return Convert.ToString(b, 16).PadLeft(2, '0').ToUpper();
        }
    }
}
