namespace MidiOrganize {
    partial class FormMain {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonOpen;
        private System.Windows.Forms.Button buttonPlay;
        private System.Windows.Forms.Button buttonMixer;
        private System.Windows.Forms.Button buttonLearn;
        private System.Windows.Forms.Button buttonGrooveChain;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.OpenFileDialog openFileDialogMidi;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.buttonOpen = new System.Windows.Forms.Button();
            this.buttonPlay = new System.Windows.Forms.Button();
            this.buttonMixer = new System.Windows.Forms.Button();
            this.buttonLearn = new System.Windows.Forms.Button();
            this.buttonGrooveChain = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.openFileDialogMidi = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(12, 12);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(90, 26);
            this.buttonOpen.TabIndex = 0;
            this.buttonOpen.Text = "Open...";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // buttonPlay
            // 
            this.buttonPlay.Location = new System.Drawing.Point(108, 12);
            this.buttonPlay.Name = "buttonPlay";
            this.buttonPlay.Size = new System.Drawing.Size(90, 26);
            this.buttonPlay.TabIndex = 1;
            this.buttonPlay.Text = "Play";
            this.buttonPlay.UseVisualStyleBackColor = true;
            this.buttonPlay.Click += new System.EventHandler(this.buttonPlay_Click);
            // 
            // buttonMixer
            // 
            this.buttonMixer.Location = new System.Drawing.Point(204, 12);
            this.buttonMixer.Name = "buttonMixer";
            this.buttonMixer.Size = new System.Drawing.Size(90, 26);
            this.buttonMixer.TabIndex = 2;
            this.buttonMixer.Text = "Mixer...";
            this.buttonMixer.UseVisualStyleBackColor = true;
            this.buttonMixer.Click += new System.EventHandler(this.buttonMixer_Click);
            // 
            // buttonLearn
            // 
            this.buttonLearn.Location = new System.Drawing.Point(300, 12);
            this.buttonLearn.Name = "buttonLearn";
            this.buttonLearn.Size = new System.Drawing.Size(90, 26);
            this.buttonLearn.TabIndex = 3;
            this.buttonLearn.Text = "MIDI Learn...";
            this.buttonLearn.UseVisualStyleBackColor = true;
            this.buttonLearn.Click += new System.EventHandler(this.buttonLearn_Click);
            // 
            // buttonGrooveChain
            // 
            this.buttonGrooveChain.Location = new System.Drawing.Point(396, 12);
            this.buttonGrooveChain.Name = "buttonGrooveChain";
            this.buttonGrooveChain.Size = new System.Drawing.Size(100, 26);
            this.buttonGrooveChain.TabIndex = 4;
            this.buttonGrooveChain.Text = "Groove Chain...";
            this.buttonGrooveChain.UseVisualStyleBackColor = true;
            this.buttonGrooveChain.Click += new System.EventHandler(this.buttonGrooveChain_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(12, 48);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(484, 16);
            this.labelStatus.TabIndex = 5;
            // 
            // openFileDialogMidi
            // 
            this.openFileDialogMidi.Filter = "MIDI files (*.mid;*.midi)|*.mid;*.midi|All files (*.*)|*.*";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 74);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonGrooveChain);
            this.Controls.Add(this.buttonLearn);
            this.Controls.Add(this.buttonMixer);
            this.Controls.Add(this.buttonPlay);
            this.Controls.Add(this.buttonOpen);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MidiOrganize";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.ResumeLayout(false);
        }
    }
}
