/*
 * Polls the link once a second from the Load handler for as long as the window lives. With no
 * connection it searches the CH340 ports. With a connection it reads the system flags as a
 * heartbeat and breaks the link when that read fails, so the next pass searches again. Any screen
 * that raises G.DoNotCheckConnection above 0 suspends both steps without stopping the loop. The
 * connected device is shown by model, serial number, hardware and app versions, and the three
 * buttons open the other tools as modal dialogs.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// Finds the device on its USB serial ports, connects and shows it, then checks the link every
    /// second while no other screen talks to the device (G.DoNotCheckConnection is 0).
    /// </summary>
    public class FormMain : Form
    {
        private Label labelStatus;
        private Label labelDevice;
        private Button buttonTroubleshoot;
        private Button buttonFirmwareUpdate;
        private Button buttonConnBridge;

        public FormMain()
        {
            InitializeComponent();
            this.Font = CultureInfoHelper.GetMainFont();
        }

        private async void FormMain_Load(object sender, EventArgs e)
        {
            // The loop resumes on the UI thread after each await and ends once the form is
            // disposed.
            while (!this.IsDisposed)
            {
                if (G.DoNotCheckConnection == 0)
                {
                    if (!G.Conn.Connected)
                    {
                        await this.ConnectDevice();
                    }
                    else if (!await G.Conn.Helper.ReadSystemFlag())
                    {
                        this.SetStatus(false, "Connection lost, searching the device again...");
                        G.Conn.BreakConnection();
                        // Skips the delay so the search starts at once on the next pass.
                        continue;
                    }
                }
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Tries each port of the device's USB adapter until one verifies, then reads the device.
        /// </summary>
        private async Task ConnectDevice()
        {
            var ports = USBHelper.GetBraladexDevicePort();
            if (ports.Count == 0)
            {
                this.SetStatus(false, "No device found, please plug in the USB cable.");
                return;
            }

            (bool, string) res = (false, "");
            // Ports come sorted by name from SerialHelper; the first that connects wins, and if
            // none does, res holds the last port's error.
            foreach (var port in ports)
            {
                G.Conn.Configure(port);
                // try_times is 1: one attempt per port before moving on.
                res = await G.Conn.Connect(1);
                if (res.Item1)
                {
                    break;
                }
            }
            if (!res.Item1)
            {
                this.SetStatus(false, $"Connect device failed: {res.Item2}");
                return;
            }
            if (!await G.Conn.Helper.ReadSystemAll())
            {
                this.SetStatus(false, "Read system failed");
                // Dropping the link here makes the Load loop start a fresh search on its next pass
                // instead of treating the device as connected.
                G.Conn.BreakConnection();
                return;
            }
            this.ShowDevice(ports);
        }

        private void ShowDevice(System.Collections.Generic.List<string> ports)
        {
            var device = G.Conn.Device;
            var sb = new StringBuilder();
            sb.Append($"Model: {device.ModelName}\n");
            sb.Append($"SN: {device.systemInfo.sn}\n");
            sb.Append($"Hardware Version: {device.systemInfo.hw_ver}\n");
            sb.Append($"SYS Version: {device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version}\n");
            sb.Append($"BRALADEX Version: {device.systemAppInfo.apps[(int)Device.AppIndex.BRALADEX].app_version}\n");
            sb.Append($"GRBL Version: {device.systemAppInfo.apps[(int)Device.AppIndex.GRBL].app_version}\n");
            this.labelDevice.Text = sb.ToString();
            // Lists every port the adapter showed, not only the one connected.
            this.SetStatus(true, $"Connected with 【{G.Conn.Way}】 on {string.Join(", ", ports)}");
        }

        private void SetStatus(bool connected, string text)
        {
            this.labelStatus.ForeColor = connected ? Color.Green : Color.Red;
            this.labelStatus.Text = text;
            if (!connected)
            {
                // Clearing the device details keeps stale data from showing under a red status.
                this.labelDevice.Text = "";
            }
        }

        private void buttonTroubleshoot_Click(object sender, EventArgs e)
        {
            new FormTroubleshoot().ShowDialog(this);
        }

        private void buttonFirmwareUpdate_Click(object sender, EventArgs e)
        {
            new FormFirmwareUpdate().ShowDialog(this);
        }

        private void buttonConnBridge_Click(object sender, EventArgs e)
        {
            new FormConnBridge().ShowDialog(this);
        }

        private void InitializeComponent()
        {
            this.labelStatus = new Label();
            this.labelDevice = new Label();
            this.buttonTroubleshoot = new Button();
            this.buttonFirmwareUpdate = new Button();
            this.buttonConnBridge = new Button();
            this.SuspendLayout();
            this.labelStatus.AutoSize = false;
            this.labelStatus.Location = new Point(20, 15);
            this.labelStatus.Size = new Size(560, 40);
            this.labelStatus.Text = "Searching device...";
            this.labelDevice.AutoSize = false;
            this.labelDevice.Location = new Point(20, 60);
            this.labelDevice.Size = new Size(560, 140);
            this.buttonTroubleshoot.Location = new Point(20, 210);
            this.buttonTroubleshoot.Size = new Size(170, 40);
            this.buttonTroubleshoot.Text = "Troubleshooting";
            this.buttonTroubleshoot.Click += new EventHandler(this.buttonTroubleshoot_Click);
            this.buttonFirmwareUpdate.Location = new Point(400, 210);
            this.buttonFirmwareUpdate.Size = new Size(170, 40);
            this.buttonFirmwareUpdate.Text = "Firmware Update";
            this.buttonFirmwareUpdate.Click += new EventHandler(this.buttonFirmwareUpdate_Click);
            this.buttonConnBridge.Location = new Point(210, 210);
            this.buttonConnBridge.Size = new Size(170, 40);
            this.buttonConnBridge.Text = "Connection Bridge";
            this.buttonConnBridge.Click += new EventHandler(this.buttonConnBridge_Click);
            this.ClientSize = new Size(600, 270);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelDevice);
            this.Controls.Add(this.buttonTroubleshoot);
            this.Controls.Add(this.buttonFirmwareUpdate);
            this.Controls.Add(this.buttonConnBridge);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.Text = "BRALADEX";
            this.Load += new EventHandler(this.FormMain_Load);
            this.ResumeLayout(false);
        }
    }
}
