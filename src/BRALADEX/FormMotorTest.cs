/*
 * Manual jog test for the motion axes. On load the device is switched to its GRBL app and sent a
 * one-byte command followed by $X. After that, each axis button sends one relative rapid G-code
 * move, with the distance taken from the matching text box. Every move raises a counter, which
 * SetLabel writes into the two result labels that GetResult hands back to the caller. A separate
 * button erases a flash region from the SYSTEM app and then switches back to GRBL, but only after
 * a connection check, a fresh system read and a minimum system version check.
 */
using Library;
using Library.Extension;
using Library.View;
using System;
using System.Text;
using System.Windows.Forms;

namespace BRALADEX
{
    public partial class FormMotorTest : TroubleshootCellForm
    {
        /// <summary>
        /// Number of jog lines sent while this form is open; it counts sends, not confirmed moves.
        /// </summary>
        private int testCount = 0;

        public FormMotorTest()
        {
            this.InitializeComponent();
            this.Font = CultureInfoHelper.GetMainFont();
        }

        public override (Label status, Label message) GetResult()
        {
            return (this.labelTitle, this.labelDetail);
        }

        async private void FormMotorTest_Load(object sender, EventArgs e)
        {
            var conn = G.Conn;
            // Moves need the GRBL app running. On failure the labels show FAIL in red before the
            // form closes, so the pair returned by GetResult keeps the failure.
            var (ok, msg) = await conn.Helper.SwitchAppWise((int)Device.AppIndex.GRBL);
            if (!ok)
            {
                this.SetLabel(false, "FAIL", msg);
                ToastEx.Toast(this, "FAIL", ToastType.Error, 1);
                this.Close();
                return;
            }

            // Both commands are queued without awaiting any reply; $X is GRBL's alarm-unlock
            // command.
            conn.SendData(new byte[] { 0x18 }, CommandSender.Type.Command);
            conn.SendData(Encoding.ASCII.GetBytes("$X\n"), CommandSender.Type.Command);
        }

        private void button_Click(object sender, EventArgs e)
        {
            var button = (Button)sender;

            var s = new StringBuilder();
            // G91 makes the move relative and G0 makes it rapid. All eight buttons share this
            // handler, and only the branch matching the sender appends an axis. For example,
            // buttonX2 with textBoxXY holding 10 sends "G91 G0 X-10\n", while buttonX1 sends "G91
            // G0 X 10\n". X and Y share one distance box, and the box text is appended exactly as
            // typed.
            s.Append("G91 G0 ");
            if (button == this.buttonX1)
            {
                s.Append("X " + textBoxXY.Text);
            }
            if (button == this.buttonX2)
            {
                s.Append("X-" + textBoxXY.Text);
            }
            if (button == this.buttonY1)
            {
                s.Append("Y " + textBoxXY.Text);
            }
            if (button == this.buttonY2)
            {
                s.Append("Y-" + textBoxXY.Text);
            }

            if (button == this.buttonZ1)
            {
                s.Append("Z " + textBoxZ.Text);
            }
            if (button == this.buttonZ2)
            {
                s.Append("Z-" + textBoxZ.Text);
            }

            if (button == this.buttonA1)
            {
                s.Append("A " + textBoxA.Text);
            }
            if (button == this.buttonA2)
            {
                s.Append("A-" + textBoxA.Text);
            }

            s.Append("\n");
            G.Conn.SendData(Encoding.ASCII.GetBytes(s.ToString()), CommandSender.Type.Command);

            // The counter rises on every send; nothing here checks whether the device accepted the
            // line.
            this.SetLabel(null, "Result", $"Test Count\n{++testCount}");
        }

        /// <summary>
        /// A null pass shows the title in black, true in green and false in red; title and detail
        /// are written in every case.
        /// </summary>
        private void SetLabel(bool? pass, string title, string detail)
        {
            if (pass == null)
            {
                this.labelTitle.ForeColor = System.Drawing.Color.Black;
                this.labelTitle.Text = title;
                this.labelDetail.Text = detail;
            }

            if (pass == true)
            {
                this.labelTitle.ForeColor = System.Drawing.Color.Green;
                this.labelTitle.Text = title;
                this.labelDetail.Text = detail;
            }

            if (pass == false)
            {
                this.labelTitle.ForeColor = System.Drawing.Color.Red;
                this.labelTitle.Text = title;
                this.labelDetail.Text = detail;
            }
        }

        async private void buttonEraseGrblSettings_Click(object sender, EventArgs e)
        {
            var conn = G.Conn;

            if (!conn.Connected)
            {
                this.ShowMessageBox("Connection break.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // The version check below reads conn.Device, so it only runs after this read succeeds.
            var readOk = await conn.Helper.ReadSystemAll();
            if (!readOk)
            {
                this.ShowMessageBox("Read system failed", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // Firmware older than v1.0.8 is refused here, before any app switch happens.
            if (conn.Device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version < new Library.Types.Ver("v1.0.8"))
            {
                this.ShowMessageBox("This function is for system version >= v1.0.8, please update your firmware version and try again", "Sorry", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            var (ok, msg) = await conn.Helper.SwitchAppWise((int)Device.AppIndex.SYSTEM);
            if (!ok)
            {
                this.ShowMessageBox(msg, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // The erase is sent from the SYSTEM app without awaiting a reply, and then control
            // returns to GRBL. If that second switch fails, the erase has already gone out and
            // only the error is shown, not the Done toast.
            conn.SendData(Commands.EraseFlash(0x08038000, 1024), CommandSender.Type.Command);

            (ok, msg) = await conn.Helper.SwitchAppWise((int)Device.AppIndex.GRBL);
            if (!ok)
            {
                this.ShowMessageBox(msg, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            ToastEx.Toast(this, "Done", ToastType.Success, 1);
        }
    }
}
