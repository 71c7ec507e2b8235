using System;
using System.Drawing;

namespace BRALADEX
{
    /// <summary>
    /// Opens the Connection Bridge for a long run; when it closes, shows the runs it logged.
    /// </summary>
    public class FormLongTest : TroubleshootStartForm
    {
        public FormLongTest() : base("Long Time Test", 170)
        {
        }

        protected override void buttonStart_Click(object sender, EventArgs e)
        {
            new FormConnBridge().ShowDialog(this);
            // Item1 turns false after any run that ended with an error; Item2 has a line per run.
            var log = FormConnBridge.ResultLog;
            if (log.Item2 == "")
            {
                this.labelTitle.ForeColor = Color.Black;
                this.labelTitle.Text = "Not Tested";
                return;
            }
            this.SetStatus(log.Item1, log.Item2);
        }
    }
}
