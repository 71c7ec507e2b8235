namespace BRALADEX
{
    partial class FormConnBridge
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConnBridge));
            this.buttonStartStop = new System.Windows.Forms.Button();
            this.linkLabelLightburn = new System.Windows.Forms.LinkLabel();
            this.labelInfo = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelTips = new System.Windows.Forms.Label();
            this.checkBoxReliableMode = new System.Windows.Forms.CheckBox();
            this.linkLabelReliableMode = new System.Windows.Forms.LinkLabel();
            this.buttonSimSendError = new System.Windows.Forms.Button();
            this.buttonSimRxError = new System.Windows.Forms.Button();
            this.buttonSimError = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.labelWay = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.labelVCP = new System.Windows.Forms.Label();
            this.labelThisSoftware = new System.Windows.Forms.Label();
            this.labelBraladexDevice = new System.Windows.Forms.Label();
            this.labelSoftware = new System.Windows.Forms.Label();
            this.buttonSpeedTest = new System.Windows.Forms.Button();
            this.labelWarning = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonStartStop
            // 
            resources.ApplyResources(this.buttonStartStop, "buttonStartStop");
            this.buttonStartStop.Name = "buttonStartStop";
            this.buttonStartStop.UseVisualStyleBackColor = true;
            this.buttonStartStop.Click += new System.EventHandler(this.buttonStartStop_Click);
            // 
            // linkLabelLightburn
            // 
            resources.ApplyResources(this.linkLabelLightburn, "linkLabelLightburn");
            this.linkLabelLightburn.Name = "linkLabelLightburn";
            this.linkLabelLightburn.TabStop = true;
            this.linkLabelLightburn.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // labelInfo
            // 
            resources.ApplyResources(this.labelInfo, "labelInfo");
            this.labelInfo.Name = "labelInfo";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // labelStatus
            //
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // labelTips
            // 
            resources.ApplyResources(this.labelTips, "labelTips");
            this.labelTips.Name = "labelTips";
            // 
            // checkBoxReliableMode
            // 
            resources.ApplyResources(this.checkBoxReliableMode, "checkBoxReliableMode");
            this.checkBoxReliableMode.Checked = true;
            this.checkBoxReliableMode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxReliableMode.Name = "checkBoxReliableMode";
            this.checkBoxReliableMode.UseVisualStyleBackColor = true;
            // 
            // linkLabelReliableMode
            // 
            resources.ApplyResources(this.linkLabelReliableMode, "linkLabelReliableMode");
            this.linkLabelReliableMode.Name = "linkLabelReliableMode";
            this.linkLabelReliableMode.TabStop = true;
            this.linkLabelReliableMode.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // buttonSimSendError
            // 
            resources.ApplyResources(this.buttonSimSendError, "buttonSimSendError");
            this.buttonSimSendError.Name = "buttonSimSendError";
            this.buttonSimSendError.UseVisualStyleBackColor = true;
            this.buttonSimSendError.Click += new System.EventHandler(this.buttonSimSendError_Click);
            // 
            // buttonSimRxError
            // 
            resources.ApplyResources(this.buttonSimRxError, "buttonSimRxError");
            this.buttonSimRxError.Name = "buttonSimRxError";
            this.buttonSimRxError.UseVisualStyleBackColor = true;
            this.buttonSimRxError.Click += new System.EventHandler(this.buttonSimRxError_Click);
            // 
            // buttonSimError
            // 
            resources.ApplyResources(this.buttonSimError, "buttonSimError");
            this.buttonSimError.Name = "buttonSimError";
            this.buttonSimError.UseVisualStyleBackColor = true;
            this.buttonSimError.Click += new System.EventHandler(this.buttonSimError_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // labelWay
            // 
            resources.ApplyResources(this.labelWay, "labelWay");
            this.labelWay.Name = "labelWay";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // labelVCP
            // 
            resources.ApplyResources(this.labelVCP, "labelVCP");
            this.labelVCP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelVCP.Name = "labelVCP";
            // 
            // labelThisSoftware
            // 
            resources.ApplyResources(this.labelThisSoftware, "labelThisSoftware");
            this.labelThisSoftware.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelThisSoftware.Name = "labelThisSoftware";
            // 
            // labelBraladexDevice
            // 
            resources.ApplyResources(this.labelBraladexDevice, "labelBraladexDevice");
            this.labelBraladexDevice.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelBraladexDevice.Name = "labelBraladexDevice";
            // 
            // labelSoftware
            // 
            resources.ApplyResources(this.labelSoftware, "labelSoftware");
            this.labelSoftware.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelSoftware.Name = "labelSoftware";
            // 
            // buttonSpeedTest
            // 
            resources.ApplyResources(this.buttonSpeedTest, "buttonSpeedTest");
            this.buttonSpeedTest.Name = "buttonSpeedTest";
            this.buttonSpeedTest.UseVisualStyleBackColor = true;
            this.buttonSpeedTest.Click += new System.EventHandler(this.buttonSpeedTest_Click);
            // 
            // labelWarning
            // 
            resources.ApplyResources(this.labelWarning, "labelWarning");
            this.labelWarning.ForeColor = System.Drawing.Color.DeepPink;
            this.labelWarning.Name = "labelWarning";
            // 
            // FormConnBridge
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.labelWarning);
            this.Controls.Add(this.buttonSpeedTest);
            this.Controls.Add(this.buttonSimError);
            this.Controls.Add(this.buttonSimRxError);
            this.Controls.Add(this.buttonSimSendError);
            this.Controls.Add(this.linkLabelReliableMode);
            this.Controls.Add(this.checkBoxReliableMode);
            this.Controls.Add(this.labelTips);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.labelVCP);
            this.Controls.Add(this.labelWay);
            this.Controls.Add(this.labelBraladexDevice);
            this.Controls.Add(this.labelThisSoftware);
            this.Controls.Add(this.labelSoftware);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.linkLabelLightburn);
            this.Controls.Add(this.buttonStartStop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormConnBridge";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormConnBridge_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormConnBridge_FormClosed);
            this.Load += new System.EventHandler(this.FormConnBridge_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonStartStop;
        private System.Windows.Forms.LinkLabel linkLabelLightburn;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelTips;
        private System.Windows.Forms.CheckBox checkBoxReliableMode;
        private System.Windows.Forms.LinkLabel linkLabelReliableMode;
        private System.Windows.Forms.Button buttonSimSendError;
        private System.Windows.Forms.Button buttonSimRxError;
        private System.Windows.Forms.Button buttonSimError;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelWay;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelVCP;
        private System.Windows.Forms.Label labelThisSoftware;
        private System.Windows.Forms.Label labelBraladexDevice;
        private System.Windows.Forms.Label labelSoftware;
        private System.Windows.Forms.Button buttonSpeedTest;
        private System.Windows.Forms.Label labelWarning;
    }
}
