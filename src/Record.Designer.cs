namespace ScreencastRecorder
{
    partial class Record
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.btPause = new System.Windows.Forms.Button();
            this.btStop = new System.Windows.Forms.Button();
            this.btRestart = new System.Windows.Forms.Button();
            this.btDiscard = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btPause
            // 
            this.btPause.Location = new System.Drawing.Point(12, 12);
            this.btPause.Name = "btPause";
            this.btPause.Size = new System.Drawing.Size(75, 23);
            this.btPause.TabIndex = 0;
            this.btPause.Text = "Pause";
            this.btPause.Click += new System.EventHandler(this.btPause_Click);
            // 
            // btStop
            // 
            this.btStop.Location = new System.Drawing.Point(93, 12);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(75, 23);
            this.btStop.TabIndex = 1;
            this.btStop.Text = "Stop";
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // btRestart
            // 
            this.btRestart.Location = new System.Drawing.Point(174, 12);
            this.btRestart.Name = "btRestart";
            this.btRestart.Size = new System.Drawing.Size(75, 23);
            this.btRestart.TabIndex = 2;
            this.btRestart.Text = "Restart";
            this.btRestart.Click += new System.EventHandler(this.btRestart_Click);
            // 
            // btDiscard
            // 
            this.btDiscard.Location = new System.Drawing.Point(255, 12);
            this.btDiscard.Name = "btDiscard";
            this.btDiscard.Size = new System.Drawing.Size(75, 23);
            this.btDiscard.TabIndex = 3;
            this.btDiscard.Text = "Discard";
            this.btDiscard.Click += new System.EventHandler(this.btDiscard_Click);
            // 
            // Record
            // 
            this.ClientSize = new System.Drawing.Size(342, 47);
            this.Controls.Add(this.btPause);
            this.Controls.Add(this.btStop);
            this.Controls.Add(this.btRestart);
            this.Controls.Add(this.btDiscard);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Record";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Recording";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Record_FormClosing);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btPause;
        private System.Windows.Forms.Button btStop;
        private System.Windows.Forms.Button btRestart;
        private System.Windows.Forms.Button btDiscard;
    }
}
