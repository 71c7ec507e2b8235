/*
 * Tests how firmware is matched to a device, that a bad checksum is refused, and a full GRBL
 * update over a DeviceLink pty link against a local HTTP server. FirmwareServer serves the
 * stubs/firmware directory with python3's http.server on a free loopback port. It picks the port
 * by binding a TcpListener to port 0, then waits until a TCP connect succeeds. The matching test
 * only reads the firmware list. The update test also points the binary URL at that server and
 * flashes through the shared G.Conn and G.Fw_manager.
 */
using Library.Helper;
using Library.Types;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BRALADEX.Tests
{
    public class FirmwareTests
    {
        /// <summary>
        /// Reduces each entry to its fw_version text, so assertions compare both the versions and
        /// their order.
        /// </summary>
        private static string[] Versions(System.Collections.Generic.List<Firmware> list) => list.Select(f => f.fw_version.ToString()).ToArray();

        [Fact]
        public async Task FirmwareMatchesByModelAndVersionRange()
        {
            using (var server = new FirmwareServer())
            {
                var device = new Device();
                device.systemInfo.model = "BRALADEX-L1";
                device.systemInfo.hw_ver = new Ver("v1.0.0");
                device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version = new Ver("v2.2.0");
                var manager = new FirmwareManager();
                // The remote list must load successfully before GetMatchedFirmwareList can return
                // anything for the device.
                Assert.True((await manager.GetRemoteFirmwareConfig(server.ListUrl)).Item1);

                // The other model's BRALADEX v3.0.0 and the disabled GRBL v1.2.0 are left out.
                var list = manager.GetMatchedFirmwareList(device);
                Assert.Equal(new[] { "v2.2.1" }, Versions(list.sys_list));
                Assert.Equal(new[] { "v2.3.0" }, Versions(list.braladex_list));
                Assert.Equal(new[] { "v1.1.1" }, Versions(list.grbl_list));
                // Passing true also admits the disabled GRBL v1.2.0, so grbl_list grows from one
                // entry to two, in this order.
                Assert.Equal(new[] { "v1.1.1", "v1.2.0" }, Versions(manager.GetMatchedFirmwareList(device, true).grbl_list));
                Assert.True(manager.IsThereAnyFirmwareUpdateAvaiableForMe(device).Item3);

                var fw = list.sys_list[0];
                Assert.True(FirmwareManager.IsThisFirmwareSuitableForMe(device, fw));
                // Changing the hardware version to v2.0.0, or the system app version to v3.0.0,
                // makes the same sys firmware unsuitable. So both values are checked against the
                // firmware's ranges.
                device.systemInfo.hw_ver = new Ver("v2.0.0");
                Assert.False(FirmwareManager.IsThisFirmwareSuitableForMe(device, fw));
                device.systemInfo.hw_ver = new Ver("v1.0.0");
                device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version = new Ver("v3.0.0");
                Assert.False(FirmwareManager.IsThisFirmwareSuitableForMe(device, fw));
            }
        }

        [Fact]
        public async Task BinWithBadCrcIsRefusedBeforeAnythingIsSent()
        {
            using (var link = new DeviceLink())
            {
                // bin_crc is the CRC32 of {1,2,4}, while the cached bytes are {1,2,3}, so the
                // stored checksum cannot match.
                var fw = new Firmware { fw_type = "grbl", fw_id = 3, fw_version = new Ver("v1.1.1"), bin_cache = new byte[] { 1, 2, 3 }, bin_crc = CheckHelper.CRC32(new byte[] { 1, 2, 4 }) };
                // TxCnt is taken before the update. An equal count afterwards shows nothing was
                // written to the link.
                var tx = link.Conn.Stat.TxCnt;
                var (ok, msg) = await new FirmwareUpdater(link.Conn).Start(null, null, fw, true, true);
                Assert.False(ok);
                Assert.Equal("Check firmware CRC failed, please try again.", msg);
                Assert.Equal(tx, link.Conn.Stat.TxCnt);
            }
        }

        [Fact]
        public async Task UpdateFlashesGrblAndTheNewVersionReadsBack()
        {
            using (var server = new FirmwareServer())
            using (var link = new DeviceLink())
            {
                var device = link.Conn.Device;
                // Reads the device's system data into link.Conn.Device, so the matching below sees
                // the model and versions DeviceStub reports.
                Assert.True(await link.Conn.Helper.ReadSystemAll());
                Assert.True((await G.Fw_manager.GetRemoteFirmwareConfig(server.ListUrl)).Item1);
                // Single() fails the test unless exactly one GRBL firmware matches.
                var fw = G.Fw_manager.GetMatchedFirmwareList(device).grbl_list.Single();
                // The listed bin_url names port 18780. Swapping in this server's port sends the
                // download to the server started above. A URL without ":18780/" is left unchanged.
                fw.bin_url = fw.bin_url.Replace(":18780/", $":{server.Port}/");

                var progress = new StringBuilder();
                // Each progress string is appended, so a failed assertion prints them after the
                // returned message.
                var (ok, msg) = await new FirmwareUpdater(link.Conn, s => progress.Append(s)).Start(null, null, fw, true, true);
                Assert.True(ok, msg + progress);
                // A fresh read after flashing must show the GRBL app at v1.1.1.
                Assert.True(await link.Conn.Helper.ReadSystemAll());
                Assert.Equal("v1.1.1", device.systemAppInfo.apps[(int)Device.AppIndex.GRBL].app_version.ToString());
            }
        }
    }

    /// <summary>
    /// stubs/firmware served by python3's http.server on a free localhost port.
    /// </summary>
    public sealed class FirmwareServer : IDisposable
    {
        public readonly int Port;
        private readonly Process server;
        public string ListUrl => $"http://127.0.0.1:{Port}/firmware_list.json";

        public FirmwareServer()
        {
            // Port 0 lets the system choose a free port, which is read back and released for
            // python3 to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // Climbs five directory levels from the test binaries to reach stubs/firmware.
            var dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/firmware"));
            server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {Port} --bind 127.0.0.1 --directory \"{dir}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Polls for up to 5000 ms. Each try opens and closes a TCP connection, and a
            // SocketException means nothing is listening yet.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try { new TcpClient("127.0.0.1", Port).Close(); return true; }
                catch (SocketException) { return false; }
            }, 5000));
        }

        public void Dispose()
        {
            server.Kill();
        }
    }
}
