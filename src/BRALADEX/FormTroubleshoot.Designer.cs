namespace BRALADEX
{
    partial class FormTroubleshoot
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label labelFlags;
        private System.Windows.Forms.Label labelPowerInfo;
        private System.Windows.Forms.Label labelLaserStatus;
        private TroubleshootCell troubleshootCell1;
        private TroubleshootCell troubleshootCell2;
        private TroubleshootCell troubleshootCell3;
        private TroubleshootCell troubleshootCell4;
        private TroubleshootCell troubleshootCell8;
        private TroubleshootCell troubleshootCell7;
        private TroubleshootCell troubleshootCell6;
        private TroubleshootCell troubleshootCell5;
        private TroubleshootCell troubleshootCell9;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormTroubleshoot));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelLaserStatus = new System.Windows.Forms.Label();
            this.labelPowerInfo = new System.Windows.Forms.Label();
            this.labelFlags = new System.Windows.Forms.Label();
            this.labelInfo = new System.Windows.Forms.Label();
            this.troubleshootCell8 = new TroubleshootCell();
            this.troubleshootCell7 = new TroubleshootCell();
            this.troubleshootCell6 = new TroubleshootCell();
            this.troubleshootCell5 = new TroubleshootCell();
            this.troubleshootCell4 = new TroubleshootCell();
            this.troubleshootCell3 = new TroubleshootCell();
            this.troubleshootCell2 = new TroubleshootCell();
            this.troubleshootCell1 = new TroubleshootCell();
            this.troubleshootCell9 = new TroubleshootCell();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            this.groupBox1.Controls.Add(this.labelLaserStatus);
            this.groupBox1.Controls.Add(this.labelPowerInfo);
            this.groupBox1.Controls.Add(this.labelFlags);
            this.groupBox1.Controls.Add(this.labelInfo);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            resources.ApplyResources(this.labelLaserStatus, "labelLaserStatus");
            this.labelLaserStatus.Name = "labelLaserStatus";
            resources.ApplyResources(this.labelPowerInfo, "labelPowerInfo");
            this.labelPowerInfo.Name = "labelPowerInfo";
            resources.ApplyResources(this.labelFlags, "labelFlags");
            this.labelFlags.Name = "labelFlags";
            resources.ApplyResources(this.labelInfo, "labelInfo");
            this.labelInfo.Name = "labelInfo";
            this.troubleshootCell8.BoxName = "Long Time Test";
            resources.ApplyResources(this.troubleshootCell8, "troubleshootCell8");
            this.troubleshootCell8.Name = "troubleshootCell8";
            this.troubleshootCell7.BoxName = "Homing Test";
            resources.ApplyResources(this.troubleshootCell7, "troubleshootCell7");
            this.troubleshootCell7.Name = "troubleshootCell7";
            this.troubleshootCell6.BoxName = "Motion Test";
            resources.ApplyResources(this.troubleshootCell6, "troubleshootCell6");
            this.troubleshootCell6.Name = "troubleshootCell6";
            this.troubleshootCell5.BoxName = "Extension Test";
            resources.ApplyResources(this.troubleshootCell5, "troubleshootCell5");
            this.troubleshootCell5.Name = "troubleshootCell5";
            this.troubleshootCell4.BoxName = "Laser Test";
            resources.ApplyResources(this.troubleshootCell4, "troubleshootCell4");
            this.troubleshootCell4.Name = "troubleshootCell4";
            this.troubleshootCell3.BoxName = "Power Test";
            resources.ApplyResources(this.troubleshootCell3, "troubleshootCell3");
            this.troubleshootCell3.Name = "troubleshootCell3";
            this.troubleshootCell2.BoxName = "Storage Test";
            resources.ApplyResources(this.troubleshootCell2, "troubleshootCell2");
            this.troubleshootCell2.Name = "troubleshootCell2";
            this.troubleshootCell1.BoxName = "Connection Test";
            resources.ApplyResources(this.troubleshootCell1, "troubleshootCell1");
            this.troubleshootCell1.Name = "troubleshootCell1";
            this.troubleshootCell9.BoxName = "Cut Test";
            resources.ApplyResources(this.troubleshootCell9, "troubleshootCell9");
            this.troubleshootCell9.Name = "troubleshootCell9";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.troubleshootCell9);
            this.Controls.Add(this.troubleshootCell8);
            this.Controls.Add(this.troubleshootCell7);
            this.Controls.Add(this.troubleshootCell6);
            this.Controls.Add(this.troubleshootCell5);
            this.Controls.Add(this.troubleshootCell4);
            this.Controls.Add(this.troubleshootCell3);
            this.Controls.Add(this.troubleshootCell2);
            this.Controls.Add(this.troubleshootCell1);
            this.Controls.Add(this.groupBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormTroubleshoot";
            this.ShowIcon = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormTroubleshoot_FormClosed);
            this.Load += new System.EventHandler(this.FormTroubleshoot_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
