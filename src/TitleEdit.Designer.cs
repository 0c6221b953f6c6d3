namespace ScreencastRecorder
{
    partial class TitleEdit
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lTitle = new System.Windows.Forms.Label();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.lDescription = new System.Windows.Forms.Label();
            this.tbDescription = new System.Windows.Forms.TextBox();
            this.cbPrivate = new System.Windows.Forms.CheckBox();
            this.btPreview = new System.Windows.Forms.Button();
            this.btDelete = new System.Windows.Forms.Button();
            this.btSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lTitle
            // 
            this.lTitle.AutoSize = true;
            this.lTitle.Location = new System.Drawing.Point(12, 15);
            this.lTitle.Text = "Title";
            // 
            // tbTitle
            // 
            this.tbTitle.Location = new System.Drawing.Point(90, 12);
            this.tbTitle.Name = "tbTitle";
            this.tbTitle.Size = new System.Drawing.Size(290, 20);
            this.tbTitle.TabIndex = 0;
            // 
            // lDescription
            // 
            this.lDescription.AutoSize = true;
            this.lDescription.Location = new System.Drawing.Point(12, 41);
            this.lDescription.Text = "Description";
            // 
            // tbDescription
            // 
            this.tbDescription.Location = new System.Drawing.Point(90, 38);
            this.tbDescription.Multiline = true;
            this.tbDescription.Name = "tbDescription";
            this.tbDescription.Size = new System.Drawing.Size(290, 80);
            this.tbDescription.TabIndex = 1;
            // 
            // cbPrivate
            // 
            this.cbPrivate.AutoSize = true;
            this.cbPrivate.Location = new System.Drawing.Point(90, 124);
            this.cbPrivate.Name = "cbPrivate";
            this.cbPrivate.TabIndex = 2;
            this.cbPrivate.Text = "Private";
            // 
            // btPreview
            // 
            this.btPreview.Location = new System.Drawing.Point(90, 152);
            this.btPreview.Name = "btPreview";
            this.btPreview.Size = new System.Drawing.Size(75, 23);
            this.btPreview.TabIndex = 3;
            this.btPreview.Text = "Preview";
            this.btPreview.Click += new System.EventHandler(this.btPreview_Click);
            // 
            // btDelete
            // 
            this.btDelete.Location = new System.Drawing.Point(224, 152);
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(75, 23);
            this.btDelete.TabIndex = 4;
            this.btDelete.Text = "Delete";
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // btSave
            // 
            this.btSave.Location = new System.Drawing.Point(305, 152);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(75, 23);
            this.btSave.TabIndex = 5;
            this.btSave.Text = "Save";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // TitleEdit
            // 
            this.AcceptButton = this.btSave;
            this.ClientSize = new System.Drawing.Size(392, 187);
            this.Controls.Add(this.lTitle);
            this.Controls.Add(this.tbTitle);
            this.Controls.Add(this.lDescription);
            this.Controls.Add(this.tbDescription);
            this.Controls.Add(this.cbPrivate);
            this.Controls.Add(this.btPreview);
            this.Controls.Add(this.btDelete);
            this.Controls.Add(this.btSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TitleEdit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Title and description";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lTitle;
        private System.Windows.Forms.TextBox tbTitle;
        private System.Windows.Forms.Label lDescription;
        private System.Windows.Forms.TextBox tbDescription;
        private System.Windows.Forms.CheckBox cbPrivate;
        private System.Windows.Forms.Button btPreview;
        private System.Windows.Forms.Button btDelete;
        private System.Windows.Forms.Button btSave;
    }
}
