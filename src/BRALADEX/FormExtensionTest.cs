using System;

namespace BRALADEX
{
    /// <summary>
    /// Reads the device flags (extensions and switches); PASS when they are read.
    /// </summary>
    public class FormExtensionTest : TroubleshootStartForm
    {
        public FormExtensionTest() : base("Extension Test", 170)
        {
        }

        protected override async void buttonStart_Click(object sender, EventArgs e)
        {
            this.buttonStart.Enabled = false;
            var ok = await G.Conn.Helper.ReadSystemFlag();
            this.SetStatus(ok, ok ? G.Conn.Device.systemFlags.ToString() : "Read flags failed");
            this.buttonStart.Enabled = true;
        }
    }
}
