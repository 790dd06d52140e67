namespace syrilioVideo
{
    partial class VideoCode
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.UpOpacity = new System.ComponentModel.BackgroundWorker();
            this.AutoClose = new System.ComponentModel.BackgroundWorker();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // UpOpacity
            // 
            this.UpOpacity.DoWork += new System.ComponentModel.DoWorkEventHandler(this.UpOpacity_DoWork);
            // 
            // AutoClose
            // 
            this.AutoClose.DoWork += new System.ComponentModel.DoWorkEventHandler(this.AutoClose_DoWork);
            this.AutoClose.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.AutoClose_RunWorkerCompleted);
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(100, 100);
            this.panel1.TabIndex = 0;
            // 
            // VideoCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(100, 100);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "VideoCode";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.VideoCode_Load);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.BackgroundWorker UpOpacity;
        private System.ComponentModel.BackgroundWorker AutoClose;
        private System.Windows.Forms.Panel panel1;
    }
}
