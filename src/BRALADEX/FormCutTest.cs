/*
 * Checks that the BRALADEX app answers: the test switches to that app, reads its work status and
 * shows the status, progress and layer on success, or the failing step's message otherwise.
 */
using System;

namespace BRALADEX
{
    /// <summary>
    /// Reads the work status and progress in the BRALADEX app; PASS when it answers.
    /// </summary>
    public class FormCutTest : TroubleshootStartForm
    {
        public FormCutTest() : base("Cut Test", 60)
        {
        }

        protected override async void buttonStart_Click(object sender, EventArgs e)
        {
            // The button stays disabled across the awaits, so repeated clicks cannot start
            // overlapping runs; every path enables it again at the end.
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
                // The shown values are whatever the read left in the shared Device.
                var device = G.Conn.Device;
                this.SetStatus(true, $"Work status: {device.braladexFlag.work_status}\n" +
                    $"Progress: {device.braladexWorkProgress.progress}  Layer: {device.braladexWorkData.layer}");
            }
            this.buttonStart.Enabled = true;
        }
    }
}
