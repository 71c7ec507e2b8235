namespace BRALADEX
{
    partial class FormMotorTest
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelDetail;
        private System.Windows.Forms.Button buttonY1;
        private System.Windows.Forms.Button buttonY2;
        private System.Windows.Forms.Button buttonX2;
        private System.Windows.Forms.Button buttonX1;
        private System.Windows.Forms.Button buttonZ1;
        private System.Windows.Forms.Button buttonZ2;
        private System.Windows.Forms.Button buttonA2;
        private System.Windows.Forms.Button buttonA1;
        private System.Windows.Forms.TextBox textBoxXY;
        private System.Windows.Forms.TextBox textBoxZ;
        private System.Windows.Forms.TextBox textBoxA;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button buttonEraseGrblSettings;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMotorTest));
            this.buttonY1 = new System.Windows.Forms.Button();
            this.buttonY2 = new System.Windows.Forms.Button();
            this.buttonX2 = new System.Windows.Forms.Button();
            this.buttonX1 = new System.Windows.Forms.Button();
            this.buttonZ1 = new System.Windows.Forms.Button();
            this.buttonZ2 = new System.Windows.Forms.Button();
            this.buttonA2 = new System.Windows.Forms.Button();
            this.buttonA1 = new System.Windows.Forms.Button();
            this.textBoxXY = new System.Windows.Forms.TextBox();
            this.textBoxZ = new System.Windows.Forms.TextBox();
            this.textBoxA = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.buttonEraseGrblSettings = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelDetail = new System.Windows.Forms.Label();
            this.SuspendLayout();
            resources.ApplyResources(this.buttonY1, "buttonY1");
            this.buttonY1.Name = "buttonY1";
            this.buttonY1.UseVisualStyleBackColor = true;
            this.buttonY1.Click += new System.EventHandler(button_Click);
            resources.ApplyResources(this.buttonY2, "buttonY2");
            this.buttonY2.Name = "buttonY2";
            this.buttonY2.UseVisualStyleBackColor = true;
            this.buttonY2.Click += new System.EventHandler(button_Click);
            resources.ApplyResources(this.buttonX2, "buttonX2");
            this.buttonX2.Name = "buttonX2";
            this.buttonX2.UseVisualStyleBackColor = true;
            this.buttonX2.Click += new System.EventHandler(button_Click);
            resources.ApplyResources(this.buttonX1, "buttonX1");
            this.buttonX1.Name = "buttonX1";
            this.buttonX1.UseVisualStyleBackColor = true;
            this.buttonX1.Click += new System.EventHandler(button_Click);
            resources.ApplyResources(this.buttonZ1, "buttonZ1");
            this.buttonZ1.Name = "buttonZ1";
            this.buttonZ1.UseVisualStyleBackColor = true;
            this.buttonZ1.Click += new System.EventHandler(button_Click);
            resources.ApplyResources(this.buttonZ2, "buttonZ2");
            this.buttonZ2.Name = "buttonZ2";
            this.buttonZ2.UseVisualStyleBackColor = true;
            this.buttonZ2.Click += new System.EventHandler(button_Click);
            resources.ApplyResources(this.buttonA2, "buttonA2");
            this.buttonA2.Name = "buttonA2";
            this.buttonA2.UseVisualStyleBackColor = true;
            this.buttonA2.Click += new System.EventHandler(button_Click);
            resources.ApplyResources(this.buttonA1, "buttonA1");
            this.buttonA1.Name = "buttonA1";
            this.buttonA1.UseVisualStyleBackColor = true;
            this.buttonA1.Click += new System.EventHandler(button_Click);
            resources.ApplyResources(this.textBoxXY, "textBoxXY");
            this.textBoxXY.Name = "textBoxXY";
            resources.ApplyResources(this.textBoxZ, "textBoxZ");
            this.textBoxZ.Name = "textBoxZ";
            resources.ApplyResources(this.textBoxA, "textBoxA");
            this.textBoxA.Name = "textBoxA";
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            resources.ApplyResources(this.buttonEraseGrblSettings, "buttonEraseGrblSettings");
            this.buttonEraseGrblSettings.Name = "buttonEraseGrblSettings";
            this.buttonEraseGrblSettings.UseVisualStyleBackColor = true;
            this.buttonEraseGrblSettings.Click += new System.EventHandler(this.buttonEraseGrblSettings_Click);
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            resources.ApplyResources(this.labelDetail, "labelDetail");
            this.labelDetail.Name = "labelDetail";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelDetail);
            this.Controls.Add(this.buttonEraseGrblSettings);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxA);
            this.Controls.Add(this.textBoxZ);
            this.Controls.Add(this.textBoxXY);
            this.Controls.Add(this.buttonA2);
            this.Controls.Add(this.buttonA1);
            this.Controls.Add(this.buttonZ2);
            this.Controls.Add(this.buttonZ1);
            this.Controls.Add(this.buttonX1);
            this.Controls.Add(this.buttonX2);
            this.Controls.Add(this.buttonY2);
            this.Controls.Add(this.buttonY1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMotorTest";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.FormMotorTest_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
