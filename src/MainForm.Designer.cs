namespace ScreencastRecorder
{
    partial class MainForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.grdCasts = new System.Windows.Forms.DataGridView();
            this.button1 = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lLogin = new System.Windows.Forms.LinkLabel();
            this.lCreateAccount = new System.Windows.Forms.LinkLabel();
            this.lLogout = new System.Windows.Forms.LinkLabel();
            this.lWebsite = new System.Windows.Forms.LinkLabel();
            this.lInfo = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.grdCasts)).BeginInit();

            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // trayIcon
            // 
            this.trayIcon.Text = "Screencast Status";
            this.trayIcon.Visible = true;
            // 
            // grdCasts
            // 
            this.grdCasts.AllowUserToAddRows = false;
            this.grdCasts.AllowUserToDeleteRows = false;
            this.grdCasts.AllowUserToResizeColumns = false;
            this.grdCasts.AllowUserToResizeRows = false;
            this.grdCasts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.grdCasts.DefaultCellStyle = dataGridViewCellStyle1;
            this.grdCasts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdCasts.Location = new System.Drawing.Point(3, 23);
            this.grdCasts.Name = "grdCasts";
            this.grdCasts.RowHeadersVisible = false;
            this.grdCasts.Size = new System.Drawing.Size(607, 434);
            this.grdCasts.TabIndex = 15;
            // 
            // button1
            // 
            this.button1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button1.Location = new System.Drawing.Point(3, 463);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(607, 44);
            this.button1.TabIndex = 16;
            this.button1.Text = "Record new screencast";
            this.button1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.grdCasts, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.button1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(613, 510);
            this.tableLayoutPanel1.TabIndex = 17;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.lLogin);
            this.flowLayoutPanel1.Controls.Add(this.lCreateAccount);
            this.flowLayoutPanel1.Controls.Add(this.lLogout);
            this.flowLayoutPanel1.Controls.Add(this.lWebsite);
            this.flowLayoutPanel1.Controls.Add(this.lInfo);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(607, 14);
            this.flowLayoutPanel1.TabIndex = 17;
            // 
            // lLogin
            // 
            this.lLogin.AutoSize = true;
            this.lLogin.Location = new System.Drawing.Point(571, 0);
            this.lLogin.Name = "lLogin";
            this.lLogin.Size = new System.Drawing.Size(33, 13);
            this.lLogin.TabIndex = 0;
            this.lLogin.TabStop = true;
            this.lLogin.Text = "Login";
            this.lLogin.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lLogin_LinkClicked);
            // 
            // lCreateAccount
            // 
            this.lCreateAccount.AutoSize = true;
            this.lCreateAccount.Location = new System.Drawing.Point(484, 0);
            this.lCreateAccount.Name = "lCreateAccount";
            this.lCreateAccount.Size = new System.Drawing.Size(81, 13);
            this.lCreateAccount.TabIndex = 1;
            this.lCreateAccount.TabStop = true;
            this.lCreateAccount.Text = "Create Account";
            this.lCreateAccount.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lCreateAccount_LinkClicked);
            // 
            // lLogout
            // 
            this.lLogout.AutoSize = true;
            this.lLogout.Location = new System.Drawing.Point(438, 0);
            this.lLogout.Name = "lLogout";
            this.lLogout.Size = new System.Drawing.Size(40, 13);
            this.lLogout.TabIndex = 2;
            this.lLogout.TabStop = true;
            this.lLogout.Text = "Logout";
            this.lLogout.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lLogout_LinkClicked);
            // 
            // lWebsite
            // 
            this.lWebsite.AutoSize = true;
            this.lWebsite.Location = new System.Drawing.Point(360, 0);
            this.lWebsite.Name = "lWebsite";
            this.lWebsite.Size = new System.Drawing.Size(72, 13);
            this.lWebsite.TabIndex = 4;
            this.lWebsite.TabStop = true;
            this.lWebsite.Text = "Go to website";
            this.lWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lWebsite_LinkClicked);
            // 
            // lInfo
            // 
            this.lInfo.AutoSize = true;
            this.lInfo.Location = new System.Drawing.Point(172, 0);
            this.lInfo.Name = "lInfo";
            this.lInfo.Size = new System.Drawing.Size(182, 13);
            this.lInfo.TabIndex = 3;
            this.lInfo.Text = "You are logged in as someone@mail.example";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(613, 510);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "clipvault.example";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.grdCasts)).EndInit();

            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NotifyIcon trayIcon;
        private System.Windows.Forms.DataGridView grdCasts;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.LinkLabel lLogin;
        private System.Windows.Forms.LinkLabel lCreateAccount;
        private System.Windows.Forms.LinkLabel lLogout;
        private System.Windows.Forms.Label lInfo;
        private System.Windows.Forms.LinkLabel lWebsite;
    }
}
