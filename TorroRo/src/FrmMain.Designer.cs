namespace TorroRo
{
    partial class FrmMain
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.btSelectFiles = new System.Windows.Forms.Button();
            this.btConvert = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pBar = new System.Windows.Forms.ProgressBar();
            this.lbFiles = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btSelectFiles
            // 
            this.btSelectFiles.Location = new System.Drawing.Point(162, 103);
            this.btSelectFiles.Name = "btSelectFiles";
            this.btSelectFiles.Size = new System.Drawing.Size(125, 23);
            this.btSelectFiles.TabIndex = 0;
            this.btSelectFiles.Text = "Select Folder...";
            this.btSelectFiles.UseVisualStyleBackColor = true;
            this.btSelectFiles.Click += new System.EventHandler(this.btSelectFiles_Click);
            // 
            // btConvert
            // 
            this.btConvert.Enabled = false;
            this.btConvert.Location = new System.Drawing.Point(162, 132);
            this.btConvert.Name = "btConvert";
            this.btConvert.Size = new System.Drawing.Size(125, 23);
            this.btConvert.TabIndex = 1;
            this.btConvert.Text = "Convert and Save to...";
            this.btConvert.UseVisualStyleBackColor = true;
            this.btConvert.Click += new System.EventHandler(this.btConvert_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.InitialImage")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(274, 76);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // pBar
            // 
            this.pBar.Location = new System.Drawing.Point(11, 170);
            this.pBar.Name = "pBar";
            this.pBar.Size = new System.Drawing.Size(275, 23);
            this.pBar.TabIndex = 3;
            // 
            // lbFiles
            // 
            this.lbFiles.AutoSize = true;
            this.lbFiles.Location = new System.Drawing.Point(12, 103);
            this.lbFiles.Name = "lbFiles";
            this.lbFiles.Size = new System.Drawing.Size(0, 13);
            this.lbFiles.TabIndex = 4;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(299, 205);
            this.Controls.Add(this.lbFiles);
            this.Controls.Add(this.pBar);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btConvert);
            this.Controls.Add(this.btSelectFiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.Text = "CALREVIK Bravo to ESRI Shape converter";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btSelectFiles;
        private System.Windows.Forms.Button btConvert;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ProgressBar pBar;
        private System.Windows.Forms.Label lbFiles;
    }
}
