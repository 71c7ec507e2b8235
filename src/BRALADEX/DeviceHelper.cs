/*
 * Requests sections of device state over a connection and waits until the replies have been
 * recorded on conn.Device. Each method sums the update counters of the sections it asks for, sends
 * one read command through conn.SendData, then polls AsyncHelper.WaitToTrue until that sum has
 * risen by the number of sections requested. The Task result is whatever WaitToTrue returns for
 * that predicate.
 */
using Library.Helper;
using System.Threading.Tasks;

namespace BRALADEX
{
    public static class DeviceHelper
    {
        public static async Task<bool> ReadSystemAll(IConn conn)
        {
            Device d = conn.Device;
            // The baseline is taken before the command is sent, so a reply that is processed right
            // after SendData still counts instead of being folded into the baseline.
            int update =d.systemInfo.update + d.systemInfoExtern.update + d.systemDebugInfo.update + d.systemAppInfo.update + d.systemFlags.update;
            conn.SendData(Commands.SystemRead(0x1f), CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => {
                // Five counters are summed, so the read is done once their total has grown by
                // five; a baseline of 10 waits for at least 15.
                return update + 5 <= d.systemInfo.update + d.systemInfoExtern.update + d.systemDebugInfo.update + d.systemAppInfo.update + d.systemFlags.update;
            });
        }
        public static async Task<bool> ReadSystemFlag(IConn conn)
        {
            int update= conn.Device.systemFlags.update;
            conn.SendData(Commands.SystemRead(Commands.SYS_READ_FLAGS), CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() => {
                // Any change in this one counter counts as the reply, rather than a fixed
                // increase.
                return update!=conn.Device.systemFlags.update;
            });
        }
        public static async Task<bool> ReadBraladexAll(IConn conn)
        {
            Device d = conn.Device;
            int update = d.braladexInfo.update + d.braladexFlag.update + d.braladexWorkProgress.update + d.braladexWorkData.update + d.braladexSetting.update
                + d.braladexLaserStatus.update + d.braladexLaserStatusExtern.update;
            conn.SendData(Commands.BraladexRead(0x7f), CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() =>
            {
                // Seven sections are summed here, so the target is the baseline plus seven.
                return update + 7
                <= d.braladexInfo.update + d.braladexFlag.update + d.braladexWorkProgress.update + d.braladexWorkData.update + d.braladexSetting.update
                + d.braladexLaserStatus.update + d.braladexLaserStatusExtern.update;
            });
        }
        public static async Task<bool> ReadBraladexIdle(IConn conn)
        {
            Device d = conn.Device;
            // The flag constants are combined into an int and narrowed to a byte when sent, which
            // keeps only the low eight bits.
            int c = Commands.BRALADEX_READ_WORK_STATUS | Commands.BRALADEX_READ_LASER_INFO;
            int update = d.braladexFlag.update + d.braladexLaserStatus.update;
            conn.SendData(Commands.BraladexRead((byte)c), CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() =>
            {
                return update + 2 <= d.braladexFlag.update + d.braladexLaserStatus.update;
            });
        }
        public static async Task<bool> ReadBraladexAtWorking(IConn conn)
        {
            Device d = conn.Device;
            int c = Commands.BRALADEX_READ_WORK_STATUS | Commands.BRALADEX_READ_LASER_INFO | Commands.BRALADEX_READ_WORK_PROG | Commands.BRALADEX_READ_HEADER_LAYER;
            int update = d.braladexFlag.update + d.braladexWorkProgress.update + d.braladexWorkData.update + d.braladexLaserStatus.update;
            conn.SendData(Commands.BraladexRead((byte)c), CommandSender.Type.Command);
            return await AsyncHelper.WaitToTrue(() =>
            {
                return update + 4 <= d.braladexFlag.update + d.braladexWorkProgress.update + d.braladexWorkData.update + d.braladexLaserStatus.update;
            });
        }
    }
}
