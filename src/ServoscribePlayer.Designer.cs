namespace ServoScribePlayer
{
    partial class ServoscribePlayer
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
            this.components = new System.ComponentModel.Container();
            this.SerialNumtextBox = new System.Windows.Forms.TextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Track1Btn = new System.Windows.Forms.Button();
            this.Track1Lbl = new System.Windows.Forms.Label();
            this.TestTrack1Btn = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.AudioChk = new System.Windows.Forms.CheckBox();
            this.LogtextBox = new System.Windows.Forms.TextBox();
            this.ExitBtn = new System.Windows.Forms.Button();
            this.Loop1Btn = new System.Windows.Forms.Button();
            this.StopBtn1 = new System.Windows.Forms.Button();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // SerialNumtextBox
            // 
            this.SerialNumtextBox.Location = new System.Drawing.Point(0, 55);
            this.SerialNumtextBox.Name = "SerialNumtextBox";
            this.SerialNumtextBox.Size = new System.Drawing.Size(127, 20);
            this.SerialNumtextBox.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(728, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            this.fileToolStripMenuItem.Click += new System.EventHandler(this.fileToolStripMenuItem_Click);
            // 
            // Track1Btn
            // 
            this.Track1Btn.Location = new System.Drawing.Point(6, 27);
            this.Track1Btn.Name = "Track1Btn";
            this.Track1Btn.Size = new System.Drawing.Size(70, 22);
            this.Track1Btn.TabIndex = 2;
            this.Track1Btn.Text = "Track 1";
            this.Track1Btn.UseVisualStyleBackColor = true;
            this.Track1Btn.Click += new System.EventHandler(this.Track1Btn_Click);
            // 
            // Track1Lbl
            // 
            this.Track1Lbl.AutoSize = true;
            this.Track1Lbl.Location = new System.Drawing.Point(319, 62);
            this.Track1Lbl.Name = "Track1Lbl";
            this.Track1Lbl.Size = new System.Drawing.Size(36, 13);
            this.Track1Lbl.TabIndex = 3;
            this.Track1Lbl.Text = "Empty";
            // 
            // TestTrack1Btn
            // 
            this.TestTrack1Btn.Location = new System.Drawing.Point(82, 27);
            this.TestTrack1Btn.Name = "TestTrack1Btn";
            this.TestTrack1Btn.Size = new System.Drawing.Size(74, 22);
            this.TestTrack1Btn.TabIndex = 4;
            this.TestTrack1Btn.Text = "Test Play 1";
            this.TestTrack1Btn.UseVisualStyleBackColor = true;
            this.TestTrack1Btn.Click += new System.EventHandler(this.TestTrack1Btn_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 30;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // AudioChk
            // 
            this.AudioChk.AutoSize = true;
            this.AudioChk.Checked = false;
            this.AudioChk.CheckState = System.Windows.Forms.CheckState.Unchecked;
            this.AudioChk.Location = new System.Drawing.Point(567, 33);
            this.AudioChk.Name = "AudioChk";
            this.AudioChk.Size = new System.Drawing.Size(76, 17);
            this.AudioChk.TabIndex = 5;
            this.AudioChk.Text = "Link Audio";
            this.AudioChk.UseVisualStyleBackColor = true;
            this.AudioChk.Visible = false;
            // 
            // LogtextBox
            // 
            this.LogtextBox.Location = new System.Drawing.Point(133, 55);
            this.LogtextBox.Name = "LogtextBox";
            this.LogtextBox.Size = new System.Drawing.Size(169, 20);
            this.LogtextBox.TabIndex = 6;
            // 
            // ExitBtn
            // 
            this.ExitBtn.Location = new System.Drawing.Point(649, 29);
            this.ExitBtn.Name = "ExitBtn";
            this.ExitBtn.Size = new System.Drawing.Size(67, 20);
            this.ExitBtn.TabIndex = 7;
            this.ExitBtn.Text = "Exit";
            this.ExitBtn.UseVisualStyleBackColor = true;
            this.ExitBtn.Click += new System.EventHandler(this.ExitBtn_Click);
            // 
            // Loop1Btn
            // 
            this.Loop1Btn.Location = new System.Drawing.Point(162, 27);
            this.Loop1Btn.Name = "Loop1Btn";
            this.Loop1Btn.Size = new System.Drawing.Size(70, 21);
            this.Loop1Btn.TabIndex = 8;
            this.Loop1Btn.Text = "Loop 1";
            this.Loop1Btn.UseVisualStyleBackColor = true;
            this.Loop1Btn.Click += new System.EventHandler(this.Loop1Btn_Click);
            // 
            // StopBtn1
            // 
            this.StopBtn1.Location = new System.Drawing.Point(240, 27);
            this.StopBtn1.Name = "StopBtn1";
            this.StopBtn1.Size = new System.Drawing.Size(60, 21);
            this.StopBtn1.TabIndex = 9;
            this.StopBtn1.Text = "Stop 1";
            this.StopBtn1.UseVisualStyleBackColor = true;
            this.StopBtn1.Click += new System.EventHandler(this.StopBtn1_Click);
            // 
            // ServoscribePlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(728, 82);
            this.Controls.Add(this.StopBtn1);
            this.Controls.Add(this.Loop1Btn);
            this.Controls.Add(this.ExitBtn);
            this.Controls.Add(this.LogtextBox);
            this.Controls.Add(this.AudioChk);
            this.Controls.Add(this.TestTrack1Btn);
            this.Controls.Add(this.Track1Lbl);
            this.Controls.Add(this.Track1Btn);
            this.Controls.Add(this.SerialNumtextBox);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "ServoscribePlayer";
            this.Text = "ServoScribe Player";
            this.Load += new System.EventHandler(this.ServoscribePlayer_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox SerialNumtextBox;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.Button Track1Btn;
        private System.Windows.Forms.Label Track1Lbl;
        private System.Windows.Forms.Button TestTrack1Btn;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.CheckBox AudioChk;
        private System.Windows.Forms.TextBox LogtextBox;
        private System.Windows.Forms.Button ExitBtn;
        private System.Windows.Forms.Button Loop1Btn;
        private System.Windows.Forms.Button StopBtn1;
    }
}
