/*
 * Decodes frames that CommandPicker has already cut out and checked into the fields of one shared
 * Device. ResolveCommand picks a handler from the group and sub-command bytes. For read replies,
 * the first payload byte names a block, and the block handlers dispatch on it. Each handler writes
 * a block's fields in the order they arrive on the wire and raises that block's update counter as
 * its last step, so code that waits for the counter to change finds the fields already written.
 * GRBL in-events are the exception: they are handed to an event instead of being stored.
 */
using Library.Types;
using System.Linq;
using System.Text;

namespace BRALADEX
{
    /// <summary>
    /// Writes each reply frame into its Device block, then raises that block's update counter.
    /// Frames of an unknown group or sub-command are ignored.
    /// </summary>
    public class CommandResolver
    {
        /// <summary>
        /// The Device every reply is written into; ConnUart passes in its own Device, so its
        /// readers see these writes.
        /// </summary>
        private readonly Device device;

        public CommandResolver(Device device)
        {
            this.device = device;
        }

        /// <summary>
        /// Reads the payload of a frame, high byte first.
        /// </summary>
        private class Reader
        {
            private readonly byte[] frame;
            /// <summary>
            /// The payload starts at index 5, after the two head bytes, the length byte, the group
            /// byte and the sub-command byte.
            /// </summary>
            private int p = 5;

            public Reader(byte[] frame)
            {
                this.frame = frame;
            }

            /// <summary>
            /// Payload bytes not yet read, leaving out the tail byte at the last index; a 10-byte
            /// frame read from p = 5 has 10 - 1 - 5 = 4 left.
            /// </summary>
            public int Left => frame.Length - 1 - p;
            public int U8() => frame[p++];
            /// <summary>
            /// C# evaluates operands left to right, so the first byte read becomes the high byte:
            /// 0x01 0x2C gives 300.
            /// </summary>
            public int U16() => (frame[p++] << 8) | frame[p++];
            /// <summary>
            /// The cast to short sign-extends, so 0xFF 0xFE gives -2 rather than 65534.
            /// </summary>
            public int S16() => (short)U16();
            /// <summary>
            /// A top byte of 0x80 or more gives a negative int, since the shift lands in the sign
            /// bit.
            /// </summary>
            public int I32() => (frame[p++] << 24) | (frame[p++] << 16) | (frame[p++] << 8) | frame[p++];
            /// <summary>
            /// Three consecutive bytes, passed to Ver in the order they are read.
            /// </summary>
            public Ver Ver() => new Ver(U8(), U8(), U8());

            public byte[] Bytes(int n)
            {
                // Skip and Take return fewer than n bytes when the frame ends first; p still
                // advances by n.
                var b = frame.Skip(p).Take(n).ToArray();
                p += n;
                return b;
            }

            /// <summary>
            /// A length byte followed by that many ASCII bytes, so 03 41 42 43 gives "ABC".
            /// </summary>
            public string Str() => Encoding.ASCII.GetString(Bytes(U8()));
        }

        public void ResolveCommand(byte[] frame)
        {
            // Every read in the handlers walks forward from the start of the payload, so the order
            // of the reads must match the order of the fields on the wire.
            var r = new Reader(frame);
            var d = device;
            // Group and sub-command are combined into one key; group 0x10 with sub-command 0x02
            // gives 0x1002, matching the case labels, which are built the same way. Pairs with no
            // case leave the Device untouched.
            switch ((frame[3] << 8) | frame[4])
            {
                case (Commands.GROUP_LEGACY << 8) | Commands.SUB_VERIFY:
                    // The verify reply carries only a length-prefixed model string; ConnUart's
                    // connect waits for this counter to change.
                    d.verify.model = r.Str();
                    d.verify.update++;
                    break;
                case (Commands.GROUP_SYSTEM << 8) | Commands.SUB_SYS_READ:
                    ResolveSystemBlock(r);
                    break;
                case (Commands.GROUP_SYSTEM << 8) | Commands.SUB_SYS_READ_2:
                    ResolveSystemBlock2(r);
                    break;
                case (Commands.GROUP_SYSTEM << 8) | Commands.SUB_COMM_TEST:
                    // The echoed test frame has no payload to read; only its arrival is recorded.
                    d.systemUpdateResult.connTestResult.update++;
                    break;
                case (Commands.GROUP_SYSTEM << 8) | Commands.SUB_ERASE_FLASH:
                    // The result byte is read as signed, so 0xFF is stored as -1.
                    d.systemUpdateResult.eraseResult.result = (sbyte)r.U8();
                    d.systemUpdateResult.eraseResult.update++;
                    break;
                case (Commands.GROUP_SYSTEM << 8) | Commands.SUB_SET_APP:
                    d.systemUpdateResult.setAppResult.result = (sbyte)r.U8();
                    d.systemUpdateResult.setAppResult.update++;
                    break;
                case (Commands.GROUP_BRALADEX << 8) | Commands.SUB_BRALADEX_READ:
                    ResolveBraladexBlock(r);
                    break;
                case (Commands.GROUP_BRALADEX << 8) | Commands.SUB_BRALADEX_FLASH_PROG:
                    d.braladexWriteFlashStatus.recv.echo = r.U8();
                    d.braladexWriteFlashStatus.recv.update++;
                    break;
                case (Commands.GROUP_BRALADEX << 8) | Commands.SUB_BRALADEX_FLASH_TEST:
                    d.braladexWriteFlashStatus.flashTest.result = (sbyte)r.U8();
                    d.braladexWriteFlashStatus.flashTest.update++;
                    break;
                case (Commands.GROUP_GRBL_COMM_EX << 8) | Commands.SUB_GRBL_GET_STATUS:
                    // s refers to the Status object held by the Device, so writing through s fills
                    // the device block itself; the layout is way (1 byte), wCheck and rCheck (2
                    // bytes each), then two error bytes.
                    var s = d.grblCommEx.commStatus;
                    s.way = r.U8();
                    s.wCheck = (ushort)r.U16();
                    s.rCheck = (ushort)r.U16();
                    s.device_tx_error = r.U8();
                    s.device_rx_error = r.U8();
                    s.update++;
                    break;
                case (Commands.GROUP_GRBL_COMM_EX << 8) | Commands.SUB_GRBL_IN_EVENT:
                    // rCheck must be read first, because everything after it up to the tail
                    // becomes the data. No counter is raised; subscribers run on the calling
                    // thread.
                    var rCheck = (ushort)r.U16();
                    d.grblCommEx.RaiseDeviceDataReceived(new Device.GrblCommEx.InEvent { rCheck = rCheck, data = r.Bytes(r.Left) });
                    break;
            }
        }

