using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// Reads the device flags (extensions and switches); PASS when they are read.
    /// </summary>
    public class FormExtensionTest : TroubleshootCellForm
    {
        private Button buttonStart;
        private Label labelTitle;
        private Label labelDetail;

        public FormExtensionTest()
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
            var ok = await G.Conn.Helper.ReadSystemFlag();
            this.SetStatus(ok, ok ? G.Conn.Device.systemFlags.ToString() : "Read flags failed");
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
            this.Name = "FormExtensionTest";
            this.Text = "Extension Test";
            this.ResumeLayout(false);
        }
    }
}
