namespace ScreencastRecorder
{
    partial class RecordSetup
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lArea = new System.Windows.Forms.Label();
            this.lWindows = new System.Windows.Forms.Label();
            this.lbWindows = new System.Windows.Forms.ListBox();
            this.btRecord = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lArea
            // 
            this.lArea.AutoSize = true;
            this.lArea.Location = new System.Drawing.Point(12, 9);
            this.lArea.Name = "lArea";
            // 
            // lWindows
            // 
            this.lWindows.AutoSize = true;
            this.lWindows.Location = new System.Drawing.Point(12, 31);
            this.lWindows.Text = "Fit a program window into the area:";
            // 
            // lbWindows
            // 
            this.lbWindows.Location = new System.Drawing.Point(12, 50);
            this.lbWindows.Name = "lbWindows";
            this.lbWindows.Size = new System.Drawing.Size(260, 134);
            this.lbWindows.TabIndex = 0;
            this.lbWindows.SelectedIndexChanged += new System.EventHandler(this.lbWindows_SelectedIndexChanged);
            // 
            // btRecord
            // 
            this.btRecord.Location = new System.Drawing.Point(116, 194);
            this.btRecord.Name = "btRecord";
            this.btRecord.Size = new System.Drawing.Size(75, 23);
            this.btRecord.TabIndex = 1;
            this.btRecord.Text = "Record";
            this.btRecord.Click += new System.EventHandler(this.btRecord_Click);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(197, 194);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // RecordSetup
            // 
            this.ClientSize = new System.Drawing.Size(284, 229);
            this.Controls.Add(this.lArea);
            this.Controls.Add(this.lWindows);
            this.Controls.Add(this.lbWindows);
            this.Controls.Add(this.btRecord);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecordSetup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Record new screencast";
            this.Load += new System.EventHandler(this.RecordSetup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lArea;
        private System.Windows.Forms.Label lWindows;
        private System.Windows.Forms.ListBox lbWindows;
        private System.Windows.Forms.Button btRecord;
        private System.Windows.Forms.Button btCancel;
    }
}
