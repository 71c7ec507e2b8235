/*
 * Runs a flash memory test on the device, either a quick 512 KiB pass or a pass over the whole
 * reported flash size. One click handler serves both buttons: it starts the chosen test, stops it
 * when clicked again, or refuses while the other kind is running. A started test switches the
 * device to the app at the BRALADEX index and sends the test task. It then polls the device's test
 * status every 200 ms to drive the progress bar, until the device stops testing or a stop is
 * requested. The result code then sets the verdict in the labels that GetResult returns.
 */
using Library;
using Library.Extension;
using Library.View;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BRALADEX
{
	public class FormStorageTest : TroubleshootCellForm
	{
		/// <summary>
		/// Records which button started the running test; it decides which button shows STOP and
		/// which click counts as a stop request.
		/// </summary>
		enum TestType
		{
			Quick,
			Full
		}
		/// <summary>
		/// Set in OnButtonClick before any device work and cleared at its end on every path, so
		/// closing is blocked for the whole run.
		/// </summary>
		private bool Testing = false;
		private bool RequestStop = false;
		private TestType type;

        private System.ComponentModel.IContainer components;
        private CustomView.ProgressBar myProgressBarProg;
        private Label label2;
        private Button buttonQuick;
        private Button buttonFull;
        private Label labelTitle;
        private Label labelDetail;

        public override (Label status, Label message) GetResult()
        {
            return (labelTitle, labelDetail);
        }

        public FormStorageTest()
		{
			InitializeComponent();
            this.Font = CultureInfoHelper.GetMainFont();
		}


		private void FormStorageTest_Load(object sender, EventArgs e)
		{
            // If the system app's firmware is older than v2.1.0, the form shows a message and
            // closes before it can be used.
            if (G.Conn.Device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version < new Library.Types.Ver("v2.1.0"))
            {
                this.ShowMessageBox("Your firmware does not support this test.\nPlease update to the latest firmware.", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.Close();
                return;
            }
        }

        private async void OnButtonClick(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			// For each button: when idle it starts its own test; while its own type runs it
			// requests a stop; while the other type runs it warns and leaves that run untouched.
			if(button == buttonQuick)
			{
                if (Testing)
                {
                    if(type == TestType.Quick)
                    {
                        RequestStop = true;
                        return;
                    }
                    else
                    {
                        ToastEx.Toast(this, "Test in Progress", ToastType.Warning);
                        return;
                    }
                }
                else
                {
                    Testing = true;
                    type = TestType.Quick;
                }
            }
			if(button == buttonFull)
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
                        ToastEx.Toast(this, "Test in Progress", ToastType.Warning);
                        return;
                    }
                }
                else
                {
                    Testing = true;
                    type = TestType.Full;
                }
            }
            if (type == TestType.Quick) buttonQuick.Text = "STOP";
			if (type == TestType.Full) buttonFull.Text = "STOP";

			var conn = G.Conn;
			// A reported flash size of zero or less fails at once, without contacting the device.
			if (conn.Device.systemInfoExtern.sflash_size <= 0)
			{
				SetStatus(false, "FAIL", "Flash Size:0");
			}
			else
			{
				// The test runs only after the switch to this app index succeeds; if the switch
				// fails, its message (or an empty string) becomes the detail text.
				var res_switch = await conn.Helper.SwitchAppWise((int)Device.AppIndex.BRALADEX);
				if(res_switch.Item1 == false)
				{
					ToastEx.Toast(this, "FAIL", ToastType.Error);
					SetStatus(false, "FAIL", res_switch.Item2 ?? "");
				}
				else
				{
					int len = conn.Device.systemInfoExtern.sflash_size;
					if(type == TestType.Quick)
					{
						// The Quick test covers 524288 bytes (512 * 1024); the Full test covers
						// the whole reported size.
						len = 512 * 1024;
					}
					if (type == TestType.Full)
					{
						len = conn.Device.systemInfoExtern.sflash_size;
					}
					var res = conn.Device.spiFlashTestStatus;
					// Starts the test task with arguments 1, 0 and the chosen length; the same
					// command with 0, 0, 0 is sent to stop it.
					conn.SendData(Commands.SetSpiFlashTestTask(1, 0, len), CommandSender.Type.Command);
					while (true)
					{
                        // 强制读更新
                        conn.SendData(Commands.SystemRead2(new byte[] { Commands.SYS_READ_2_SPI_FLASH_TEST }), CommandSender.Type.Command);
                        await Task.Delay(200);
						// Progress is bytes done divided by the test length; for example, now
						// 262144, testFrom 0 and testLen 524288 give 50.
						int percent = (int)((res.now - res.testFrom) * 100 / res.testLen);
						this.myProgressBarProg.SetProgress(percent);
						SetStatus(null, "Testing", $"{res.now- res.testFrom} Bytes Test OK");
						// Keeps polling while the device is testing and no stop is requested. A
						// stop request sends the stop task once and leaves the loop; a finished
						// test leaves straight away.
						if (res.testing)
						{
							if (RequestStop)
							{
								conn.SendData(Commands.SetSpiFlashTestTask(0, 0, 0), CommandSender.Type.Command);
							}
							else
							{
								continue;
							}
						}
						break;
					}
					// A stop request shows Cancel, whatever the result code says.
					if (RequestStop)
					{
                        SetStatus(null, "Cancel", $"{res.now - res.testFrom} Bytes Test OK");
					}
					else
					{
						// Result 0 is a pass, -1 is an erase failure and -2 is a write failure at
						// position now; any other code leaves the last Testing status on screen.
						if(res.result == 0)
						{
							SetStatus(true, "PASS", $"{res.now - res.testFrom} Bytes Test OK");
						}
						if (res.result == -1)
						{
							SetStatus(false, "FAIL", $"Fail at {res.now}(erase fail)");
						}
						if (res.result == -2)
						{
							SetStatus(false, "FAIL", $"fail at {res.now}(write fail)");
						}
					}
                }
			}

			// Reached on every path, including the zero-size and failed-switch cases, so both
			// buttons return to their start captions.
			this.Testing = false;
			this.RequestStop = false;
			buttonFull.Text = "Start Full Test";
			buttonQuick.Text = "Start Quick Test";
		}

		/// <summary>
		/// The title turns black for progress or cancel, green for pass and red for fail; the
		/// detail text stays black.
		/// </summary>
		private void SetStatus(bool? pass, string title, string msg)
		{
            if (pass == null)
            {
                labelTitle.ForeColor = System.Drawing.Color.Black;
                labelTitle.Text = title;
                labelDetail.ForeColor = System.Drawing.Color.Black;
                labelDetail.Text = msg;
            }
            if (pass == true)
            {
                labelTitle.ForeColor = System.Drawing.Color.Green;
                labelTitle.Text = title;
                labelDetail.ForeColor = System.Drawing.Color.Black;
                labelDetail.Text = msg;
            }
            if (pass == false)
            {
                labelTitle.ForeColor = System.Drawing.Color.Red;
                labelTitle.Text = title;
                labelDetail.ForeColor = System.Drawing.Color.Black;
                labelDetail.Text = msg;
            }
        }

        /// <summary>
        /// Blocks closing while a test runs, because the polling loop still updates this form.
        /// </summary>
        private void FormStorageTest_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Testing)
            {
                e.Cancel = true;
                ToastEx.Toast(this, "Test in Progress", ToastType.Warning);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormStorageTest));
            this.label2 = new System.Windows.Forms.Label();
            this.buttonQuick = new System.Windows.Forms.Button();
            this.buttonFull = new System.Windows.Forms.Button();
            this.myProgressBarProg = new CustomView.ProgressBar();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelDetail = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // buttonQuick
            // 
            resources.ApplyResources(this.buttonQuick, "buttonQuick");
            this.buttonQuick.Name = "buttonQuick";
            this.buttonQuick.UseVisualStyleBackColor = true;
            this.buttonQuick.Click += new System.EventHandler(this.OnButtonClick);
            // 
            // buttonFull
            // 
            resources.ApplyResources(this.buttonFull, "buttonFull");
            this.buttonFull.Name = "buttonFull";
            this.buttonFull.UseVisualStyleBackColor = true;
            this.buttonFull.Click += new System.EventHandler(this.OnButtonClick);
            // 
            // myProgressBarProg
            // 
            resources.ApplyResources(this.myProgressBarProg, "myProgressBarProg");
            this.myProgressBarProg.Name = "myProgressBarProg";
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // labelDetail
            // 
            resources.ApplyResources(this.labelDetail, "labelDetail");
            this.labelDetail.Name = "labelDetail";
            // 
            // FormStorageTest
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelDetail);
            this.Controls.Add(this.buttonFull);
            this.Controls.Add(this.myProgressBarProg);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonQuick);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormStorageTest";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormStorageTest_FormClosing);
            this.Load += new System.EventHandler(this.FormStorageTest_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
