/*
 * Downloads the firmware list named by the FirmwareListUrl app setting, fills the three combo
 * boxes with the entries matched to the connected device, and only then enables Update. A click
 * maps each checked box's selected index back into the same matched list and hands the picks to
 * FirmwareUpdater, whose log is streamed into the text box. While flashing runs,
 * G.DoNotCheckConnection is raised so the main window's link check keeps off the device.
 * Afterwards the system info is reread to show the new versions.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// Reads the remote firmware list, offers the entries that match the connected device for SYS,
    /// BRALADEX and GRBL, and flashes the chosen ones, showing the updater's progress.
    /// </summary>
    public class FormFirmwareUpdate : Form
    {
        private Label labelInfo;
        private Label labelDevice;
        private CheckBox checkSys;
        private CheckBox checkBraladex;
        private CheckBox checkGrbl;
        private ComboBox comboSys;
        private ComboBox comboBraladex;
        private ComboBox comboGrbl;
        private Button buttonUpdate;
        private TextBox textLog;

        public FormFirmwareUpdate()
        {
            InitializeComponent();
            this.Font = CultureInfoHelper.GetMainFont();
        }

        private async void FormFirmwareUpdate_Load(object sender, EventArgs e)
        {
            this.labelInfo.Text = "Reading firmware list...";
            var res = await G.Fw_manager.GetRemoteFirmwareConfig(ConfigurationManager.AppSettings["FirmwareListUrl"]);
            if (!res.Item1)
            {
                // On a failed download the message is shown and Update stays disabled, as
                // InitializeComponent left it.
                this.labelInfo.Text = res.Item2;
                return;
            }
            G.Fw_manager.GetMatchedFwAndFillCombox(G.Conn.Device, this.comboSys, this.comboBraladex, this.comboGrbl);
            this.ShowDevice();
            this.buttonUpdate.Enabled = true;
        }

        private void ShowDevice()
        {
            var device = G.Conn.Device;
            var apps = device.systemAppInfo.apps;
            this.labelDevice.Text = $"{device.ModelName}  SYS {apps[(int)Device.AppIndex.SYSTEM].app_version}  " +
                $"BRALADEX {apps[(int)Device.AppIndex.BRALADEX].app_version}  GRBL {apps[(int)Device.AppIndex.GRBL].app_version}";
            this.labelInfo.Text = G.Fw_manager.IsThereAnyFirmwareUpdateAvaiableForMe(device).Item3
                ? "New firmware is available for your device." : "Your firmware is up to date.";
        }

        private async void buttonUpdate_Click(object sender, EventArgs e)
        {
            // The combo boxes hold the matched lists in order.
            var list = G.Fw_manager.GetMatchedFirmwareList(G.Conn.Device);
            // A checked box with nothing selected yields null, the same as an unchecked one.
            var sys = this.checkSys.Checked ? Pick(list.sys_list, this.comboSys) : null;
            var braladex = this.checkBraladex.Checked ? Pick(list.braladex_list, this.comboBraladex) : null;
            var grbl = this.checkGrbl.Checked ? Pick(list.grbl_list, this.comboGrbl) : null;
            if (sys == null && braladex == null && grbl == null)
            {
                this.AppendLog("Choose the firmware to update.\n");
                return;
            }

            this.buttonUpdate.Enabled = false;
            // A counter rather than a flag, so several screens can pause the check at once; it is
            // lowered below only after the reread.
            G.DoNotCheckConnection++;
            var res = await new FirmwareUpdater(G.Conn, this.AppendLog).Start(sys, braladex, grbl, true, true);
            this.AppendLog(res.Item2 + "\n");
            // Rereads the versions after flashing; the label keeps the old ones if this read
            // fails.
            if (await G.Conn.Helper.ReadSystemAll())
            {
                this.ShowDevice();
            }
            G.DoNotCheckConnection--;
            this.buttonUpdate.Enabled = true;
        }

        private static Firmware Pick(List<Firmware> list, ComboBox box)
        {
            // SelectedIndex is -1 when nothing is chosen, which gives null.
            return box.SelectedIndex >= 0 ? list[box.SelectedIndex] : null;
        }

        private void AppendLog(string s)
        {
            // BeginInvoke runs the append on the UI thread whatever thread logs; TextBox needs
            // \r\n for line breaks, so "Done\n" becomes "Done\r\n".
            this.BeginInvoke(new Action(() => this.textLog.AppendText(s.Replace("\n", "\r\n"))));
        }

        private void InitializeComponent()
        {
            this.labelInfo = new Label();
            this.labelDevice = new Label();
            this.checkSys = new CheckBox();
            this.checkBraladex = new CheckBox();
            this.checkGrbl = new CheckBox();
            this.comboSys = new ComboBox();
            this.comboBraladex = new ComboBox();
            this.comboGrbl = new ComboBox();
            this.buttonUpdate = new Button();
            this.textLog = new TextBox();
            this.SuspendLayout();
            this.labelInfo.Location = new Point(20, 15);
            this.labelInfo.Size = new Size(560, 25);
            this.labelDevice.Location = new Point(20, 45);
            this.labelDevice.Size = new Size(560, 25);
            var row = 0;
            foreach (var (check, combo, text) in new[] { (this.checkSys, this.comboSys, "SYS"), (this.checkBraladex, this.comboBraladex, "BRALADEX"), (this.checkGrbl, this.comboGrbl, "GRBL") })
            {
                check.Text = text;
                check.Location = new Point(20, 80 + row * 35);
                check.Size = new Size(110, 25);
                combo.DropDownStyle = ComboBoxStyle.DropDownList;
                combo.Location = new Point(140, 80 + row * 35);
                combo.Size = new Size(250, 25);
                this.Controls.Add(check);
                this.Controls.Add(combo);
                row++;
            }
            this.buttonUpdate.Enabled = false;
            this.buttonUpdate.Location = new Point(410, 80);
            this.buttonUpdate.Size = new Size(170, 40);
            this.buttonUpdate.Text = "Update";
            this.buttonUpdate.Click += new EventHandler(this.buttonUpdate_Click);
            this.textLog.Location = new Point(20, 190);
            this.textLog.Multiline = true;
            this.textLog.ReadOnly = true;
            this.textLog.ScrollBars = ScrollBars.Vertical;
            this.textLog.Size = new Size(560, 220);
            this.ClientSize = new Size(600, 430);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.labelDevice);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.textLog);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormFirmwareUpdate";
            this.Text = "Firmware Update";
            this.Load += new EventHandler(this.FormFirmwareUpdate_Load);
            this.ResumeLayout(false);
        }
    }
}
