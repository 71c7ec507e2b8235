/*
 * Switches the device to its BRALADEX app, reads the laser data and passes only when the laser
 * type is not 0, listing the laser's readings under the result. Each step stops at the first
 * failure with FAIL and its reason. START stays disabled for the whole run, so a second click
 * can't overlap it.
 */
using System;
using System.Text;

namespace BRALADEX
{
    /// <summary>
    /// Reads the laser status in the BRALADEX app; PASS when a laser is connected (type not 0).
    /// </summary>
    public class FormLaserTest : TroubleshootStartForm
    {
        public FormLaserTest() : base("Laser Test", 170)
        {
        }

        protected override async void buttonStart_Click(object sender, EventArgs e)
        {
            this.buttonStart.Enabled = false;
            var (ok, msg) = await G.Conn.Helper.SwitchAppWise((int)Device.AppIndex.BRALADEX);
            if (!ok)
            {
                this.SetStatus(false, msg);
            }
            else if (!await G.Conn.Helper.ReadBraladexWhenIdle() || !await G.Conn.Helper.ReadBraladexAll())
            {
                // Reached when either read fails; || skips the full read once the idle read has
                // failed.
                this.SetStatus(false, "Read laser info failed");
            }
            else
            {
                var laser = G.Conn.Device.braladexLaserStatusExtern;
                var sb = new StringBuilder();
                sb.Append("Connected: " + (laser.type != 0 ? "YES" : "NO") + "\n");
                // Any type that is neither UNKNOW nor ANALOG is shown as Digital.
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
    }
}
