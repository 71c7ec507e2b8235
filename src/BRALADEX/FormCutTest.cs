using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// Reads the work status and progress in the BRALADEX app; PASS when it answers.
    /// </summary>
    public class FormCutTest : TroubleshootCellForm
    {
        private Button buttonStart;
        private Label labelTitle;
        private Label labelDetail;

        public FormCutTest()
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
            else if (!await G.Conn.Helper.ReadBraladexWhenWorking())
            {
                this.SetStatus(false, "Read work status failed");
            }
            else
            {
                var device = G.Conn.Device;
                this.SetStatus(true, $"Work status: {device.braladexFlag.work_status}\n" +
                    $"Progress: {device.braladexWorkProgress.progress}  Layer: {device.braladexWorkData.layer}");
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
            this.labelDetail.Size = new Size(360, 60);
            this.ClientSize = new Size(400, 180);
            this.Controls.Add(this.labelDetail);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.buttonStart);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.Name = "FormCutTest";
            this.Text = "Cut Test";
            this.ResumeLayout(false);
        }
    }
}
