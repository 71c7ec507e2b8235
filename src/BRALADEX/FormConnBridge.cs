/*
 * Bridges a pair of virtual serial ports to the connected device through a GrblCommWorker, and
 * shows live status and traffic figures. On load it reads the device system info, rejects firmware
 * below v2.2.0, then polls once a second for the port pair while the form stays visible. The start
 * button opens the second port of the pair, hands it to the worker and refreshes speed and
 * counters every 500 ms until the worker stops, then appends the run to the static ResultLog. Test
 * buttons make the worker inject read or write errors, or flood the link with test commands, on
 * background tasks stopped through their own token sources.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Library.Helper;
using System.Runtime.ConstrainedExecution;
using Library;
using System.Threading.Tasks;
using System.Runtime.Remoting.Contexts;
using System.Diagnostics;
using Library.Extension;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.IO.Ports;

namespace BRALADEX
{
    public partial class FormConnBridge : Form
    {
        /// <summary>
        /// Set by the polling loop in FormConnBridge_Load when at least two matching ports exist;
        /// the start button refuses to run while it is false.
        /// </summary>
        private bool vcpReady=false;
        private bool reliableMode=false;
        /// <summary>
        /// Rebuilt on every poll; index 0 is the port named to the user for the other program,
        /// index 1 is the one this form opens.
        /// </summary>
        private List<string> vcpPairNames;

        /// <summary>
        /// Byte counts seen at the previous GetSpeed call; the difference over sw's elapsed time
        /// gives the rate.
        /// </summary>
        private long txLast, rxLast;
        private Task taskCreatError;
        private CancellationTokenSource source;
        private CancellationTokenSource sourceSpeedTest;
        private Task taskSpeedTest;
        GrblCommWorker worker= new GrblCommWorker();
        /// <summary>
        /// Static, so it accumulates across form instances: Item2 gains one line per finished run,
        /// and Item1 turns false after any run that ends with an error label.
        /// </summary>
        public static (bool,string) ResultLog = (true, "");
        /// <summary>
        /// Static, so the port can stay open across clicks and form instances; the start handler
        /// only configures and opens it when it is not already open.
        /// </summary>
        static SerialPort vsp= new SerialPort();

        public FormConnBridge()
        {
            InitializeComponent();
            Font = CultureInfoHelper.GetMainFont();
        }

        /// <summary>
        /// Never started before the first GetSpeed call, so that call sees 0 elapsed ms and reports
        /// zero speeds; each call then restarts it.
        /// </summary>
        System.Diagnostics.Stopwatch sw=new System.Diagnostics.Stopwatch();
        private async void FormConnBridge_Load(object sender, EventArgs e)
        {
            // Balanced by the decrement in FormConnBridge_FormClosed.
            G.DoNotCheckConnection++;
            if (await G.Conn.Helper.ReadSystemAll() == false)
            {
                this.ShowMessageBox( "Read system failed","ERROR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.Close();
                return;
            }

            if (G.Conn.Device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version < new Library.Types.Ver("v2.2.0"))
            {
                this.ShowMessageBox( "Please update your firmware to v2.2.0 or higher", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.Close();
                return;
            }

            // Visible becomes false once the form closes, so the loop ends on its next pass.
            while (this.Visible)
            {
                //check virtual com port pair created
                var vcpNames=Library.Helper.SerialHelper.GetPortFriendlyNameContains("com0com");
                vcpPairNames=new List<string>();
                foreach (var vcpName in vcpNames)
                {
                    if(vcpName.Contains("COM"))
                        vcpPairNames.Add(vcpName);
                }

                // Only the first two matches are used; any further ports are ignored.
                if (vcpPairNames.Count >= 2)
                {
                    vcpReady= true;
                    labelVCP.Text = $"Virtual COM Port Pair\n\n{vcpPairNames[0]} <------> {vcpPairNames[1]}\n\n";
                }
                else
                {
                    vcpReady = false;
                    labelVCP.Text = $"Virtual COM Port Pair\n\nCOM1 <------> COM2\n\n";
                }

                await Task.Delay(1000);
                if (!vcpReady)
                {
                    labelStatus.Text = "Status: Virtual COM Port Pair NOT Ready.";
                    labelStatus.ForeColor = Color.Red;
                }
                else
                {
                    labelStatus.ForeColor = Color.Green;
                    // Checked in order: worker stopped, then device disconnected while the worker
                    // runs, then normal running.
                    if(worker.Stat.Running == false)
                        labelStatus.Text = $"Status: Ready, Please Click START Button.";
                    else if(G.Conn.Connected==false)
                        labelStatus.Text = $"Status: Connection Break, Reconnecting...";
                    else
                        labelStatus.Text=$"Status: Running, Please Open {vcpPairNames[0]} in LightBurn.";
                }
            }
        }

        /// <summary>
        /// Restores the forms hidden when the bridge started, cancels both test tasks and stops the
        /// worker.
        /// </summary>
        private async void FormConnBridge_FormClosing(object sender, FormClosingEventArgs e)
        {
            FormHelper.ShowAllHidenForm();
            FormHelper.RefreshAllFormAndControls();
            source?.Cancel();
            sourceSpeedTest?.Cancel();
            await worker.Stop();
        }
        private void FormConnBridge_FormClosed(object sender, FormClosedEventArgs e)
        {
            G.DoNotCheckConnection--;
        }

        /// <summary>
        /// A click while running only stops the worker; the earlier click's refresh loop then sees
        /// Running false and finishes the run.
        /// </summary>
        private async void buttonStartStop_Click(object sender, EventArgs e)
        {
            if (worker.Stat.Running == true)
            {
                await worker.Stop();
                return;
            }

            // Baselines so the displayed counts and duration cover this run only.
            var startTime = DateTime.Now;
            var lastTxCnt= G.Conn.Stat.TxCnt;
            var lastRxCnt = G.Conn.Stat.RxCnt;
            reliableMode = checkBoxReliableMode.Checked;

            if (!vcpReady)
            {
                this.ShowMessageBox( "Virtual COM port pair not ready, please read the instruction and try again.", "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Jumping to RETURN resets the button text and re-enables the checkbox.
                goto RETURN;
            }

            if (!vsp.IsOpen)
            {
                vsp.BaudRate = 115200;
                vsp.PortName = vcpPairNames[1];
                try { vsp.Open(); }
                catch 
                {
                    // The message tells the user to open the other port of the pair in their
                    // program.
                    this.ShowMessageBox( $"Open port {vcpPairNames[1]} failed, Please open {vcpPairNames[0]} in lightburn, not {vcpPairNames[1]}", "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                goto RETURN;
                }
            }

            if (!G.Conn.Connected)
            {
                this.ShowMessageBox( "Connection break, please connect your device..", "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Close();
                goto RETURN;
            }

            var (ret,str)= await worker.Start(reliableMode,vsp);
            if (ret == false)
            {
                this.ShowMessageBox(str, "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                goto RETURN;
            }

            // Other forms stay hidden until FormConnBridge_FormClosing shows them again.
            FormHelper.HideAllFormButThis(this);

            buttonStartStop.Text = "Connection Bridge Running\n(Click to Stop)";
            checkBoxReliableMode.Enabled = false;
            do
            {
                await Task.Delay(500);
                // Called every 500 ms, so each speed covers roughly the last half second.
                var (tx_speed, rx_speed) = GetSpeed();
                if (worker.Stat.Running == false)
                    (tx_speed, rx_speed) = ("0B/S", "0B/S");

                labelInfo.Text = $"Speed Tx:{tx_speed} Rx:{rx_speed}\n" +
                                         $"Count Tx:{GetFriendlyString( G.Conn.Stat.TxCnt-lastTxCnt)}   Rx:{GetFriendlyString(G.Conn.Stat.RxCnt-lastRxCnt)}\n"+
                                         $"Correct Error Tx:{worker.Stat.wCheckNotMatch}   Rx:{worker.Stat.rCheckNotMatch}\n"+
                                         $"Break:{worker.Stat.ConnBreakTimes}   Try Connect:{worker.Stat.TryReconnectTimes}";

                labelWarning.Text = $"{worker.Stat.WarningLabel}";

            } while (worker.Stat.Running==true);
            
            // A 1.5-hour run ending with error label "X" appends "1.5H--X"; a run without an error
            // label is logged as "Manual Stop".
            ResultLog.Item2 += $"{(DateTime.Now - startTime).TotalHours:0.0}H--{(worker.Stat.ErrorLabel != null ? worker.Stat.ErrorLabel : "Manual Stop")}\n";
            if (worker.Stat.ErrorLabel!=null)
                ResultLog.Item1=false;

            if (worker.Stat.ExitMessage != null)
                this.ShowMessageBox( worker.Stat.ExitMessage, "Stoped", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        RETURN:
            buttonStartStop.Text = "START Connection Bridge";
            checkBoxReliableMode.Enabled = true;
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://links.vendor.example/bridge");
        }

        private void buttonSimSendError_Click(object sender, EventArgs e)
        {
            worker.RequestWriteError = true;
        }

        private void buttonSimRxError_Click(object sender, EventArgs e)
        {
            worker.RequestReadError = true;
        }

        private void buttonSimError_Click(object sender, EventArgs e)
        {
            // A second click while the injector runs cancels it instead of starting another.
            if (taskCreatError?.Status == TaskStatus.Running)
            {
                source.Cancel();
                return;
            }
            
            source = new CancellationTokenSource();
            // Each cycle waits a random delay from GenerateRandonNumber(10000) ms, flags a write
            // error, waits another random delay plus 10000 ms, then flags a read error;
            // cancellation is checked only at the end of a cycle.
            taskCreatError = new Task(() =>
            {
                do
                {
                    Thread.Sleep(RandomHelper.GenerateRandonNumber(10000));
                    worker.RequestWriteError = true;

                    Thread.Sleep(RandomHelper.GenerateRandonNumber(10000) + 10000);
                    worker.RequestReadError = true;
                } while (!source.Token.IsCancellationRequested);
                Console.WriteLine("请求退出干扰线程");
            }, source.Token);

            taskCreatError.Start();
        }


        /// <summary>
        /// Rate is byte delta times 1000 divided by elapsed ms, in integer arithmetic: 6000 bytes
        /// over 500 ms gives 12000, shown as "12.0KB/S"; 400 bytes over 500 ms gives 800, shown as
        /// "800B/S".
        /// </summary>
        private (string, string) GetSpeed()
        {
            
            string tx = "", rx = "";
            if (sw.ElapsedMilliseconds == 0)
            {
                tx = rx = "0B/S";
            }
            else
            {
                var tx_s = (G.Conn.Stat.TxCnt - txLast) * 1000 / sw.ElapsedMilliseconds;
                var rx_s = (G.Conn.Stat.RxCnt - rxLast) * 1000 / sw.ElapsedMilliseconds;

                if (tx_s < 1000)
                    tx = $"{tx_s}B/S";
                else
                    tx = $"{(tx_s / 1000.0f):0.0}KB/S";

                if (rx_s < 1000)
                    rx = $"{rx_s}B/S";
                else
                    rx = $"{(rx_s / 1000.0f):0.0}KB/S";
            }


            // The baseline and stopwatch reset on every call, so the next call measures only the
            // new interval.
            txLast = G.Conn.Stat.TxCnt;
            rxLast = G.Conn.Stat.RxCnt;
            sw.Restart();

            return (tx, rx);
        }

        /// <summary>
        /// Repeatedly queues 1000 test commands as image data and waits while G.Conn is sending,
        /// polling cancellation every 8 ms; on cancel it drops pending image data. Cancellation is
        /// noticed only during that wait, and a second click cancels a running test.
        /// </summary>
        private void buttonSpeedTest_Click(object sender, EventArgs e)
        {
            if (taskSpeedTest?.Status == TaskStatus.Running)
            {
                sourceSpeedTest.Cancel();
                return;
            }

            sourceSpeedTest = new CancellationTokenSource();
            taskSpeedTest = new Task(async () =>
            {
                while (true)
                {
                    for (int i = 0; i < 1000; i++)
                    {
                        G.Conn.SendData(Commands.CommunicationTest(), CommandSender.Type.ImageData);
                    }

                    while (G.Conn.Sending)
                    {
                        Thread.Sleep(8);

                        if (sourceSpeedTest.Token.IsCancellationRequested)
                        {
                            await G.Conn.Sender.CancelImageData();
                            Console.WriteLine("已退出速度测试");
                            return;
                        }
                    }
                }
            }, sourceSpeedTest.Token);

            taskSpeedTest.Start();
        }

        /// <summary>
        /// Limits are strict: 1000 gives "1000B", 1001 gives "1.0KB", 2500000 gives "2.5MB".
        /// </summary>
        private string GetFriendlyString(long num)
        {
            if (num > 1000 * 1000)
                return $"{(num / (1000.0f*1000.0f)):0.0}MB";

            if (num > 1000)
                return $"{num / 1000.0f:0.0}KB";
            
            return $"{num}B";
        }
    }
}
