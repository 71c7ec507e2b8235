namespace BRALADEX
{
    partial class FormISP
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.myTextBox1 = new CustomView.MyTextBox();
            this.myProgressBar1 = new CustomView.ProgressBar();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.timer_checkState = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // myTextBox1
            // 
            this.myTextBox1.Location = new System.Drawing.Point(29, 12);
            this.myTextBox1.Multiline = true;
            this.myTextBox1.Name = "myTextBox1";
            this.myTextBox1.ReadOnly = true;
            this.myTextBox1.Size = new System.Drawing.Size(267, 206);
            this.myTextBox1.TabIndex = 0;
            // 
            // myProgressBar1
            // 
            this.myProgressBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.myProgressBar1.Location = new System.Drawing.Point(29, 232);
            this.myProgressBar1.Name = "myProgressBar1";
            this.myProgressBar1.progress = 0;
            this.myProgressBar1.Size = new System.Drawing.Size(267, 37);
            this.myProgressBar1.TabIndex = 1;
            // 
            // serialPort1
            // 
            this.serialPort1.BaudRate = 4800;
            this.serialPort1.DtrEnable = true;
            this.serialPort1.Parity = System.IO.Ports.Parity.Even;
            this.serialPort1.WriteBufferSize = 20480;
            this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
            // 
            // timer_checkState
            // 
            this.timer_checkState.Interval = 3000;
            this.timer_checkState.Tick += new System.EventHandler(this.timer_checkState_Tick);
            // 
            // FormISP
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(326, 285);
            this.Controls.Add(this.myProgressBar1);
            this.Controls.Add(this.myTextBox1);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_ISP";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "BRALADEX Firmware Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_ISP_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_ISP_FormClosed);
            this.Load += new System.EventHandler(this.Form_ISP_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private CustomView.MyTextBox myTextBox1;
        private CustomView.ProgressBar myProgressBar1;
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.Timer timer_checkState;
    }
}
