/*
 * Subclasses pass a title and detail height and override buttonStart_Click, which reports its
 * outcome through SetStatus. GetResult hands the title and detail labels themselves back to the
 * TroubleshootCell that opened the form. Until START runs, the title reads Not Tested.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// A small test screen of the Troubleshooting Center: a START button, then PASS in green or
    /// FAIL in red with the detail below it.
    /// </summary>
    public abstract class TroubleshootStartForm : TroubleshootCellForm
    {
        protected Button buttonStart;
        protected Label labelTitle;
        protected Label labelDetail;

        protected TroubleshootStartForm(string text, int detailHeight)
        {
            this.InitializeComponent(text, detailHeight);
            this.Font = CultureInfoHelper.GetMainFont();
        }

        public override (Label status, Label message) GetResult()
        {
            return (this.labelTitle, this.labelDetail);
        }

        protected abstract void buttonStart_Click(object sender, EventArgs e);

        /// <summary>
        /// true shows a green PASS, false a red FAIL; the detail text stays black.
        /// </summary>
        protected void SetStatus(bool pass, string detail)
        {
            this.labelTitle.ForeColor = pass ? Color.Green : Color.Red;
            this.labelTitle.Text = pass ? "PASS" : "FAIL";
            this.labelDetail.Text = detail;
        }

        /// <summary>
        /// The window grows with the detail label: a detail height of 170 gives a client area 290
        /// pixels tall.
        /// </summary>
        private void InitializeComponent(string text, int detailHeight)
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
            this.labelDetail.Size = new Size(360, detailHeight);
            this.ClientSize = new Size(400, detailHeight + 120);
            this.Controls.Add(this.labelDetail);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.buttonStart);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.Name = this.GetType().Name;
            this.Text = text;
            this.ResumeLayout(false);
        }
    }
}
