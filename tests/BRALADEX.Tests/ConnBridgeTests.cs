/*
 * Runs GrblCommWorker between the device stub and a pty pair whose B end the worker opens, while
 * the A end plays the outer program. The test checks byte counts, check mismatches and reconnect
 * attempts through worker.Stat. Faults are forced through the worker's RequestReadError and
 * RequestWriteError flags, and through a swapped random source. Another test drives
 * FormConnBridge's speed test on a UI thread.
 */
using Library.Helper;
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BRALADEX.Tests
{
    /// <summary>
    /// GrblCommWorker between the device stand-in and a pty pair of the test's own: a G-code line
    /// written on the outer end, as LightBurn would, reaches the device and its "ok" comes back.
    /// </summary>
    public class ConnBridgeTests
    {
        /// <summary>
        /// Steers the write-error spoiler onto the frame's write counter: index 5, value 0xEE.
        /// </summary>
        private class CounterSpoiler : Random
        {
            /// <summary>
            /// The first call to Next returns 5 and every later call returns 0xEE, so the spoiler's
            /// pick of index and value is fixed.
            /// </summary>
            private int calls;
            public override int Next(int maxValue) => calls++ == 0 ? 5 : 0xEE;
        }

        /// <summary>
        /// The optional simulate callback runs after Start and before the line is written, so any
        /// fault it requests hits that one line's exchange.
        /// </summary>
        private static async Task<GrblCommWorker> Relay(bool reliableMode, Action<GrblCommWorker> simulate = null)
        {
            using (var link = new DeviceLink())
            using (var pair = new PtyPair())
            using (var outer = new SerialPort(pair.A, 115200) { ReadTimeout = 10000, NewLine = "\r\n" })
            using (var vsp = new SerialPort(pair.B, 115200))
            {
                outer.Open();
                vsp.Open();
                var worker = new GrblCommWorker();
                var (ok, msg) = await worker.Start(reliableMode, vsp);
                Assert.True(ok, msg);
                simulate?.Invoke(worker);

                outer.Write("G0 X1\n");
                Assert.Equal("ok", outer.ReadLine());
                Assert.Equal(new[] { "G0 X1" }, link.Stub.GcodeLines);
                await worker.Stop();
                // "G0 X1\n" is 6 bytes and "ok\r\n" is 4, so the counts hold only if the worker
                // relayed the bytes once each and frame overhead was not counted.
                Assert.Equal((6, 4), (worker.Stat.TxCnt, worker.Stat.RxCnt));
                return worker;
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ALineGoesToTheDeviceAndOkComesBack(bool reliableMode)
        {
            var worker = await Relay(reliableMode);
            Assert.Equal((0, 0), (worker.Stat.wCheckNotMatch, worker.Stat.rCheckNotMatch));
        }

        [Fact]
        public async Task ReliableModeReadsADroppedReplyAgain()
        {
            var worker = await Relay(true, w => w.RequestReadError = true);
            // One reread of the dropped reply shows as one rCheck mismatch, and the line still
            // gets its ok.
            Assert.Equal((0, 1), (worker.Stat.wCheckNotMatch, worker.Stat.rCheckNotMatch));
        }

        [Fact]
        public async Task ReliableModeSendsASpoiledFrameAgain()
        {
            // Swaps the private static random in RandomHelper for the spoiler and restores it in
            // finally, so other tests keep the real source even if this one fails.
            var field = typeof(RandomHelper).GetField("random", BindingFlags.NonPublic | BindingFlags.Static);
            var random = field.GetValue(null);
            field.SetValue(null, new CounterSpoiler());
            try
            {
                var worker = await Relay(true, w => w.RequestWriteError = true);
                Assert.Equal((1, 0), (worker.Stat.wCheckNotMatch, worker.Stat.rCheckNotMatch));
            }
            finally
            {
                field.SetValue(null, random);
            }
        }

        [Fact]
        public async Task StopWaitsForTheReconnectingLoopSoThatStartRunsOnlyOne()
        {
            using (var link = new DeviceLink())
            using (var pair = new PtyPair())
            using (var vsp = new SerialPort(pair.B, 115200))
            {
                vsp.Open();
                var worker = new GrblCommWorker();
                Assert.True((await worker.Start(true, vsp)).Item1);
                // A port name with no device behind it makes every reconnect attempt fail, so the
                // worker's loop keeps retrying until Stop.
                link.Conn.Configure(pair.A + "-unplugged");
                link.Conn.BreakConnection();
                Assert.True(SpinWait.SpinUntil(() => worker.Stat.TryReconnectTimes > 0, 3000));
                await worker.Stop();

                link.Conn.Configure(link.Port);
                Assert.True((await link.Conn.Connect()).Item1);
                Assert.True((await worker.Start(true, vsp)).Item1);
                await Task.Delay(3000);
                await worker.Stop();
                // After the second session and 3 seconds of waiting, the count is still the 1 from
                // before, so the first loop ended with Stop and the second Start did not set off
                // retries.
                Assert.Equal(1, worker.Stat.TryReconnectTimes);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SpeedTestStopsOnItsSecondClickOrWhenTheFormCloses(bool closeForm) => UiThread.Run(() =>
        {
            using (var link = new DeviceLink())
            using (var form = new FormConnBridge())
            {
                if (closeForm)
                    form.Show();
                TroubleshootTests.Click(form, "buttonSpeedTest_Click");
                Assert.True(SpinWait.SpinUntil(() => link.Conn.Stat.RxCnt > 600, 5000));
                if (closeForm)
                    form.Close();
                else
                    TroubleshootTests.Click(form, "buttonSpeedTest_Click");
                // The first sleep lets bytes already in flight arrive; after that, RxCnt must not
                // grow over a further second.
                Thread.Sleep(500);
                var received = link.Conn.Stat.RxCnt;
                Thread.Sleep(1000);
                Assert.Equal(received, link.Conn.Stat.RxCnt);
            }
        });
    }
}
