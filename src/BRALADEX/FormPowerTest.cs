/*
 * Runs both reads even when the first fails, then prints whatever values the Device object holds.
 * The test passes only when both reads answered, and each read that did not answer gets its own
 * line above the figures.
 */
using System;
using System.Text;

namespace BRALADEX
{
    /// <summary>
    /// Reads the system debug info and the current diagnostics; PASS when both answer.
    /// </summary>
    public class FormPowerTest : TroubleshootStartForm
    {
        public FormPowerTest() : base("Power Test", 170)
        {
        }

        protected override async void buttonStart_Click(object sender, EventArgs e)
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
            // vin_voltage is held in millivolts, so 12345 shows as 12.3V.
            sb.Append($"DC Voltage: {device.systemDebugInfo.vin_voltage / 1000.0f:0.0}V  Vdd: {device.systemDebugInfo.vdd_voltage}mV\n");
            sb.Append($"Min vin: {device.systemDebugInfo.vin_min}mV  Min vdd: {device.systemDebugInfo.vdd_min}mV\n");
            sb.Append($"Vref: {device.systemDebugInfo.vref}mV\n");
            sb.Append($"Laser current: {device.currentInfo.laser_current}mA\n");
            sb.Append($"Motor current: {device.currentInfo.motor_current}mA\n");
            // One unanswered read is enough for FAIL.
            this.SetStatus(debugOk && currentOk, sb.ToString());
            this.buttonStart.Enabled = true;
        }
    }
}
