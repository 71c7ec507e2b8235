using Library.Types;
using System.Collections.Generic;
using System.Linq;

namespace BRALADEX
{
    /// <summary>
    /// Frames of the device protocol, as Command.cs lays them out: 0xFF 0xAA, total length, group,
    /// sub-command, payload, 0x55; multi-byte values high byte first. The device answers in the same
    /// shape, with the group and sub-command of the request.
    /// </summary>
    public static class Commands
    {
        public const byte HEAD_1 = 0xFF;
        public const byte HEAD_2 = 0xAA;
        public const byte TAIL = 0x55;

        // Legacy group: the serial verification of Command.cmdVerify; the reply carries the model.
        public const byte GROUP_LEGACY = 0x01;
        public const byte SUB_VERIFY = 0x01;

        // System app, served whatever app runs.
        public const byte GROUP_SYSTEM = 0x10;
        public const byte SUB_SYS_READ = 0x01;          // mask; one reply per block, first byte names it
        public const byte SUB_SYS_READ_2 = 0x02;        // ids; one reply per id, first byte names it
        public const byte SUB_SWITCH_APP = 0x03;
        public const byte SUB_COMM_TEST = 0x04;         // echoed
        public const byte SUB_SPI_FLASH_TEST = 0x05;    // progress read back with SYS_READ_2_SPI_FLASH_TEST
        public const byte SUB_ERASE_FLASH = 0x06;       // reply: result
        public const byte SUB_WRITE_FLASH = 0x07;
        public const byte SUB_SET_APP = 0x08;           // reply: result
        public const byte SUB_REBOOT = 0x09;

        public const byte SYS_READ_INFO = 1;
        public const byte SYS_READ_INFO_EXTERN = 2;
        public const byte SYS_READ_INFO_DEBUG = 4;
        public const byte SYS_READ_APPS = 8;
        public const byte SYS_READ_FLAGS = 16;

        public const byte SYS_READ_2_SPI_FLASH_TEST = 1;
        public const byte SYS_READ_2_CURRENT_INFO = 2;
        public const byte SYS_READ_2_HOMING_INFO = 3;

        // BRALADEX app.
        public const byte GROUP_BRALADEX = 0x20;
        public const byte SUB_BRALADEX_READ = 0x01;     // mask; one reply per block, first byte names it
        public const byte SUB_BRALADEX_FLASH_PROG = 0x02;
        public const byte SUB_BRALADEX_FLASH_TEST = 0x03;

        public const byte BRALADEX_READ_INFO = 1;
        public const byte BRALADEX_READ_WORK_STATUS = 2;
        public const byte BRALADEX_READ_WORK_PROG = 4;
        public const byte BRALADEX_READ_HEADER_LAYER = 8;
        public const byte BRALADEX_READ_SETTING = 16;
        public const byte BRALADEX_READ_LASER_INFO = 32;
        public const byte BRALADEX_READ_LASER_INFO_EXTERN = 64;

        // GRBL app, reliable mode: data frames counted by running ushort byte counters.
        public const byte GROUP_GRBL_COMM_EX = 0x30;
        public const byte SUB_GRBL_SET_STATUS = 0x01;
        public const byte SUB_GRBL_GET_STATUS = 0x02;
        public const byte SUB_GRBL_WRITE = 0x03;
        public const byte SUB_GRBL_READ_FROM = 0x04;
        public const byte SUB_GRBL_IN_EVENT = 0x05;     // device to host: rCheck, data

        /// <summary>
        /// Data bytes in one flash write or GRBL data frame, so a frame stays under 256 bytes.
        /// </summary>
        public const int FRAME_DATA_MAX = 128;

        public static byte[] Frame(byte group, byte sub, params byte[] payload)
        {
            var frame = new byte[payload.Length + 6];
            frame[0] = HEAD_1;
            frame[1] = HEAD_2;
            frame[2] = (byte)frame.Length;
            frame[3] = group;
            frame[4] = sub;
            payload.CopyTo(frame, 5);
            frame[frame.Length - 1] = TAIL;
            return frame;
        }

        /// <summary>
        /// The value in n bytes, high byte first.
        /// </summary>
        public static byte[] Be(long value, int n)
        {
            var bytes = new byte[n];
            for (int i = 0; i < n; i++)
                bytes[i] = (byte)(value >> (8 * (n - 1 - i)));
            return bytes;
        }

