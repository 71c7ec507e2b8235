/*
 * Sends read and control commands over an IConn and confirms each one by watching update counters
 * on conn.Device. Every method first snapshots one or more counters, sends a command with
 * CommandSender.Type.Command, then polls through AsyncHelper.WaitToTrue until the counters move or
 * the wait gives up. None of these methods increments a counter itself, so success depends only on
 * a counter changing after the snapshot. A change caused by another request on the same connection
 * counts just the same, so overlapping calls can satisfy each other's waits.
 */
using Library.Helper;
using System;
using System.Threading.Tasks;

namespace BRALADEX
{
    public class ConnHelper
    {
        /// <summary>
        /// Shared by all methods; its Device holds the state blocks whose update counters are
        /// snapshotted and polled.
        /// </summary>
        IConn conn;
        public ConnHelper(IConn conn)
        {
            this.conn = conn;
        }
        public async Task<(bool, string)> ReadDeviceLegency()
        {
            var d = conn.Device;
            var gotUpdate = d.verify.update;

            // A failed send returns the connection's own message unchanged, and no waiting
            // happens.
            var ret = conn.SendData(Commands.GetDeviceInfoLegency, CommandSender.Type.Command);
            if (!ret.Item1)
                return (false, ret.Item2);

            // Any change of verify.update after the snapshot counts as a reply; the reply's
            // content is not inspected.
            var b = await AsyncHelper.WaitToTrue(() => d.verify.update != gotUpdate, 1000, 100);
            if (!b)
                return (false, "Device not responding.");


            return (true, "OK");
        }

        /// <summary>
        /// WiFi串口穿透新的键值 3.7.7 问题: WiFi串口穿透 发送命令, 队列里面没有命令, 有时候会导致队列有堆积的垃圾.
        ///     发送CMD_GET_DEVICE_INFO_LEGENCY给设备, 当获得任何输出时, 说明设备队列所有垃圾        
        /// </summary>
        public async Task<(bool, string)> FlushDeviceCommandQueue()
        {
            var d = conn.Device;

            var gotUpdate = d.verify.update;
            // Each pass sends one query and then sleeps 50 ms before checking, so 100 passes take
            // roughly five seconds. The SendData result is ignored. Every pass compares against
            // the single snapshot taken before the loop, so a reply to any earlier query ends the
            // loop. Example: a change first seen after the third pass returns "Device respond at 3
            // query".
            var cnt = 0;
            do
            { 
                conn.SendData(Commands.GetDeviceInfoLegency, CommandSender.Type.Command);
                await Task.Delay(50);
                cnt++;
                if (d.verify.update!= gotUpdate)
                    return (true,$"Device respond at {cnt} query");
                
            } while (cnt < 100);

            return (false,"Device not responding after 100 times query");
        }

        public async Task<bool> ReadSystemAll()
        {
            var d = conn.Device;
            // Sums five counters so that one comparison covers every block that SystemRead(31) is
            // expected to refresh.
            var update = d.systemInfo.update + d.systemInfoExtern.update + d.systemDebugInfo.update + d.systemAppInfo.update + d.systemFlags.update;
            conn.SendData(Commands.SystemRead(31),
                CommandSender.Type.Command);
            // Succeeds once the sum has risen by at least 5. This holds when each block updated
            // once, but also when fewer blocks updated several times.
            return await AsyncHelper.WaitToTrue(() => update + 5 <= d.systemInfo.update + d.systemInfoExtern.update + d.systemDebugInfo.update + d.systemAppInfo.update + d.systemFlags.update, 1000, 100);
        }
        /// <summary>
        /// 为了快速得到devInfo才写的
        /// </summary>
        public async Task<bool> ReadSystemFlag(int timeOut=1000)
        {
            var d = conn.Device;
            var update = d.systemFlags.update;
            conn.SendData(Commands.SystemRead(Commands.SYS_READ_FLAGS),
                CommandSender.Type.Command);
            // timeOut is passed where the other methods pass 1000, so callers can shorten or
            // lengthen only this wait.
            return await AsyncHelper.WaitToTrue(() => update != d.systemFlags.update, timeOut, 100);
        }
        public async Task<bool> ReadSystemDebug()
        {
            var d = conn.Device;
            var update = d.systemDebugInfo.update;
            conn.SendData(Commands.SystemRead(Commands.SYS_READ_INFO_DEBUG),
                CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => update != d.systemDebugInfo.update, 1000, 100);
        }

