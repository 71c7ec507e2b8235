/*
 * Covers ConnUart against the device stub, which means reading system info, switching apps, and
 * failing on a pty with nothing behind it. It also feeds CommandPicker and CommandResolver with
 * hand-built frames, to check resolving across split reads, skipping junk, and raw recording.
 */
using BRALADEX;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BRALADEX.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public async Task ConnUartReadsTheDeviceAndSwitchesApps()
        {
            using (var link = new DeviceLink())
            {
                var device = link.Conn.Device;
                // The expected values are the ones the stub holds by default: its Model, a v2.2.0
                // app version and 8 MiB of flash.
                Assert.True(await link.Conn.Helper.ReadSystemAll());
                Assert.Equal("BRALADEX-L1", device.ModelName);
                Assert.Equal("v2.2.0", device.systemAppInfo.apps[(int)Device.AppIndex.BRALADEX].app_version.ToString());
                Assert.Equal(8 * 1024 * 1024, device.systemInfoExtern.sflash_size);

                var (ok, msg) = await link.Conn.Helper.SwitchAppWise((int)Device.AppIndex.GRBL);
                Assert.True(ok, msg);
                Assert.Equal((int)Device.AppIndex.GRBL, device.systemAppInfo.current_app);
                // Both the host's Device and the stub's own CurrentApp must show GRBL, so the
                // switch really reached the device and was read back.
                Assert.Equal((int)Device.AppIndex.GRBL, link.Stub.CurrentApp);
            }
        }

        [Fact]
        public async Task ConnectFailsWithoutADeviceAndSaysWhy()
        {
            using (var pair = new PtyPair())
            {
                var conn = new ConnUart();
                conn.Configure(pair.A);
                // Nothing answers on the other end of the pair, so Connect must give up and report
                // why, and Connected must stay false.
                var (ok, msg) = await conn.Connect(1);
                Assert.False(ok);
                Assert.Equal("No data response.", msg);
                Assert.False(conn.Connected);
            }
        }
    }

    public class PickerResolverTests
    {
        private readonly Device device = new Device();
        private readonly CommandPicker picker;

        public PickerResolverTests()
        {
            picker = new CommandPicker(new CommandResolver(device).ResolveCommand);
        }

        /// <summary>
        /// After the SYS_READ_APPS bit and the current app come four 3-byte versions, 0.0.0, 1.0.8,
        /// 2.2.0 and 1.1.0, so apps[1] reads back as v1.0.8.
        /// </summary>
        private static byte[] AppsReply(int current) =>
            Commands.Frame(Commands.GROUP_SYSTEM, Commands.SUB_SYS_READ, Commands.SYS_READ_APPS, (byte)current, 0, 0, 0, 1, 0, 8, 2, 2, 0, 1, 1, 0);

        [Fact]
        public void AFrameSplitAcrossReadsIsResolvedOnceWhole()
        {
            var frame = AppsReply(3);
            // These 3 bytes carry only the head and the length byte, so nothing can be resolved
            // yet and update stays 0.
            picker.ProcessNewData(new[] { frame[0], frame[1], frame[2] });
            Assert.Equal(0, device.systemAppInfo.update);
            picker.ProcessNewData(frame.Skip(3).ToArray());
            Assert.Equal(1, device.systemAppInfo.update);
            Assert.Equal(3, device.systemAppInfo.current_app);
            Assert.Equal("v1.0.8", device.systemAppInfo.apps[1].app_version.ToString());
        }

        [Fact]
        public void JunkBadTailsAndUnknownGroupsAreDropped()
        {
            var bad = AppsReply(2);
            // A zeroed tail byte must make the whole frame be dropped.
            bad[bad.Length - 1] = 0x00;
            var unknown = Commands.Frame(0x7E, 0x01, 1, 2, 3);
            // GRBL text and a lone 0xFF come first, so the picker has to resync before the frames;
            // only the final good frame counts, which makes update 1 and current_app 3.
            var data = new List<byte>(System.Text.Encoding.ASCII.GetBytes("ok\r\n\xFF"));
            data.AddRange(bad);
            data.AddRange(unknown);
            data.AddRange(AppsReply(3));
            picker.ProcessNewData(data.ToArray());
            Assert.Equal(1, device.systemAppInfo.update);
            Assert.Equal(3, device.systemAppInfo.current_app);
        }

        [Fact]
        public void RecordingKeepsTheRawBytes()
        {
            picker.RecordRestart();
            picker.ProcessNewData(new byte[] { 1, 2, 3 });
            // Recording returns exactly the raw bytes given between RecordRestart and RecordStop.
            Assert.Equal(new byte[] { 1, 2, 3 }, picker.RecordStop());
            picker.ProcessNewData(new byte[] { 4 });
            // Once RecordStop has run, new data is no longer recorded, so a second stop returns an
            // empty array.
            Assert.Empty(picker.RecordStop());
        }
    }
}
