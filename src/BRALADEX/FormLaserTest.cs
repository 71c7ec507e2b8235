using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// Reads the laser status in the BRALADEX app; PASS when a laser is connected (type not 0).
    /// </summary>
    public class FormLaserTest : TroubleshootCellForm
    {
        private Button buttonStart;
        private Label labelTitle;
        private Label labelDetail;

        public FormLaserTest()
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
            var (ok, msg) = await G.Conn.Helper.SwitchAppWise((int)Device.AppIndex.BRALADEX);
            if (!ok)
            {
                this.SetStatus(false, msg);
            }
            else if (!await G.Conn.Helper.ReadBraladexWhenIdle() || !await G.Conn.Helper.ReadBraladexAll())
            {
                this.SetStatus(false, "Read laser info failed");
            }
            else
            {
                var laser = G.Conn.Device.braladexLaserStatusExtern;
                var sb = new StringBuilder();
                sb.Append("Connected: " + (laser.type != 0 ? "YES" : "NO") + "\n");
                sb.Append("Type: " + (laser.type == (byte)Device.BraladexLaserType.UNKNOW ? "Unknow" :
                                     laser.type == (byte)Device.BraladexLaserType.ANALOG ? "Analog" : "Digital") + "\n");
                sb.Append($"Temperature: {laser.t}.{laser.ts}C\n");
                sb.Append($"PWM Read Back: {laser.pwm_input}%\n");
                sb.Append($"Digital ID: {laser.id}\n");
                sb.Append($"CmdVer: {laser.cmd_ver}  FwVer: {laser.fw_ver}  Arr: {laser.arr}\n");
                this.SetStatus(laser.type != 0, sb.ToString());
            }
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
            this.Name = "FormLaserTest";
            this.Text = "Laser Test";
            this.ResumeLayout(false);
        }
    }
}
