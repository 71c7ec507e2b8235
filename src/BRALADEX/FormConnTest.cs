/*
 * Runs a timed round-trip test of the device connection from a small dialog. The start button
 * sends random-sized bursts of test commands through the shared connection. It then compares how
 * many it sent with how far the device's test counter has moved since a snapshot taken at the
 * start. A second click stops the run. Testing and RequestStop are shared by the click handler and
 * the closing guard, and SetStatus writes the outcome into the two labels that GetResult hands
 * back.
 */
using Library;
using Library.Extension;
using Library.Helper;
using Library.View;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BRALADEX
{
	public class FormConnTest : TroubleshootCellForm
	{
		/// <summary>
		/// True from the start of a test until its result is shown; while set, the start button
		/// acts as stop and closing is blocked.
		/// </summary>
		private bool Testing = false;

		/// <summary>
		/// Set by a second click during a test; the loop checks it before each burst, and it is
		/// cleared when the test ends.
		/// </summary>
		private bool RequestStop = false;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxTime;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button10S;
        private System.Windows.Forms.Button button60S;
        private System.Windows.Forms.Button button600S;
        private CustomView.ProgressBar myProgressBarProg;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelDetail;

		public FormConnTest()
		{
			InitializeComponent();
            this.Font = CultureInfoHelper.GetMainFont();
		}

        /// <summary>
        /// Returns the title and detail labels, so whatever SetStatus last wrote there is the
        /// reported result.
        /// </summary>
        public override (Label status, Label message) GetResult()
        {
            return (labelTitle, labelDetail);
        }

        private void FormConnTest_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Replaces the duration text with the preset seconds for the clicked button (10, 60 or
        /// 600); any other sender would write 0.
        /// </summary>
        private void OnAddTimeClick(object sender, EventArgs e)
        {
            int num = 0;
            Button button = (Button)sender;
            if(button==button10S)
            {
                num = 10;
            }
            if(button==button60S)
            {
                num = 60;
            }
            if(button==button600S)
            {
                num = 600;
            }
            textBoxTime.Text = num.ToString();
        }

        private async void buttonStart_Click(object sender, EventArgs e)
        {
            if(this.Testing)
            {
                this.RequestStop = true;
                return;
            }
            // The box holds whole seconds; empty, non-numeric, zero or negative input shows an
            // error toast and nothing starts.
            if(!int.TryParse(textBoxTime.Text,out int timeMs) || timeMs <= 0)
            {
                ToastEx.Toast(this, "Time Error",ToastType.Error, 1);
                return;
            }
            buttonStart.Text = "STOP";
            var conn = G.Conn;
            var sendCount = 0;
            var recvCountDiff = 0;
            // Snapshot of the device's test counter; received counts are always this counter minus
            // the snapshot.
            var recvLast = conn.Device.systemUpdateResult.connTestResult.update;
            // Converts the entered seconds to milliseconds, so 10 becomes 10000.
            timeMs = timeMs * 1000;
            Testing = true;
            StopwatchHelper.Restart();
            while(StopwatchHelper.GetMs()<timeMs)
            {
                if(this.RequestStop || conn.Connected == false)
                {
                    break;
                }
                var n = RandomHelper.GenerateRandonNumber(10);
                for (int i = 0; i< n; i++)
                {
                    conn.SendData(Commands.CommunicationTest(), CommandSender.Type.Command);
                    sendCount++;
                }
                await Task.Delay(1);
                // Waits until the counter catches up with sendCount before the next burst; the
                // loop carries on even if it never does.
                await AsyncHelper.WaitToTrue(() => conn.Device.systemUpdateResult.connTestResult.update - recvLast == sendCount, 1000, 100);
                recvCountDiff = conn.Device.systemUpdateResult.connTestResult.update - recvLast;
                // Shows elapsed time as a percentage; for example, 2500 ms of 10000 ms gives 25.
                this.myProgressBarProg.SetProgress((int)(StopwatchHelper.GetMs() * 100 / timeMs));
                SetStatus(null, "Testing", $"Send:{sendCount}\nReceived:{recvCountDiff}");
            }
            StopwatchHelper.Stop();
            // One last, longer wait after the loop lets late replies arrive before the final
            // counts are taken.
            await AsyncHelper.WaitToTrue(() => sendCount == conn.Device.systemUpdateResult.connTestResult.update - recvLast, 3000, 100);
            recvCountDiff = conn.Device.systemUpdateResult.connTestResult.update - recvLast;
            this.myProgressBarProg.SetProgress((int)(StopwatchHelper.GetMs() * 100 / timeMs));
            // A stop request takes precedence over a dropped connection; only a run that reached
            // its time limit with the link still up is judged, and it passes only if every sent
            // command was counted back.
            if (RequestStop)
            {
                SetStatus(null, "Cancel", $"Send:{sendCount}\nReceived:{recvCountDiff}");
            }
            else if(conn.Connected == false)
            {
                SetStatus(false, "FAIL", $"Connection Closed\nSend:{sendCount}\nReceived:{recvCountDiff}");
            }
            else
            {
                bool pass = sendCount == recvCountDiff;
                SetStatus(pass,pass?"PASS" : "FAIL", $"Send:{sendCount}\nReceived:{recvCountDiff}");
            }
            this.Testing = false;
            this.RequestStop = false;
            buttonStart.Text = "START";
        }

        /// <summary>
        /// Cancels closing while a test runs, because the loop keeps updating this form's controls.
        /// </summary>
        private void FormConnTest_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Testing)
            {
                e.Cancel = true;
                ToastEx.Toast(this, "Test in Progress", ToastType.Warning);
            }
        }

		/// <summary>
		/// The title colour carries the verdict: black for null (progress or cancel), green for
		/// pass and red for fail. The detail text is always black.
		/// </summary>
		private void SetStatus(bool? pass, string title, string msg)
		{
            if(pass == null)
            {
                labelTitle.ForeColor = System.Drawing.Color.Black;
                labelTitle.Text = title;
                labelDetail.ForeColor = System.Drawing.Color.Black;
                labelDetail.Text = msg;
            }
            if(pass == true)
            {
                labelTitle.ForeColor = System.Drawing.Color.Green;
                labelTitle.Text = title;
                labelDetail.ForeColor = System.Drawing.Color.Black;
                labelDetail.Text = msg;
            }
            if(pass == false)
            {
                labelTitle.ForeColor = System.Drawing.Color.Red;
                labelTitle.Text = title;
                labelDetail.ForeColor = System.Drawing.Color.Black;
                labelDetail.Text = msg;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConnTest));
            this.buttonStart = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxTime = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button10S = new System.Windows.Forms.Button();
            this.button60S = new System.Windows.Forms.Button();
            this.button600S = new System.Windows.Forms.Button();
            this.myProgressBarProg = new CustomView.ProgressBar();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelDetail = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonStart
            // 
            resources.ApplyResources(this.buttonStart, "buttonStart");
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBoxTime
            // 
            resources.ApplyResources(this.textBoxTime, "textBoxTime");
            this.textBoxTime.Name = "textBoxTime";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // button10S
            // 
            resources.ApplyResources(this.button10S, "button10S");
            this.button10S.Name = "button10S";
            this.button10S.UseVisualStyleBackColor = true;
            this.button10S.Click += new System.EventHandler(this.OnAddTimeClick);
            // 
            // button60S
            // 
            resources.ApplyResources(this.button60S, "button60S");
            this.button60S.Name = "button60S";
            this.button60S.UseVisualStyleBackColor = true;
            this.button60S.Click += new System.EventHandler(this.OnAddTimeClick);
            // 
            // button600S
            // 
            resources.ApplyResources(this.button600S, "button600S");
            this.button600S.Name = "button600S";
            this.button600S.UseVisualStyleBackColor = true;
            this.button600S.Click += new System.EventHandler(this.OnAddTimeClick);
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
            // FormConnTest
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelDetail);
            this.Controls.Add(this.myProgressBarProg);
            this.Controls.Add(this.button600S);
            this.Controls.Add(this.button60S);
            this.Controls.Add(this.button10S);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxTime);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonStart);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConnTest";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormConnTest_FormClosing);
            this.Load += new System.EventHandler(this.FormConnTest_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
