namespace ScreencastRecorder
{
    partial class EncodeUpload
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.lElapsed = new System.Windows.Forms.Label();
            this.lEstimate = new System.Windows.Forms.Label();
            this.lRemaining = new System.Windows.Forms.Label();
            this.tmProgress = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new System.Drawing.Point(12, 12);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(360, 23);
            // 
            // lElapsed
            // 
            this.lElapsed.AutoSize = true;
            this.lElapsed.Location = new System.Drawing.Point(12, 44);
            this.lElapsed.Name = "lElapsed";
            // 
            // lEstimate
            // 
            this.lEstimate.AutoSize = true;
            this.lEstimate.Location = new System.Drawing.Point(12, 64);
            this.lEstimate.Name = "lEstimate";
            // 
            // lRemaining
            // 
            this.lRemaining.AutoSize = true;
            this.lRemaining.Location = new System.Drawing.Point(12, 84);
            this.lRemaining.Name = "lRemaining";
            // 
            // tmProgress
            // 
            this.tmProgress.Interval = 250;
            this.tmProgress.Tick += new System.EventHandler(this.tmProgress_Tick);
            // 
            // EncodeUpload
            // 
            this.ClientSize = new System.Drawing.Size(384, 110);
            this.ControlBox = false;
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.lElapsed);
            this.Controls.Add(this.lEstimate);
            this.Controls.Add(this.lRemaining);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EncodeUpload";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.EncodeUpload_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.Label lElapsed;
        private System.Windows.Forms.Label lEstimate;
        private System.Windows.Forms.Label lRemaining;
        private System.Windows.Forms.Timer tmProgress;
    }
}
