namespace BackupRestore
{
    partial class Backup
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Backup));
            this.optQslImage = new System.Windows.Forms.CheckBox();
            this.optOttimizzaDB = new System.Windows.Forms.CheckBox();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.labelPath = new System.Windows.Forms.Label();
            this.btnSelectFolder = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtBackupFile = new System.Windows.Forms.TextBox();
            this.lblTieniBackup = new System.Windows.Forms.Label();
            this.txtTieniBackup = new System.Windows.Forms.TextBox();
            this.lblTieniBackup2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // optQslImage
            // 
            this.optQslImage.AutoSize = true;
            this.optQslImage.Location = new System.Drawing.Point(23, 242);
            this.optQslImage.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.optQslImage.Name = "optQslImage";
            this.optQslImage.Size = new System.Drawing.Size(145, 20);
            this.optQslImage.TabIndex = 6;
            this.optQslImage.Text = "Backup QSL Image";
            this.optQslImage.UseVisualStyleBackColor = true;
            // 
            // optOttimizzaDB
            // 
            this.optOttimizzaDB.AutoSize = true;
            this.optOttimizzaDB.Location = new System.Drawing.Point(215, 242);
            this.optOttimizzaDB.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.optOttimizzaDB.Name = "optOttimizzaDB";
            this.optOttimizzaDB.Size = new System.Drawing.Size(142, 20);
            this.optOttimizzaDB.TabIndex = 7;
            this.optOttimizzaDB.Text = "Optimize database";
            this.optOttimizzaDB.UseVisualStyleBackColor = true;
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(144, 178);
            this.txtPath.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(600, 22);
            this.txtPath.TabIndex = 2;
            // 
            // labelPath
            // 
            this.labelPath.AutoSize = true;
            this.labelPath.Location = new System.Drawing.Point(19, 186);
            this.labelPath.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPath.Name = "labelPath";
            this.labelPath.Size = new System.Drawing.Size(90, 16);
            this.labelPath.TabIndex = 1;
            this.labelPath.Text = "Backup folder";
            // 
            // btnSelectFolder
            // 
            this.btnSelectFolder.Location = new System.Drawing.Point(753, 178);
            this.btnSelectFolder.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnSelectFolder.Name = "btnSelectFolder";
            this.btnSelectFolder.Size = new System.Drawing.Size(37, 28);
            this.btnSelectFolder.TabIndex = 3;
            this.btnSelectFolder.Text = "...";
            this.btnSelectFolder.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.btnSelectFolder.UseVisualStyleBackColor = true;
            this.btnSelectFolder.Click += new System.EventHandler(this.btnSelectFolder_Click);
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(207, 306);
            this.btnStart.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(100, 28);
            this.btnStart.TabIndex = 12;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(493, 306);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 28);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(23, 271);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(768, 28);
            this.progressBar1.TabIndex = 11;
            this.progressBar1.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick_1);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Yellow;
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 11);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(774, 153);
            this.label1.TabIndex = 0;
            this.label1.Text = "Backup";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 218);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 16);
            this.label2.TabIndex = 4;
            this.label2.Text = "Backup file";
            // 
            // txtBackupFile
            // 
            this.txtBackupFile.Location = new System.Drawing.Point(144, 210);
            this.txtBackupFile.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtBackupFile.Name = "txtBackupFile";
            this.txtBackupFile.Size = new System.Drawing.Size(600, 22);
            this.txtBackupFile.TabIndex = 5;
            // 
            // lblTieniBackup
            // 
            this.lblTieniBackup.AutoSize = true;
            this.lblTieniBackup.Location = new System.Drawing.Point(411, 244);
            this.lblTieniBackup.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTieniBackup.Name = "lblTieniBackup";
            this.lblTieniBackup.Size = new System.Drawing.Size(84, 16);
            this.lblTieniBackup.TabIndex = 8;
            this.lblTieniBackup.Text = "Keep the last";
            // 
            // txtTieniBackup
            // 
            this.txtTieniBackup.Location = new System.Drawing.Point(527, 240);
            this.txtTieniBackup.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.txtTieniBackup.Name = "txtTieniBackup";
            this.txtTieniBackup.Size = new System.Drawing.Size(40, 22);
            this.txtTieniBackup.TabIndex = 9;
            this.txtTieniBackup.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtTieniBackup.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtTieniBackup_KeyPress);
            // 
            // lblTieniBackup2
            // 
            this.lblTieniBackup2.AutoSize = true;
            this.lblTieniBackup2.Location = new System.Drawing.Point(576, 244);
            this.lblTieniBackup2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblTieniBackup2.Name = "lblTieniBackup2";
            this.lblTieniBackup2.Size = new System.Drawing.Size(174, 16);
            this.lblTieniBackup2.TabIndex = 10;
            this.lblTieniBackup2.Text = "backups (0 to keep them all)";
            // 
            // Backup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(807, 341);
            this.Controls.Add(this.lblTieniBackup2);
            this.Controls.Add(this.txtTieniBackup);
            this.Controls.Add(this.lblTieniBackup);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtBackupFile);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnSelectFolder);
            this.Controls.Add(this.labelPath);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.optOttimizzaDB);
            this.Controls.Add(this.optQslImage);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Backup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BBLogger Backup";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Backup_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox optQslImage;
        private System.Windows.Forms.CheckBox optOttimizzaDB;
        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Label labelPath;
        private System.Windows.Forms.Button btnSelectFolder;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtBackupFile;
        private System.Windows.Forms.Label lblTieniBackup;
        private System.Windows.Forms.TextBox txtTieniBackup;
        private System.Windows.Forms.Label lblTieniBackup2;
    }
}
