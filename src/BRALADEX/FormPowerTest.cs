using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// Reads the system debug info and the current diagnostics; PASS when both answer.
    /// </summary>
    public class FormPowerTest : TroubleshootCellForm
    {
        private Button buttonStart;
        private Label labelTitle;
        private Label labelDetail;

        public FormPowerTest()
        {
            this.InitializeComponent();
            this.Font = CultureInfoHelper.GetMainFont();
        }

        public override (Label status, Label message) GetResult()
        {
            return (this.labelTitle, this.labelDetail);
        }

        private async void buttonStart_Click(object sender, EventArgs e)
        {
            this.buttonStart.Enabled = false;
            var device = G.Conn.Device;
            var debugOk = await G.Conn.Helper.ReadSystemDebug();
            var currentOk = await G.Conn.Helper.ReadSysCurrDiagnostics();

            // Voltages as the Troubleshooting Center shows them: vin in volts, the rest in mV.
            var sb = new StringBuilder();
            if (!debugOk)
            {
                sb.Append("System debug info: no answer\n");
            }
            if (!currentOk)
            {
                sb.Append("Current diagnostics: no answer\n");
            }
            sb.Append($"DC Voltage: {device.systemDebugInfo.vin_voltage / 1000.0f:0.0}V  Vdd: {device.systemDebugInfo.vdd_voltage}mV\n");
            sb.Append($"Min vin: {device.systemDebugInfo.vin_min}mV  Min vdd: {device.systemDebugInfo.vdd_min}mV\n");
            sb.Append($"Vref: {device.systemDebugInfo.vref}mV\n");
            sb.Append($"Laser current: {device.currentInfo.laser_current}mA\n");
            sb.Append($"Motor current: {device.currentInfo.motor_current}mA\n");
            this.SetStatus(debugOk && currentOk, sb.ToString());
            this.buttonStart.Enabled = true;
        }

        /// <summary>
        /// true shows a green PASS, false a red FAIL; the detail text stays black.
        /// </summary>
        private void SetStatus(bool pass, string detail)
        {
            this.labelTitle.ForeColor = pass ? Color.Green : Color.Red;
            this.labelTitle.Text = pass ? "PASS" : "FAIL";
            this.labelDetail.Text = detail;
        }

        private void InitializeComponent()
        {
            this.buttonStart = new Button();
            this.labelTitle = new Label();
            this.labelDetail = new Label();
            this.SuspendLayout();
            this.buttonStart.Location = new Point(120, 20);
            this.buttonStart.Size = new Size(160, 40);
            this.buttonStart.Text = "START";
            this.buttonStart.Click += new EventHandler(this.buttonStart_Click);
            this.labelTitle.Location = new Point(20, 75);
            this.labelTitle.Size = new Size(360, 25);
            this.labelTitle.Text = "Not Tested";
            this.labelDetail.Location = new Point(20, 105);
            this.labelDetail.Size = new Size(360, 170);
            this.ClientSize = new Size(400, 290);
            this.Controls.Add(this.labelDetail);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.buttonStart);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.Name = "FormPowerTest";
            this.Text = "Power Test";
            this.ResumeLayout(false);
        }
    }
}
