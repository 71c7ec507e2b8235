using System;
using System.Text;

namespace BRALADEX
{
    /// <summary>
    /// Homes the machine in the GRBL app ($H), then reads the homing info; PASS when it answers.
    /// </summary>
    public class FormHomingTest : TroubleshootStartForm
    {
        public FormHomingTest() : base("Homing Test", 60)
        {
        }

        protected override async void buttonStart_Click(object sender, EventArgs e)
        {
            this.buttonStart.Enabled = false;
            var (ok, msg) = await G.Conn.Helper.SwitchAppWise((int)Device.AppIndex.GRBL);
            if (!ok)
            {
                this.SetStatus(false, msg);
            }
            else
            {
                G.Conn.SendData(Encoding.ASCII.GetBytes("$H\n"), CommandSender.Type.Command);
                ok = await G.Conn.Helper.ReadHomingInfo();
                this.SetStatus(ok, ok ? $"Homed: {(G.Conn.Device.homingInfo.homed ? "YES" : "NO")}" : "Read homing info failed");
            }
            this.buttonStart.Enabled = true;
        }
    }
}
