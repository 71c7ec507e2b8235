/*
 * Reads the pty end into rx under a lock on itself and cuts frames by the length byte at index 2,
 * keeping only those that end in TAIL. It answers each frame, by group and sub, from its public
 * fields, which tests can set; a second thread writes the queued replies. Bytes outside frames
 * reach the GRBL line parser only while the GRBL app is current and reliable mode is off. In
 * reliable mode, G-code arrives in write frames that must carry the expected wCheck, and output
 * goes out in in-event frames that are logged so they can be read again.
 */
using Library.Helper;
using Library.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using static BRALADEX.Commands;

namespace BRALADEX.Stubs
{
    /// <summary>
    /// Stand-in for the engraver, not part of the program. It plays the device on its end of a
    /// socat pseudo-terminal pair whose other end stands in for the CH340 USB serial port: it
    /// answers every frame of Commands with the reply CommandResolver expects, from a state of its
    /// own (current app, app versions, flash, counters), and in the GRBL app answers each G-code
    /// line "ok". Run: mono DeviceStub.exe DEVICE_END_OF_THE_PTY_PAIR
    /// </summary>
    public class DeviceStub
    {
        public string Model = "BRALADEX-L1";
        public string Sn = "BX2026000001";
        public Ver HwVer = new Ver("v1.0.0");
        public int CurrentApp = 1;
        public Ver[] AppVersions = { new Ver(), new Ver("v2.2.0"), new Ver("v2.2.0"), new Ver("v1.1.0") };
        public int FlashSize = 8 * 1024 * 1024;
        public bool Homed;

        /// <summary>
        /// Knobs for tests: CommunicationTest echoes still to drop, and the result code the SPI
        /// flash test ends with (0 pass, -1 erase fail, -2 write fail).
        /// </summary>
        public int DropEchoes;
        public int SpiFlashTestResult;
        public readonly List<string> GcodeLines = new List<string>();

        private readonly Stream input;
        private readonly Stream output;
        private readonly BlockingCollection<byte[]> tx = new BlockingCollection<byte[]>();
        private readonly List<byte> rx = new List<byte>();
        private readonly StringBuilder line = new StringBuilder();
        private readonly Dictionary<int, byte> flash = new Dictionary<int, byte>();

        private bool spiTesting;
        private int spiResult, spiFrom, spiLen, spiNow;

        // GRBL reliable mode: the way (0 off), byte counters and every byte sent since it began.
        private int way;
        private ushort wCheck;
        private ushort rCheck;
        private int rxError;
        private readonly List<byte> sentLog = new List<byte>();
        private ushort sentLogStart;