        public async Task<bool> ReadBraladexAll()
        {
            var d = conn.Device;
            // Uses the same sum scheme as ReadSystemAll, with seven counters for mask 127, so the
            // wait below needs a total rise of 7.
            var update = d.braladexInfo.update + d.braladexFlag.update + d.braladexWorkProgress.update + d.braladexWorkData.update + d.braladexSetting.update + d.braladexLaserStatus.update + d.braladexLaserStatusExtern.update;
            conn.SendData(Commands.BraladexRead(127),
                CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => update + 7 <= d.braladexInfo.update + d.braladexFlag.update + d.braladexWorkProgress.update + d.braladexWorkData.update + d.braladexSetting.update + d.braladexLaserStatus.update + d.braladexLaserStatusExtern.update, 1000, 100);

        }
        public async Task<bool> ReadBraladexWhenIdle()
        {
            var d = conn.Device;
            // The two read flags are ORed and cast to byte, and the wait needs the two counters
            // summed below to rise by 2 in total.
            var cmds = Commands.BRALADEX_READ_WORK_STATUS | Commands.BRALADEX_READ_LASER_INFO;
            var update = d.braladexFlag.update + d.braladexLaserStatus.update;
            conn.SendData(Commands.BraladexRead((byte)cmds),
                CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => update + 2 <= d.braladexFlag.update + d.braladexLaserStatus.update, 1000, 100);

        }
        /// <summary>
        /// 当激光烧录时, 也检测下待机灯状态
        /// </summary>
        public async Task<bool> ReadBraladexWhenWorking()
        {
            var d = conn.Device;
            // Four flags are ORed, and the wait needs the four counters summed below to rise by 4;
            // braladexInfo, braladexSetting and braladexLaserStatusExtern are not watched.
            var cmds = Commands.BRALADEX_READ_WORK_STATUS | Commands.BRALADEX_READ_LASER_INFO | Commands.BRALADEX_READ_WORK_PROG | Commands.BRALADEX_READ_HEADER_LAYER;
            var update = d.braladexFlag.update + d.braladexWorkProgress.update + d.braladexWorkData.update + d.braladexLaserStatus.update;
            conn.SendData(Commands.BraladexRead((byte)cmds),
                CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => update + 4 <= d.braladexFlag.update + d.braladexWorkProgress.update + d.braladexWorkData.update + d.braladexLaserStatus.update, 1000, 100);

        }
        public async Task<(bool, string)> SwitchAppWise(int appID)
        {
            var d = conn.Device;
            var update = d.systemAppInfo.update;
            conn.SendData(Commands.SystemRead(Commands.SYS_READ_APPS),
                CommandSender.Type.Command);

            // The wait's result is not used; comparing update again afterwards gives the same
            // outcome and picks the error message.
            await AsyncHelper.WaitToTrue(() => update != d.systemAppInfo.update, 1000, 100);
            if (update == d.systemAppInfo.update)
                return (false, "Read Apps Not Update - 5217");
            // The current app is checked before any switch, so asking for the app already running
            // sends no switch command.
            if (appID == d.systemAppInfo.current_app)
                return (true, "Don't Need Switch App - 7149");

            // appID is cast to byte, so only 0–255 round-trip. For example, 258 would send 2, and
            // the later check of 258 against current_app would then report failure.
            conn.SendData(Commands.SwitchApp((byte)appID), CommandSender.Type.Command);

            // Gives the device 100 ms after the switch command; the counter is snapshotted again
            // only after this delay, so the next read is a fresh one.
            await Task.Delay(100);

            update = d.systemAppInfo.update;
            conn.SendData(Commands.SystemRead(Commands.SYS_READ_APPS),
                CommandSender.Type.Command);
            await AsyncHelper.WaitToTrue(() => update != d.systemAppInfo.update, 1000, 100);
            if (update == d.systemAppInfo.update)
                return (false, "Read Apps Not Update - 7468");
            // Success needs the re-read to name appID as current; a fresh reply naming any other
            // app returns "Switch App Failed".
            if (appID == d.systemAppInfo.current_app)
                return (true, $"Switch to app {appID} OK");
            return (false, "Switch App Failed");
        }

        /// <summary>
        /// UI发送中的下载, 由两步组成， 点击下载, 发送数据, 调用此函数查发送进度
        /// </summary>
        public async Task<(bool, string)> ReadSflashRecvProg()
        {
            var d = conn.Device;
            var receive = d.braladexWriteFlashStatus.recv;

            var update = d.braladexWriteFlashStatus.recv.update;
            conn.SendData(Commands.BraladexReadFlashSendProg(0),
                   CommandSender.Type.Command);

            // Success needs both a new update on receive and echo equal to 0. A reply with a
            // nonzero echo keeps the wait going until it gives up, and the call then reports "Read
            // not update".
            var b = await AsyncHelper.WaitToTrue(() => update != receive.update && receive.echo == 0, 1000, 100);
            if (!b)
                return (false, "Read not update");
            return (true, "OK");

        }

        public async Task<bool> ReadGrblCommStatus()
        {
            var d = conn.Device;
            var update = d.grblCommEx.commStatus.update;

            conn.SendData(Commands.GrblCommExGetStatus(),
                CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => update != d.grblCommEx.commStatus.update, 1000, 100);
        }
        public async Task<bool> ReadSysCurrDiagnostics()
        {
            var d = conn.Device.currentInfo;
            var update = d.update;

            // SystemRead2 takes an array of item codes; only the current-info item is requested
            // here.
            conn.SendData(Commands.SystemRead2(new byte[] { Commands.SYS_READ_2_CURRENT_INFO }),
                CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => update != d.update, 1000, 100);
        }

        public async Task<bool> ReadHomingInfo()
        {
            var d = conn.Device.homingInfo;
            var update = d.update;

            conn.SendData(Commands.SystemRead2(new byte[] { Commands.SYS_READ_2_HOMING_INFO}),
                CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => update != d.update, 1000, 100);
        }
    }
}
