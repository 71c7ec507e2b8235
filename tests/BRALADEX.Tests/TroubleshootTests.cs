/*
 * Drives the Troubleshooting Center forms by calling their private handlers through reflection,
 * each test on UiThread with a DeviceLink as G.Conn. Settings on DeviceStub, such as DropEchoes,
 * SpiFlashTestResult, FlashSize and AppVersions, choose what the device reports. Its GcodeLines
 * and CurrentApp record what the form sent and which app it left running. Pump runs the message
 * loop until a condition holds, because the handlers' awaits only resume through that loop.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BRALADEX.Tests
{
    /// <summary>
    /// The test screens of the Troubleshooting Center, driven through their own handlers against
    /// the device stand-in.
    /// </summary>
    public class TroubleshootTests
    {
        /// <summary>
        /// GetField returns null for a name that is not a private instance field, so a renamed
        /// field fails with a NullReferenceException.
        /// </summary>
        private static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Passes the sender and EventArgs.Empty, as a WinForms event would.
        /// </summary>
        internal static void Click(object form, string handler, object sender = null) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new[] { sender, EventArgs.Empty });

        /// <summary>
        /// The handlers' awaits come back through the forms' message loop, so it is run here.
        /// </summary>
        private static void Pump(Func<bool> until, int timeout)
        {
            // Checks every 10 ms until the condition holds or timeout milliseconds pass. The final
            // assert re-checks, so a timed-out wait fails the test.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!until() && sw.ElapsedMilliseconds < timeout)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(until());
        }

        private static Label WaitForResult(TroubleshootCellForm form, int timeout)
        {
            // A run is done once the result label reads PASS or FAIL.
            var status = form.GetResult().status;
            Pump(() => status.Text == "PASS" || status.Text == "FAIL", timeout);
            return status;
        }

        [Theory]
        [InlineData(0, "PASS")]
        [InlineData(1, "FAIL")]
        public void ConnectionTestPassesOnlyWhenEveryCommandIsEchoed(int dropEchoes, string result) => UiThread.Run(() =>
        {
            using (var link = new DeviceLink())
            using (var form = new FormConnTest())
            {
                // With 1, the sent count must exceed the received count by exactly 1 and the
                // result must be red FAIL. With 0, the counts match and the result is green PASS.
                link.Stub.DropEchoes = dropEchoes;
                Field<TextBox>(form, "textBoxTime").Text = "1";
                Click(form, "buttonStart_Click");
                var status = WaitForResult(form, 15000);
                Assert.Equal(result, status.Text);
                Assert.Equal(dropEchoes == 0 ? Color.Green : Color.Red, status.ForeColor);
                // Reads the two counts from the message. For example, Send:10 and Received:9 give
                // a difference of 1.
                var counts = Regex.Match(form.GetResult().message.Text, @"Send:(\d+)\nReceived:(\d+)");
                Assert.Equal(dropEchoes, int.Parse(counts.Groups[1].Value) - int.Parse(counts.Groups[2].Value));
            }
        });

        [Theory]
        [InlineData(0, "PASS", "524288 Bytes Test OK")]
        [InlineData(-2, "FAIL", "fail at 262144(write fail)")]
        public void QuickStorageTestShowsTheDeviceResult(int deviceResult, string result, string detail) => UiThread.Run(() =>
        {
            using (var link = new DeviceLink())
            using (var form = new FormStorageTest())
            {
                // 0 must yield "524288 Bytes Test OK", and -2 must yield "fail at 262144(write
                // fail)", as the inline data pairs them.
                link.Stub.SpiFlashTestResult = deviceResult;
                // The read is pumped rather than blocked on, since its awaits resume on this
                // thread. It must finish and return true before the click.
                var read = link.Conn.Helper.ReadSystemAll();
                Pump(() => read.IsCompleted && read.Result, 3000);
                Click(form, "OnButtonClick", Field<Button>(form, "buttonQuick"));
                var status = WaitForResult(form, 10000);
                Assert.Equal(result, status.Text);
                Assert.Equal(detail, form.GetResult().message.Text);
                // After the quick test, the device must be back in the BRALADEX app.
                Assert.Equal((int)Device.AppIndex.BRALADEX, link.Stub.CurrentApp);
            }
        });

        [Fact]
        public void MotionTestSendsTheJogLineInTheGrblApp() => UiThread.Run(() =>
        {
            using (var link = new DeviceLink())
            using (var form = new FormMotorTest())
            {
                // The Load handler is called directly. Its "$X" line reaching the stub marks the
                // form as ready for a jog.
                Click(form, "FormMotorTest_Load");
                Pump(() => link.Stub.GcodeLines.Contains("$X"), 5000);
                Field<TextBox>(form, "textBoxXY").Text = "5";
                // With a step of 5, buttonX2 must send the relative move "G91 G0 X-5" while the
                // device is in the GRBL app.
                Click(form, "button_Click", Field<Button>(form, "buttonX2"));
                Pump(() => link.Stub.GcodeLines.LastOrDefault() == "G91 G0 X-5", 2000);
                Assert.Equal((int)Device.AppIndex.GRBL, link.Stub.CurrentApp);
                Assert.Equal("Test Count\n1", form.GetResult().message.Text);
            }
        });

        [Fact]
        public void OlderStorageTestFailsOnAFlashSizeOfZero() => UiThread.Run(() =>
        {
            using (var link = new DeviceLink())
            using (var form = new FormSysTest())
            {
                // A flash size of 0 must end the full test with "FAIL:\nFlash Size:0". The form's
                // Testing field turning false marks the end.
                link.Stub.FlashSize = 0;
                var read = link.Conn.Helper.ReadSystemAll();
                Pump(() => read.IsCompleted && read.Result, 3000);
                Click(form, "OnButtonClick", Field<Button>(form, "buttonFull"));
                Pump(() => !Field<bool>(form, "Testing"), 5000);
                Assert.Equal("FAIL:\nFlash Size:0", form.GetStatus().Text);
            }
        });

        [Fact]
        public void IspDecodesAReplyOnlyWhenAllOfItIsHere() => UiThread.Run(() =>
        {
            using (var pair = new PtyPair())
            using (var device = new SerialPort(pair.B, 115200))
            using (var form = new FormISP(Point.Empty, new FormISP.IspConfig { portName = pair.A, baudRate = 57600 }))
            {
                device.Open();
                form.Show();
                // Replies are only fed once the form has started detecting.
                Pump(() => form.status == FormISP.STATUS.DETECTING, 3000);
                // A detection reply of 50 bytes whose body holds the end byte 0x16.
                var reply = new byte[50];
                new byte[] { 0x46, 0xB9, 0x68, 0x00, 0x30, 0x50 }.CopyTo(reply, 0);
                (reply[10], reply[18], reply[19], reply[49]) = (0x16, 0x13, 0x88, 0x16);
                var port = Field<SerialPort>(form, "serialPort1");
                // The reply arrives in two writes of 20 and 30 bytes, and DataReceived is invoked
                // by hand after each. The first part already contains the 0x16 at index 10.
                // Waiting for exactly 30 bytes in the second round shows the handler took the
                // first 20 off the port.
                foreach (var (from, count) in new[] { (0, 20), (20, 30) })
                {
                    device.Write(reply, from, count);
                    Pump(() => port.BytesToRead == count, 2000);
                    form.GetType().GetMethod("serialPort1_DataReceived", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { port, null });
                }
                Assert.Equal(FormISP.STATUS.AT_ISP, form.status);
                form.status = FormISP.STATUS.ISP_FAILED;
                form.Close();
            }
        });

        [Fact]
        public void TroubleshootingCenterShowsTheDeviceInTheBraladexApp() => UiThread.Run(() =>
        {
            // The Troubleshooting Center must raise DoNotCheckConnection by one while open and
            // restore it on close.
            var checks = G.DoNotCheckConnection;
            using (var link = new DeviceLink())
            using (var form = new FormTroubleshoot())
            {
                // The info label must then show "BRALADEX Version: v2.3.0".
                link.Stub.AppVersions[2] = new Library.Types.Ver("v2.3.0");
                form.Show();
                // Waiting for the stub's temperature in the laser status shows the device data has
                // been read and displayed.
                Pump(() => Field<Label>(form, "labelLaserStatus").Text.Contains("Temperature:35.4C"), 5000);
                Assert.Equal((int)Device.AppIndex.BRALADEX, link.Stub.CurrentApp);
                Assert.Equal(checks + 1, G.DoNotCheckConnection);
                var info = Field<Label>(form, "labelInfo").Text;
                foreach (var line in new[] { "Model: BRALADEX-L1", "SN: BX2026000001", "SYS Version: v2.2.0", "BRALADEX Version: v2.3.0", "GRBL Version: v1.1.0" })
                    Assert.Contains(line, info);
                Assert.Contains("Laser Connected: YES\n    Limit Switch: NO", Field<Label>(form, "labelFlags").Text);
                form.Close();
                Assert.Equal(checks, G.DoNotCheckConnection);
            }
        });

        [Fact]
        public void HomingTestHomesInTheGrblApp() => UiThread.Run(() =>
        {
            using (var link = new DeviceLink())
            using (var form = new FormHomingTest())
            {
                // Homing must pass, send "$H" and leave the device in the GRBL app.
                Click(form, "buttonStart_Click");
                var status = WaitForResult(form, 5000);
                Assert.Equal("PASS", status.Text);
                Assert.Equal("Homed: YES", form.GetResult().message.Text);
                Assert.Contains("$H", link.Stub.GcodeLines);
                Assert.Equal((int)Device.AppIndex.GRBL, link.Stub.CurrentApp);
            }
        });
    }
}