        public DeviceStub(string path)
        {
            input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        public static void Main(string[] args)
        {
            new DeviceStub(args[0]).Run();
        }

        public Thread Start()
        {
            var thread = new Thread(Run) { IsBackground = true, Name = "DeviceStub" };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Reads and answers frames; the replies go out from a thread of their own, as a UART
        /// reads and writes at once.
        /// </summary>
        public void Run()
        {
            new Thread(WriteLoop) { IsBackground = true, Name = "DeviceStub-Tx" }.Start();
            var buf = new byte[4096];
            int n;
            try
            {
                while ((n = input.Read(buf, 0, buf.Length)) > 0)
                {
                    lock (this)
                    {
                        rx.AddRange(buf.Take(n));
                        Split();
                    }
                }
            }
            catch (IOException)
            {
                // The pty pair is gone: the device is unplugged.
            }
        }

        /// <summary>
        /// Frames start with 0xFF 0xAA; any other byte is GRBL text.
        /// </summary>
        private void Split()
        {
            while (rx.Count > 0)
            {
                if (rx[0] == HEAD_1)
                {
                    if (rx.Count < 3) return;
                    int len = rx[2];
                    if (rx[1] != HEAD_2 || len < 6) { rx.RemoveAt(0); continue; }
                    if (rx.Count < len) return;
                    var frame = rx.GetRange(0, len).ToArray();
                    rx.RemoveRange(0, len);
                    if (frame[len - 1] == TAIL)
                        OnFrame(frame);
                    continue;
                }
                if (CurrentApp == (int)Device.AppIndex.GRBL && way == 0)
                    OnGrblByte(rx[0]);
                rx.RemoveAt(0);
            }
        }

        private void Send(byte[] data) => tx.Add(data);

        private void WriteLoop()
        {
            try
            {
                foreach (var data in tx.GetConsumingEnumerable())
                {
                    output.Write(data, 0, data.Length);
                    output.Flush();
                }
            }
            catch (IOException)
            {
            }
        }

        private void Reply(byte group, byte sub, params byte[][] parts) => Send(Frame(group, sub, Concat(parts)));

        private static byte[] B(params int[] values) => values.Select(v => (byte)v).ToArray();
        private static byte[] Str(string s) => Concat(B(s.Length), Encoding.ASCII.GetBytes(s));
        private static int I32(byte[] f, int at) => (f[at] << 24) | (f[at + 1] << 16) | (f[at + 2] << 8) | f[at + 3];
        private static ushort U16(byte[] f, int at) => (ushort)((f[at] << 8) | f[at + 1]);

        private void OnFrame(byte[] f)
        {
            var payload = f.Skip(5).Take(f.Length - 6).ToArray();
            switch ((f[3] << 8) | f[4])
            {
                case (GROUP_LEGACY << 8) | SUB_VERIFY:
                    Reply(GROUP_LEGACY, SUB_VERIFY, Str(Model));
                    break;
                case (GROUP_SYSTEM << 8) | SUB_SYS_READ:
                    foreach (var bit in new[] { SYS_READ_INFO, SYS_READ_INFO_EXTERN, SYS_READ_INFO_DEBUG, SYS_READ_APPS, SYS_READ_FLAGS })
                        if ((payload[0] & bit) != 0)
                            Reply(GROUP_SYSTEM, SUB_SYS_READ, B(bit), SystemBlock(bit));
                    break;
                case (GROUP_SYSTEM << 8) | SUB_SYS_READ_2:
                    foreach (var id in payload)
                        Reply(GROUP_SYSTEM, SUB_SYS_READ_2, B(id), SystemBlock2(id));
                    break;
                case (GROUP_SYSTEM << 8) | SUB_SWITCH_APP:
                    if (payload[0] >= 1 && payload[0] <= 3)
                        CurrentApp = payload[0];
                    break;
                case (GROUP_SYSTEM << 8) | SUB_COMM_TEST:
                    if (DropEchoes > 0)
                        DropEchoes--;
                    else
                        Reply(GROUP_SYSTEM, SUB_COMM_TEST);
                    break;
                case (GROUP_SYSTEM << 8) | SUB_SPI_FLASH_TEST:
                    spiTesting = payload[0] == 1;
                    if (spiTesting)
                    {
                        spiResult = 0;
                        spiFrom = spiNow = I32(payload, 1);
                        spiLen = I32(payload, 5);
                    }
                    break;
                case (GROUP_SYSTEM << 8) | SUB_ERASE_FLASH:
                    int from = I32(payload, 0), to = from + I32(payload, 4);
                    foreach (var key in flash.Keys.Where(k => k >= from && k < to).ToList())
                        flash.Remove(key);
                    Reply(GROUP_SYSTEM, SUB_ERASE_FLASH, B(0));
                    break;
                case (GROUP_SYSTEM << 8) | SUB_WRITE_FLASH:
                    int addr = I32(payload, 0);
                    for (int i = 4; i < payload.Length; i++)
                        flash[addr + i - 4] = payload[i];
                    break;
                case (GROUP_SYSTEM << 8) | SUB_SET_APP:
                    Reply(GROUP_SYSTEM, SUB_SET_APP, B(SetApp(payload)));
                    break;
                case (GROUP_SYSTEM << 8) | SUB_REBOOT:
                    CurrentApp = (int)Device.AppIndex.SYSTEM;
                    way = 0;
                    break;
                case (GROUP_BRALADEX << 8) | SUB_BRALADEX_READ:
                    if (CurrentApp == (int)Device.AppIndex.BRALADEX)
                        for (int bit = 1; bit <= BRALADEX_READ_LASER_INFO_EXTERN; bit <<= 1)
                            if ((payload[0] & bit) != 0)
                                Reply(GROUP_BRALADEX, SUB_BRALADEX_READ, B(bit), BraladexBlock(bit));
                    break;
                case (GROUP_BRALADEX << 8) | SUB_BRALADEX_FLASH_PROG:
                    Reply(GROUP_BRALADEX, SUB_BRALADEX_FLASH_PROG, B(payload[0]));
                    break;
                case (GROUP_BRALADEX << 8) | SUB_BRALADEX_FLASH_TEST:
                    Reply(GROUP_BRALADEX, SUB_BRALADEX_FLASH_TEST, B(0));
                    break;
                case (GROUP_GRBL_COMM_EX << 8) | SUB_GRBL_SET_STATUS:
                    way = payload[0];
                    sentLog.Clear();
                    sentLogStart = rCheck;
                    break;
                case (GROUP_GRBL_COMM_EX << 8) | SUB_GRBL_GET_STATUS:
                    Reply(GROUP_GRBL_COMM_EX, SUB_GRBL_GET_STATUS, B(way), Be(wCheck, 2), Be(rCheck, 2), B(0, rxError));
                    break;
                case (GROUP_GRBL_COMM_EX << 8) | SUB_GRBL_WRITE:
                    if (U16(payload, 0) != wCheck)
                    {
                        rxError = 1;
                        break;
                    }
                    rxError = 0;
                    wCheck += (ushort)(payload.Length - 2);
                    foreach (var b in payload.Skip(2))
                        OnGrblByte(b);
                    break;
                case (GROUP_GRBL_COMM_EX << 8) | SUB_GRBL_READ_FROM:
                    int start = (ushort)(U16(payload, 0) - sentLogStart);
                    if (start <= sentLog.Count)
                        InEvent(sentLog.Skip(start).ToArray(), U16(payload, 0));
                    break;
            }
        }

        private byte[] SystemBlock(int bit)
        {
            switch (bit)
            {
                case SYS_READ_INFO: return Concat(VerBytes(HwVer), Str(Sn), Str(Model));
                case SYS_READ_INFO_EXTERN: return Concat(Be(FlashSize, 4), B(0x24, 0x6F, 0x28, 0x1A, 0x2B, 0x3C));
                case SYS_READ_INFO_DEBUG:
                    return Concat(new[] { 12050, 3300, 11800, 3250, 12, 3, 1200, 1, 2, 3, 5, -3 }.Select(v => Be(v, 2)).ToArray());
                case SYS_READ_APPS: return Concat(B(CurrentApp), Concat(AppVersions.Select(VerBytes).ToArray()));
                default: return Be(0b0001_1001, 2);
            }
        }

        private byte[] SystemBlock2(int id)
        {
            switch (id)
            {
                case SYS_READ_2_SPI_FLASH_TEST:
                    if (spiTesting)
                    {
                        spiNow = Math.Min(spiNow + 256 * 1024, spiFrom + (SpiFlashTestResult == 0 ? spiLen : spiLen / 2));
                        if (spiNow == spiFrom + spiLen || SpiFlashTestResult != 0 && spiNow == spiFrom + spiLen / 2)
                        {
                            spiTesting = false;
                            spiResult = SpiFlashTestResult;
                        }
                    }
                    return Concat(B(spiTesting ? 1 : 0, spiResult), Be(spiFrom, 4), Be(spiLen, 4), Be(spiNow, 4));
                case SYS_READ_2_CURRENT_INFO: return Concat(Be(850, 2), Be(420, 2));
                default: return B(Homed ? 1 : 0);
            }
        }

        private byte[] BraladexBlock(int bit)
        {
            switch (bit)
            {
                case BRALADEX_READ_WORK_STATUS: return B(0);
                case BRALADEX_READ_WORK_PROG: return B(0);
                case BRALADEX_READ_HEADER_LAYER: return Be(0, 2);
                case BRALADEX_READ_LASER_INFO_EXTERN: return Concat(B((int)Device.BraladexLaserType.DIGITAL, 35, 4, 0), Be(0x0102, 2), B(1, 3), Be(1000, 2));
                default: return new byte[0];
            }
        }

        /// <summary>
        /// Takes the bin written to flash when its check code matches: 0, else 1.
        /// </summary>
        private int SetApp(byte[] p)
        {
            int app = p[1], addr = I32(p, 5), len = I32(p, 9), code = I32(p, 13);
            var bin = Enumerable.Range(addr, len).Select(a => flash.TryGetValue(a, out var b) ? b : (byte)0xFF).ToArray();
            if (CheckHelper.GetCheckSum(bin) != code || app < 1 || app > 3)
                return 1;
            AppVersions[app] = new Ver(p[2], p[3], p[4]);
            return 0;
        }

        /// <summary>
        /// Real GRBL acts at once on realtime bytes such as '?', '!' and '~' and never buffers
        /// them; here every byte except 0x18, CR and LF joins the line.
        /// </summary>
        private void OnGrblByte(byte b)
        {
            if (b == 0x18)
            {
                line.Clear();
                GrblSend("\r\nGrbl 1.1h ['$' for help]\r\n");
                return;
            }
            if (b == '\r')
                return;
            if (b != '\n')
            {
                line.Append((char)b);
                return;
            }
            var text = line.ToString();
            line.Clear();
            GcodeLines.Add(text);
            // Real GRBL runs a homing cycle on $H; this stub only sets Homed.
            if (text == "$H")
                Homed = true;
            // Real GRBL answers error:N to a line it cannot run; this stub answers ok to every
            // line, whatever the line holds.
            GrblSend("ok\r\n");
        }

        /// <summary>
        /// Plain text, or in reliable mode an InEvent frame counted by rCheck.
        /// </summary>
        private void GrblSend(string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            if (way == 0)
            {
                Send(data);
                return;
            }
            sentLog.AddRange(data);
            InEvent(data, rCheck);
            rCheck += (ushort)data.Length;
        }

        private void InEvent(byte[] data, ushort at)
        {
            for (int p = 0; p < data.Length; p += FRAME_DATA_MAX)
                Reply(GROUP_GRBL_COMM_EX, SUB_GRBL_IN_EVENT, Be((ushort)(at + p), 2), data.Skip(p).Take(FRAME_DATA_MAX).ToArray());
        }
    }
}
