/*
 * Holds the latest values decoded from device replies. CommandResolver writes a block's fields and
 * then raises its update counter, and callers detect a fresh reply by comparing that counter with
 * an earlier snapshot. The blocks are plain fields with no locking, written on whatever thread
 * runs the resolver, which in ConnUart is the read thread. GrblCommEx differs from the other
 * blocks: it forwards incoming data through an event instead of storing it.
 */
using Library.Types;
using System;
using System.Linq;

namespace BRALADEX
{
    /// <summary>
    /// What is known of the device: one block per reply, each raising its update counter when a
    /// reply has been written into it.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// The values are app ids; FormCutTest passes BRALADEX, cast to int, to SwitchAppWise.
        /// </summary>
        public enum AppIndex
        {
            SYSTEM = 1,
            BRALADEX = 2,
            GRBL = 3
        }

        public enum BraladexLaserType
        {
            UNKNOW = 0,
            ANALOG = 1,
            DIGITAL = 2
        }

        public class Block
        {
            /// <summary>
            /// Only ever incremented; its value means nothing beyond having changed since a
            /// snapshot.
            /// </summary>
            public int update;
        }

        public class Verify : Block
        {
            public string model = "";
        }

        public class SystemInfo : Block
        {
            public string model = "";
            public string sn = "";
            public Ver hw_ver = new Ver();
        }

        public class SystemInfoExtern : Block
        {
            public int sflash_size;
            /// <summary>
            /// Replaced with a new array by each reply.
            /// </summary>
            public byte[] ble_mac = new byte[6];

            /// <summary>
            /// Each byte becomes two uppercase hex digits joined by colons, so 0x0A 0x1B gives
            /// "0A:1B".
            /// </summary>
            public string GetBleMacAddrString() => string.Join(":", ble_mac.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Voltages in millivolts.
        /// </summary>
        public class SystemDebugInfo : Block
        {
            public int vin_voltage, vdd_voltage, vin_min, vdd_min, vdd_err_max, vdd_err_now, vref;
            public int v_model, v_hw_1, v_hw_2;
            /// <summary>
            /// Signed values, unlike the voltages above.
            /// </summary>
            public int acc_x, acc_y;
        }

        public class AppInfo
        {
            public Ver app_version = new Ver();
        }

        public class SystemAppInfo : Block
        {
            public int current_app;
            /// <summary>
            /// Four entries; the resolver reads one version for each, so this length fixes the size
            /// of a SYS_READ_APPS reply.
            /// </summary>
            public AppInfo[] apps = { new AppInfo(), new AppInfo(), new AppInfo(), new AppInfo() };
        }

        public class SystemFlags : Block
        {
            /// <summary>
            /// Names[i] describes bit i of flags; with eight names, bits 8 to 15 are not shown.
            /// </summary>
            public static readonly string[] Names = { "Laser Connected", "Limit Switch", "Rotary", "Air Assist", "Fan", "Lid Open", "Emergency Stop", "Camera" };
            public int flags;

            public override string ToString()
            {
                // With flags = 5, Laser Connected and Rotary read YES and every other line reads
                // NO, each on its own line indented four spaces.
                return string.Join("\n", Names.Select((name, i) => $"    {name}: {((flags >> i & 1) != 0 ? "YES" : "NO")}"));
            }
        }

        /// <summary>
        /// Currents in milliamperes.
        /// </summary>
        public class CurrentInfo : Block
        {
            public int laser_current, motor_current;
        }

        public class HomingInfo : Block
        {
            public bool homed;
        }

        public class SpiFlashTestStatus : Block
        {
            public bool testing;
            /// <summary>
            /// result is stored from a signed byte, so it can be negative.
            /// </summary>
            public int testFrom, testLen, now, result;
        }

        public class Result : Block
        {
            /// <summary>
            /// Filled from a signed byte, so 0xFF is stored as -1.
            /// </summary>
            public int result;
        }

        /// <summary>
        /// Groups three results, each with its own counter.
        /// </summary>
        public class SystemUpdateResult
        {
            public Result connTestResult = new Result();
            public Result eraseResult = new Result();
            public Result setAppResult = new Result();
        }

        public class BraladexFlag : Block
        {
            public int work_status;
        }

        public class BraladexWorkProgress : Block
        {
            public int progress;
        }

        public class BraladexWorkData : Block
        {
            public int layer;
        }

        public class BraladexLaserStatusExtern : Block
        {
            public byte type;
            public int t, ts, pwm_input, id, cmd_ver, fw_ver, arr;
        }

        public class Recv : Block
        {
            public int echo;
        }

        public class BraladexWriteFlashStatus
        {
            public Recv recv = new Recv();
            public Result flashTest = new Result();
        }

        public class GrblCommEx
        {
            public class Status : Block
            {
                public int way;
                /// <summary>
                /// Running 16-bit byte counters that wrap at 65536, matching the way
                /// Commands.GrblCommExWrite adds offsets to wCheck.
                /// </summary>
                public ushort wCheck, rCheck;
                public int device_tx_error, device_rx_error;
            }

            public class InEvent
            {
                public ushort rCheck;
                public byte[] data;
            }

            public Status commStatus = new Status();
            /// <summary>
            /// Raised on the resolver's thread; without subscribers the data is dropped.
            /// </summary>
            public event Action<InEvent> OnDeviceDataReceived;

            public void RaiseDeviceDataReceived(InEvent inEvent) => OnDeviceDataReceived?.Invoke(inEvent);
        }

        public Verify verify = new Verify();
        public SystemInfo systemInfo = new SystemInfo();
        public SystemInfoExtern systemInfoExtern = new SystemInfoExtern();
        public SystemDebugInfo systemDebugInfo = new SystemDebugInfo();
        public SystemAppInfo systemAppInfo = new SystemAppInfo();
        public SystemFlags systemFlags = new SystemFlags();
        public CurrentInfo currentInfo = new CurrentInfo();
        public HomingInfo homingInfo = new HomingInfo();
        public SpiFlashTestStatus spiFlashTestStatus = new SpiFlashTestStatus();
        public SystemUpdateResult systemUpdateResult = new SystemUpdateResult();
        /// <summary>
        /// braladexInfo, braladexSetting and braladexLaserStatus hold only a counter, because their
        /// reply payloads are not read.
        /// </summary>
        public Block braladexInfo = new Block();
        public BraladexFlag braladexFlag = new BraladexFlag();
        public BraladexWorkProgress braladexWorkProgress = new BraladexWorkProgress();
        public BraladexWorkData braladexWorkData = new BraladexWorkData();
        public Block braladexSetting = new Block();
        public Block braladexLaserStatus = new Block();
        public BraladexLaserStatusExtern braladexLaserStatusExtern = new BraladexLaserStatusExtern();
        public BraladexWriteFlashStatus braladexWriteFlashStatus = new BraladexWriteFlashStatus();
        public GrblCommEx grblCommEx = new GrblCommEx();

        /// <summary>
        /// Empty until a SYS_READ_INFO reply arrives; it is separate from verify.model.
        /// </summary>
        public string ModelName => systemInfo.model;
    }
}
