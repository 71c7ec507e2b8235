/*
 * Runs a flash test on a connected device from a small dialog. One click handler serves both
 * buttons: it asks the connection helper to switch to the BRALADEX app, then sends flash-test
 * commands in 4096-byte blocks and waits for each reply before moving on. Three fields kept across
 * clicks (Testing, RequestStop, type) let a second click on the running test's button ask for a
 * stop. A click on the other button, or closing the form, is refused until the loop ends.
 * SetStatus sets the status text and colour, and the progress bar shows the confirmed share.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Library.Helper;
using Library.View;

namespace BRALADEX
{
    public class FormSysTest : Form
    {
        private enum TestType
        {
            Quick,
            Full
        }

        /// <summary>
        /// True from the click that starts a test until the end of that handler; checked by later
        /// clicks and by FormClosing.
        /// </summary>
        private bool Testing;

        /// <summary>
        /// Set by clicking the running test's button again. The loop checks it only before sending
        /// a block, so a block already sent is still waited on first.
        /// </summary>
        private bool RequestStop;

        /// <summary>
        /// Which test is running; it picks the button that reads STOP and the byte target, and is
        /// only meaningful while Testing is true.
        /// </summary>
        private TestType type;

        private System.ComponentModel.IContainer components;

        private Label labelStatus;

        private CustomView.ProgressBar myProgressBarProg;

        private Label label2;

        private Label label1;

        private Button buttonQuick;

        private Button buttonFull;

        public Label GetStatus()
        {
            return labelStatus;
        }

        public FormSysTest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Because the handler is async void, each await returns control to the UI, so clicks
        /// during a test re-enter here; the Testing checks route those clicks to stop or refuse.
        /// </summary>
        private async void OnButtonClick(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (btn == buttonQuick)
            {
                if (Testing)
                {
                    if (type == TestType.Quick)
                    {
                        RequestStop = true;
                        return;
                    }
                    else
                    {
                        Toast.Show("Test in Progress", this, Toast.MsgType.Warning);
                        return;
                    }
                }
                else
                {
                    Testing = true;
                    type = TestType.Quick;
                }
            }

            if (btn == buttonFull)
            {
                if (Testing)
                {
                    if (type == TestType.Full)
                    {
                        RequestStop = true;
                        return;
                    }
                    else
                    {
                        Toast.Show("Test in Progress", this, Toast.MsgType.Warning);
                        return;
                    }
                }
                else
                {
                    Testing = true;
                    type = TestType.Full;
                }
            }

            // Reached only when a new test has just started, since stop requests and refusals
            // returned above.
            if (type == TestType.Quick)
            {
                buttonQuick.Text = "STOP";
            }

            if (type == TestType.Full)
            {
                buttonFull.Text = "STOP";
            }

            var conn = G.Conn;

            // Item1 reports whether the switch worked and Item2 carries the message shown on
            // failure.
            System.ValueTuple<bool, string> ret = await conn.Helper.SwitchAppWise((int)Device.AppIndex.BRALADEX);
            if (!ret.Item1)
            {
                Toast.Show("FAIL", this, Toast.MsgType.Error);
                SetStatus(false, string.Format("FAIL:\n{0}", ret.Item2));
            }
            else
            {
                int prog = 0;
                // A quick test targets 102400 bytes, which is 25 blocks of 4096; a full test uses
                // the flash size the device reported.
                int needTest = conn.Device.systemInfoExtern.sflash_size;
                if (type == TestType.Quick)
                    needTest = 1024 * 100;
                if (type == TestType.Full)
                    needTest = conn.Device.systemInfoExtern.sflash_size;

                // With needTest of 0 the loop would not run and prog == needTest would report
                // PASS, so this branch reports a failure instead.
                if(needTest <= 0)
                {
                    Toast.Show("FAIL", this, Toast.MsgType.Error);
                    SetStatus(false, string.Format("FAIL:\nFlash Size:{0}",needTest));
                }else
                {
                while (prog < needTest)
                {
                    if (RequestStop)
                        break;

                    int testLen = 4096;
                    // Snapshot of the reply counter taken before sending, so that a change in the
                    // counter marks the device's answer to this block.
                    var update = conn.Device.braladexWriteFlashStatus.flashTest.update;
                    conn.SendData(Commands.BraladexFlashTest(prog, testLen), CommandSender.Type.Command);

                    // Waits for the counter to change, with a limit of 3000.
                    await AsyncHelper.WaitToTrue(()=> update != conn.Device.braladexWriteFlashStatus.flashTest.update, 3000);

                    //fail
                    if (update == conn.Device.braladexWriteFlashStatus.flashTest.update || conn.Device.braladexWriteFlashStatus.flashTest.result != 0)
                        break;
                    // prog advances first, so the percent shows the confirmed share. For a quick
                    // test after the first block, prog = 4096 gives 409600 / 102400 = 4.
                    prog +=testLen;
                    myProgressBarProg.SetProgress(prog * 100 / needTest);
                    SetStatus(null,  string.Format("Testing\n{0}/{1}", prog, needTest));
                }

                // Outcomes are checked in order: a stop request first, then an incomplete run,
                // then a pass for the test type.
                if (RequestStop)
                {
                    Toast.Show("Cancel", this, Toast.MsgType.Message);
                    SetStatus(null, string.Format("Cancel\n{0} Bytes Test OK", prog));
                }
                else if (prog != needTest)
                {
                    Toast.Show("FAIL", this, Toast.MsgType.Error);
                    SetStatus(false, string.Format("FAIL\nError Happened at {0}", prog));
                }
                else if (type == TestType.Quick)
                {
                    Toast.Show("PASS", this, Toast.MsgType.Success);
                    SetStatus(true, string.Format("PASS\nQuick Test\n{0} Bytes Test OK", prog));
                }
                else if (type == TestType.Full)
                {
                    Toast.Show("PASS", this, Toast.MsgType.Success);
                    SetStatus(true, string.Format("PASS\nFull Test\n{0} Bytes Test OK", prog));
                }
                }
                
            }

            // These resets run on every path, including a failed app switch, so both buttons work
            // again afterwards.
            Testing = false;
            RequestStop = false;
            buttonFull.Text = "Start Full Test";
            buttonQuick.Text = "Start Quick Test";
        }

        /// <summary>
        /// A null pass shows neutral progress or cancel text in black, true shows green and false
        /// shows red.
        /// </summary>
        private void SetStatus(bool? pass, string msg)
        {
            if (pass == null)
            {
                labelStatus.ForeColor = Color.Black;
                labelStatus.Text = msg;
            }

            if (pass == true)
            {
                labelStatus.ForeColor = Color.Green;
                labelStatus.Text = msg;
            }

            if (pass == false)
            {
                labelStatus.ForeColor = Color.Red;
                labelStatus.Text = msg;
            }
        }

        /// <summary>
        /// Closing is refused while the loop is still running and updating this form's label and
        /// progress bar.
        /// </summary>
        private void FormSysTest_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Testing)
            {
                e.Cancel = true;
                Toast.Show("Test in Progress", this, Toast.MsgType.Warning);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Both buttons are wired to the same OnButtonClick, and the closing guard is attached here
        /// as well.
        /// </summary>
        private void InitializeComponent()
        {
            labelStatus = new Label();
            label2 = new Label();
            label1 = new Label();
            buttonQuick = new Button();
            buttonFull = new Button();
            myProgressBarProg = new CustomView.ProgressBar();
            SuspendLayout();
            // 
            // labelStatus
            // 
            labelStatus.Font = new Font("Consolas", 10F);
            labelStatus.Location = new Point(57, 243);
            labelStatus.Name = "labelStatus";
            labelStatus.Size = new Size(315, 68);
            labelStatus.TabIndex = 17;
            labelStatus.Text = "Not Started";
            labelStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            label2.Font = new Font("Georgia", 20F);
            label2.Location = new Point(12, 9);
            label2.Name = "label2";
            label2.Size = new Size(412, 63);
            label2.TabIndex = 12;
            label2.Text = "System Test";
            label2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            label1.Location = new Point(12, 87);
            label1.Name = "label1";
            label1.Size = new Size(412, 32);
            label1.TabIndex = 10;
            label1.Text = "Click to start test flash";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // buttonQuick
            // 
            buttonQuick.Location = new Point(60, 122);
            buttonQuick.Name = "buttonQuick";
            buttonQuick.Size = new Size(312, 45);
            buttonQuick.TabIndex = 9;
            buttonQuick.Text = "Start Quick Test";
            buttonQuick.UseVisualStyleBackColor = true;
            buttonQuick.Click += OnButtonClick;
            // 
            // buttonFull
            // 
            buttonFull.Location = new Point(60, 173);
            buttonFull.Name = "buttonFull";
            buttonFull.Size = new Size(312, 45);
            buttonFull.TabIndex = 18;
            buttonFull.Text = "Start Full Test";
            buttonFull.UseVisualStyleBackColor = true;
            buttonFull.Click += OnButtonClick;

            // 
            // myProgressBarProg
            // 
            myProgressBarProg.Location = new Point(57, 311);
            myProgressBarProg.Name = "myProgressBarProg";
            myProgressBarProg.Size = new Size(315, 28);
            myProgressBarProg.TabIndex = 16;
            myProgressBarProg.Text = "myProgressBar1";
            // 
            // FormSysTest
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(436, 355);
            Controls.Add(buttonFull);
            Controls.Add(labelStatus);
            Controls.Add(myProgressBarProg);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(buttonQuick);
            Font = new Font("Verdana", 10F);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Margin = new Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormSysTest";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            FormClosing += FormSysTest_FormClosing;
            ResumeLayout(false);
        }
    }
}