        public static byte[] VerBytes(Ver v) => new byte[] { (byte)v.Major, (byte)v.Minor, (byte)v.Build };

        public static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        public static byte[] GetDeviceInfoLegency => Command.cmdVerify;

        public static byte[] SystemRead(byte mask) => Frame(GROUP_SYSTEM, SUB_SYS_READ, mask);

        public static byte[] SystemRead2(byte[] ids) => Frame(GROUP_SYSTEM, SUB_SYS_READ_2, ids);

        public static byte[] SwitchApp(byte appID) => Frame(GROUP_SYSTEM, SUB_SWITCH_APP, appID);

        public static byte[] CommunicationTest() => Frame(GROUP_SYSTEM, SUB_COMM_TEST);

        /// <summary>
        /// start 1 runs the test over len bytes from address from; start 0 stops it.
        /// </summary>
        public static byte[] SetSpiFlashTestTask(int start, int from, int len) =>
            Frame(GROUP_SYSTEM, SUB_SPI_FLASH_TEST, Concat(new[] { (byte)start }, Be(from, 4), Be(len, 4)));

        public static byte[] EraseFlash(int addr, int len) => Frame(GROUP_SYSTEM, SUB_ERASE_FLASH, Concat(Be(addr, 4), Be(len, 4)));

        public static List<byte[]> CreatWriteFlashCommands(byte[] bin, int addr)
        {
            var list = new List<byte[]>();
            for (int p = 0; p < bin.Length; p += FRAME_DATA_MAX)
            {
                var chunk = bin.Skip(p).Take(FRAME_DATA_MAX).ToArray();
                list.Add(Frame(GROUP_SYSTEM, SUB_WRITE_FLASH, Concat(Be(addr + p, 4), chunk)));
            }
            return list;
        }

        public static byte[] SetApp(bool erase_eeprom, byte appID, Ver binVersion, int addr, int len, int crc, Ver sysMin, Ver sysMax, Ver hwMin, Ver hwMax) =>
            Frame(GROUP_SYSTEM, SUB_SET_APP, Concat(new[] { (byte)(erase_eeprom ? 1 : 0), appID }, VerBytes(binVersion),
                Be(addr, 4), Be(len, 4), Be(crc, 4), VerBytes(sysMin), VerBytes(sysMax), VerBytes(hwMin), VerBytes(hwMax)));

        public static byte[] Reboot => Frame(GROUP_SYSTEM, SUB_REBOOT);

        public static byte[] BraladexRead(byte mask) => Frame(GROUP_BRALADEX, SUB_BRALADEX_READ, mask);

        public static byte[] BraladexReadFlashSendProg(byte echo) => Frame(GROUP_BRALADEX, SUB_BRALADEX_FLASH_PROG, echo);

        public static byte[] BraladexFlashTest(int addr, int len) => Frame(GROUP_BRALADEX, SUB_BRALADEX_FLASH_TEST, Concat(Be(addr, 4), Be(len, 4)));

        /// <summary>
        /// way 0 leaves reliable mode; any other way enters it and is reported back in the status.
        /// </summary>
        public static byte[] GrblCommExSetStatus(byte way) => Frame(GROUP_GRBL_COMM_EX, SUB_GRBL_SET_STATUS, way);

        public static byte[] GrblCommExGetStatus() => Frame(GROUP_GRBL_COMM_EX, SUB_GRBL_GET_STATUS);

        /// <summary>
        /// The data in frames of FRAME_DATA_MAX bytes, each led by the write counter at its first
        /// byte, joined into one array.
        /// </summary>
        public static byte[] GrblCommExWrite(byte[] data, ushort wCheck)
        {
            var frames = new List<byte[]>();
            for (int p = 0; p < data.Length; p += FRAME_DATA_MAX)
                frames.Add(Frame(GROUP_GRBL_COMM_EX, SUB_GRBL_WRITE, Concat(Be((ushort)(wCheck + p), 2), data.Skip(p).Take(FRAME_DATA_MAX).ToArray())));
            return Concat(frames.ToArray());
        }

        public static byte[] GrblCommExReadFrom(ushort rCheck) => Frame(GROUP_GRBL_COMM_EX, SUB_GRBL_READ_FROM, Be(rCheck, 2));
    }
}
