/*
 * Troubleshooting hub that binds each TroubleshootCell to the test form it opens. It keeps device
 * information refreshed for as long as the hub is shown. Loading raises G.DoNotCheckConnection and
 * closing lowers it again. Loading also asks the device to run its BRALADEX app, then calls
 * ShowDeviceInfo once and again about every second, skipping passes while a dialog is showing.
 * Each pass reads system data into G.Conn.Device and fills the info, flags and debug labels. It
 * then attempts a BRALADEX read for the laser label.
 */
using Library;
using Library.Extension;
using Library.Helper;
using Library.Types;
using System;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BRALADEX
{
    public partial class FormTroubleshoot : Form
    {
        public FormTroubleshoot()
        {
            this.InitializeComponent();
            this.Font = CultureInfoHelper.GetMainFont();


            // Each cell is bound to the form type it opens, matching the BoxName captions set in
            // the designer; for example, cell6, "Motion Test", opens FormMotorTest.
            this.troubleshootCell1.SetActionForm(typeof(FormConnTest));
            this.troubleshootCell2.SetActionForm(typeof(FormStorageTest));
            this.troubleshootCell3.SetActionForm(typeof(FormPowerTest));
            this.troubleshootCell4.SetActionForm(typeof(FormLaserTest));
            this.troubleshootCell5.SetActionForm(typeof(FormExtensionTest));
            this.troubleshootCell6.SetActionForm(typeof(FormMotorTest));
            this.troubleshootCell7.SetActionForm(typeof(FormHomingTest));
            this.troubleshootCell8.SetActionForm(typeof(FormLongTest));
            this.troubleshootCell9.SetActionForm(typeof(FormCutTest));
        }

        async private void FormTroubleshoot_Load(object sender, EventArgs e)
        {
            // This is incremented here and decremented in FormClosed, so each open of this form is
            // balanced by one close.
            G.DoNotCheckConnection++;

            // A failed switch only shows a warning; the device info refresh below still runs.
            var (ok, msg) = await G.Conn.Helper.SwitchAppWise((int)Device.AppIndex.BRALADEX);
            if (!ok)
            {
                this.ShowMessageBox("Run BRALADEX app failed", "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            await this.ShowDeviceInfo();
            // The loop polls about once a second while this form is shown. It skips the refresh
            // while this form is showing a dialog, such as an opened test form.
            while (FormHelper.IsFormShowing(this))
            {
                if (!FormHelper.IsFormShowingDialog(this))
                {
                    await this.ShowDeviceInfo();
                }
                await Task.Delay(1000);
            }
        }

        private void FormTroubleshoot_FormClosed(object sender, FormClosedEventArgs e)
        {
            G.DoNotCheckConnection--;
        }

        async private Task ShowDeviceInfo()
        {
            var device = G.Conn.Device;

            // The title is rebuilt on every pass from the executing assembly version and the
            // current connection way.
            this.Text = $"Troubleshooting Center " +
                $" on version:【{new Ver(Assembly.GetExecutingAssembly().GetName().Version)}】" +
                $" with 【{G.Conn.Way}】 connected";

            // Every field written below comes from G.Conn.Device after this read. If the read
            // fails, a message is shown and the form closes.
            var readOk = await G.Conn.Helper.ReadSystemAll();
            if (!readOk)
            {
                this.ShowMessageBox("Read system failed", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.Close();
                return;
            }

            var sb = new StringBuilder();
            sb.Append($"Device Information:" + "\n");
            sb.Append($"    Model: " + device.ModelName + "\n");
            sb.Append($"    SN: " + device.systemInfo.sn + "\n");
            sb.Append($"    " + $"Hardware Version: {device.systemInfo.hw_ver}" + "\n");
            sb.Append($"    Storage Space: " + FileHelper.GetFileSizeFriendlyName(device.systemInfoExtern.sflash_size) + "\n");
            sb.Append($"    BLE: " + device.systemInfoExtern.GetBleMacAddrString() + "\n");
            sb.Append($"    " + $"SYS Version: {device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version}" + "\n");
            sb.Append($"    " + $"BRALADEX Version: {device.systemAppInfo.apps[(int)Device.AppIndex.BRALADEX].app_version}" + "\n");
            sb.Append($"    " + $"GRBL Version: {device.systemAppInfo.apps[(int)Device.AppIndex.GRBL].app_version}" + "\n");
            this.labelInfo.Text = sb.ToString();

            sb = new StringBuilder();
            sb.Append($"Device Flags:" + "\n");
            sb.Append($"{device.systemFlags}" + "\n");
            this.labelFlags.Text = sb.ToString();

            sb = new StringBuilder();
            sb.Append($"System Debug info:" + "\n");
            // vin_voltage is divided by 1000 and printed with one decimal, so 12345 becomes 12.3V;
            // the other values are printed raw with an mV suffix.
            sb.Append($"    " + $"DC Voltage: {device.systemDebugInfo.vin_voltage / 1000.0f:0.0}V" + "\n");
            sb.Append($"    " + $"Vdd: {device.systemDebugInfo.vdd_voltage}mV" + "\n");
            sb.Append($"    " + $"Min vin: {device.systemDebugInfo.vin_min}mV" + "\n");
            sb.Append($"    " + $"Min vdd: {device.systemDebugInfo.vdd_min}mV" + "\n");
            sb.Append($"    " + $"Max vdd std err: {device.systemDebugInfo.vdd_err_max}mV" + "\n");
            sb.Append($"    " + $"Now vdd std err: {device.systemDebugInfo.vdd_err_now}mV" + "\n");
            sb.Append($"    " + $"Vref: {device.systemDebugInfo.vref}mV" + "\n");
            sb.Append($"    " + $"Vmodel: {device.systemDebugInfo.v_model}  {device.systemDebugInfo.v_hw_1}  {device.systemDebugInfo.v_hw_2}" + "\n");
            sb.Append($"    " + $"Accelerometer X: {device.systemDebugInfo.acc_x}  Y: {device.systemDebugInfo.acc_y}" + "\n");
            this.labelPowerInfo.Text = sb.ToString();

            // Laser data is only available while the BRALADEX app runs. On failure a placeholder
            // is shown and the labels above keep this pass's values.
            var readOk2 = await G.Conn.Helper.ReadBraladexAll();
            // In this case the flags and debug labels still show this pass's values.
            if (!readOk2)
            {
                this.labelLaserStatus.Text = "Laser info:" + "\n" + "    Available when BRALADEX running.";
                return;
            }

            var laser = device.braladexLaserStatusExtern;

            sb = new StringBuilder();
            sb.Append($"Laser info:" + "\n");
            // Any nonzero type counts as connected. A type that is neither UNKNOW nor ANALOG is
            // labelled Digital.
            sb.Append($"    Connected:" + (laser.type != 0 ? "YES" : "NO") + "\n");
            sb.Append($"    Type:" + (laser.type == (byte)Device.BraladexLaserType.UNKNOW ? "Unknow" :
                                     laser.type == (byte)Device.BraladexLaserType.ANALOG ? "Analog" : "Digital") + "\n");
            // The temperature joins t and ts with a dot, so t 25 and ts 3 give 25.3C.
            sb.Append($"    " + $"Temperature:{laser.t}.{laser.ts}C" + "\n");
            sb.Append($"    " + $"PWM Read Back:{laser.pwm_input}%" + "\n");
            sb.Append($"    " + $"Digital ID:{laser.id}" + "\n");
            sb.Append($"    " + $"CmdVer:{laser.cmd_ver}" + "\n");
            sb.Append($"    " + $"FwVer:{laser.fw_ver}" + "\n");
            sb.Append($"    " + $"Arr:{laser.arr}" + "\n");
            this.labelLaserStatus.Text = sb.ToString();
        }
    }
}