        private void ResolveSystemBlock(Reader r)
        {
            var d = device;
            // The block id is a single bit of the mask sent in the request (1, 2, 4, 8 or 16), and
            // each block arrives as a reply of its own.
            switch (r.U8())
            {
                case Commands.SYS_READ_INFO:
                    d.systemInfo.hw_ver = r.Ver();
                    // The serial number precedes the model on the wire.
                    d.systemInfo.sn = r.Str();
                    d.systemInfo.model = r.Str();
                    d.systemInfo.update++;
                    break;
                case Commands.SYS_READ_INFO_EXTERN:
                    d.systemInfoExtern.sflash_size = r.I32();
                    // This replaces the MAC array with a new 6-byte array.
                    d.systemInfoExtern.ble_mac = r.Bytes(6);
                    d.systemInfoExtern.update++;
                    break;
                case Commands.SYS_READ_INFO_DEBUG:
                    var g = d.systemDebugInfo;
                    // Ten unsigned 16-bit values come first, then two signed acceleration values.
                    g.vin_voltage = r.U16();
                    g.vdd_voltage = r.U16();
                    g.vin_min = r.U16();
                    g.vdd_min = r.U16();
                    g.vdd_err_max = r.U16();
                    g.vdd_err_now = r.U16();
                    g.vref = r.U16();
                    g.v_model = r.U16();
                    g.v_hw_1 = r.U16();
                    g.v_hw_2 = r.U16();
                    g.acc_x = r.S16();
                    g.acc_y = r.S16();
                    g.update++;
                    break;
                case Commands.SYS_READ_APPS:
                    d.systemAppInfo.current_app = r.U8();
                    // One version is read for each entry of apps, so the array length of four sets
                    // how many 3-byte versions follow the current app byte.
                    foreach (var app in d.systemAppInfo.apps)
                        app.app_version = r.Ver();
                    d.systemAppInfo.update++;
                    break;
                case Commands.SYS_READ_FLAGS:
                    // A 16-bit bit set; SystemFlags.ToString names bits 0 to 7.
                    d.systemFlags.flags = r.U16();
                    d.systemFlags.update++;
                    break;
            }
        }

        private void ResolveSystemBlock2(Reader r)
        {
            var d = device;
            // Ids here are plain numbers 1 to 3, not mask bits.
            switch (r.U8())
            {
                case Commands.SYS_READ_2_SPI_FLASH_TEST:
                    var t = d.spiFlashTestStatus;
                    // Any nonzero byte means true.
                    t.testing = r.U8() != 0;
                    t.result = (sbyte)r.U8();
                    t.testFrom = r.I32();
                    t.testLen = r.I32();
                    t.now = r.I32();
                    t.update++;
                    break;
                case Commands.SYS_READ_2_CURRENT_INFO:
                    d.currentInfo.laser_current = r.U16();
                    d.currentInfo.motor_current = r.U16();
                    d.currentInfo.update++;
                    break;
                case Commands.SYS_READ_2_HOMING_INFO:
                    d.homingInfo.homed = r.U8() != 0;
                    d.homingInfo.update++;
                    break;
            }
        }

        private void ResolveBraladexBlock(Reader r)
        {
            var d = device;
            // For INFO, SETTING and LASER_INFO only the counter is raised; their payload is not
            // read.
            switch (r.U8())
            {
                case Commands.BRALADEX_READ_INFO:
                    d.braladexInfo.update++;
                    break;
                case Commands.BRALADEX_READ_WORK_STATUS:
                    d.braladexFlag.work_status = r.U8();
                    d.braladexFlag.update++;
                    break;
                case Commands.BRALADEX_READ_WORK_PROG:
                    d.braladexWorkProgress.progress = r.U8();
                    d.braladexWorkProgress.update++;
                    break;
                case Commands.BRALADEX_READ_HEADER_LAYER:
                    d.braladexWorkData.layer = r.U16();
                    d.braladexWorkData.update++;
                    break;
                case Commands.BRALADEX_READ_SETTING:
                    d.braladexSetting.update++;
                    break;
                case Commands.BRALADEX_READ_LASER_INFO:
                    d.braladexLaserStatus.update++;
                    break;
                case Commands.BRALADEX_READ_LASER_INFO_EXTERN:
                    var l = d.braladexLaserStatusExtern;
                    // The wire order is type, t, ts and pwm_input as single bytes, id as 16 bits,
                    // the two version bytes, then arr as 16 bits.
                    l.type = (byte)r.U8();
                    l.t = r.U8();
                    l.ts = r.U8();
                    l.pwm_input = r.U8();
                    l.id = r.U16();
                    l.cmd_ver = r.U8();
                    l.fw_ver = r.U8();
                    l.arr = r.U16();
                    l.update++;
                    break;
            }
        }
    }
}
