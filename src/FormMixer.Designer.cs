namespace MidiOrganize {
    partial class FormMixer {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutStrips;
        private System.Windows.Forms.Panel panelMaster;
        private System.Windows.Forms.Label labelMasterTitle;
        private System.Windows.Forms.TrackBar trackBarMaster;
        private System.Windows.Forms.Label labelMasterValue;
        private System.Windows.Forms.Label labelKeyShift;
        private System.Windows.Forms.NumericUpDown numericUpDownKeyShift;
        private System.Windows.Forms.Button buttonAllNotesOff;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.Label labelHint;
        private System.Windows.Forms.ToolTip toolTipMixer;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutStrips = new System.Windows.Forms.FlowLayoutPanel();
            this.panelMaster = new System.Windows.Forms.Panel();
            this.labelMasterTitle = new System.Windows.Forms.Label();
            this.trackBarMaster = new System.Windows.Forms.TrackBar();
            this.labelMasterValue = new System.Windows.Forms.Label();
            this.labelKeyShift = new System.Windows.Forms.Label();
            this.numericUpDownKeyShift = new System.Windows.Forms.NumericUpDown();
            this.buttonAllNotesOff = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.labelHint = new System.Windows.Forms.Label();
            this.toolTipMixer = new System.Windows.Forms.ToolTip(this.components);
            this.panelMaster.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarMaster)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKeyShift)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutStrips
            // 
            this.flowLayoutStrips.BackColor = System.Drawing.Color.FromArgb(32, 32, 35);
            this.flowLayoutStrips.Location = new System.Drawing.Point(6, 6);
            this.flowLayoutStrips.Name = "flowLayoutStrips";
            this.flowLayoutStrips.Size = new System.Drawing.Size(1156, 448);
            this.flowLayoutStrips.TabIndex = 0;
            this.flowLayoutStrips.WrapContents = false;
            // 
            // panelMaster
            // 
            this.panelMaster.BackColor = System.Drawing.Color.FromArgb(60, 55, 48);
            this.panelMaster.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMaster.Controls.Add(this.labelMasterTitle);
            this.panelMaster.Controls.Add(this.labelKeyShift);
            this.panelMaster.Controls.Add(this.numericUpDownKeyShift);
            this.panelMaster.Controls.Add(this.trackBarMaster);
            this.panelMaster.Controls.Add(this.labelMasterValue);
            this.panelMaster.Controls.Add(this.buttonAllNotesOff);
            this.panelMaster.Controls.Add(this.buttonReset);
            this.panelMaster.Location = new System.Drawing.Point(1166, 8);
            this.panelMaster.Name = "panelMaster";
            this.panelMaster.Size = new System.Drawing.Size(96, 440);
            this.panelMaster.TabIndex = 1;
            // 
            // labelMasterTitle
            // 
            this.labelMasterTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelMasterTitle.ForeColor = System.Drawing.Color.FromArgb(235, 225, 200);
            this.labelMasterTitle.Location = new System.Drawing.Point(0, 3);
            this.labelMasterTitle.Name = "labelMasterTitle";
            this.labelMasterTitle.Size = new System.Drawing.Size(94, 18);
            this.labelMasterTitle.TabIndex = 0;
            this.labelMasterTitle.Text = "Master";
            this.labelMasterTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelKeyShift
            // 
            this.labelKeyShift.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.labelKeyShift.ForeColor = System.Drawing.Color.FromArgb(235, 225, 200);
            this.labelKeyShift.Location = new System.Drawing.Point(0, 30);
            this.labelKeyShift.Name = "labelKeyShift";
            this.labelKeyShift.Size = new System.Drawing.Size(94, 13);
            this.labelKeyShift.TabIndex = 1;
            this.labelKeyShift.Text = "Key Shift";
            this.labelKeyShift.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // numericUpDownKeyShift
            // 
            this.numericUpDownKeyShift.Location = new System.Drawing.Point(22, 46);
            this.numericUpDownKeyShift.Maximum = new decimal(new int[] { 24, 0, 0, 0 });
            this.numericUpDownKeyShift.Minimum = new decimal(new int[] { 24, 0, 0, int.MinValue });
            this.numericUpDownKeyShift.Name = "numericUpDownKeyShift";
            this.numericUpDownKeyShift.Size = new System.Drawing.Size(50, 20);
            this.numericUpDownKeyShift.TabIndex = 2;
            this.numericUpDownKeyShift.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTipMixer.SetToolTip(this.numericUpDownKeyShift, "Transpose every channel except drums (channel 10), in semitones");
            this.numericUpDownKeyShift.ValueChanged += new System.EventHandler(this.numericUpDownKeyShift_ValueChanged);
            // 
            // trackBarMaster
            // 
            this.trackBarMaster.AutoSize = false;
            this.trackBarMaster.BackColor = System.Drawing.Color.FromArgb(60, 55, 48);
            this.trackBarMaster.LargeChange = 8;
            this.trackBarMaster.Location = new System.Drawing.Point(24, 150);
            this.trackBarMaster.Maximum = 127;
            this.trackBarMaster.Name = "trackBarMaster";
            this.trackBarMaster.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackBarMaster.Size = new System.Drawing.Size(45, 260);
            this.trackBarMaster.TabIndex = 5;
            this.trackBarMaster.TickFrequency = 16;
            this.trackBarMaster.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.toolTipMixer.SetToolTip(this.trackBarMaster, "Master Level - scales every channel's volume");
            this.trackBarMaster.Value = 127;
            this.trackBarMaster.Scroll += new System.EventHandler(this.trackBarMaster_Scroll);
            // 
            // labelMasterValue
            // 
            this.labelMasterValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelMasterValue.ForeColor = System.Drawing.Color.FromArgb(235, 225, 200);
            this.labelMasterValue.Location = new System.Drawing.Point(0, 413);
            this.labelMasterValue.Name = "labelMasterValue";
            this.labelMasterValue.Size = new System.Drawing.Size(94, 18);
            this.labelMasterValue.TabIndex = 6;
            this.labelMasterValue.Text = "127";
            this.labelMasterValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // buttonAllNotesOff
            // 
            this.buttonAllNotesOff.Location = new System.Drawing.Point(6, 78);
            this.buttonAllNotesOff.Name = "buttonAllNotesOff";
            this.buttonAllNotesOff.Size = new System.Drawing.Size(82, 26);
            this.buttonAllNotesOff.TabIndex = 3;
            this.buttonAllNotesOff.Text = "All Notes Off";
            this.toolTipMixer.SetToolTip(this.buttonAllNotesOff, "Panic - silence every channel on the MIDI output device");
            this.buttonAllNotesOff.UseVisualStyleBackColor = true;
            this.buttonAllNotesOff.Click += new System.EventHandler(this.buttonAllNotesOff_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.Location = new System.Drawing.Point(6, 110);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(82, 26);
            this.buttonReset.TabIndex = 4;
            this.buttonReset.Text = "Reset";
            this.toolTipMixer.SetToolTip(this.buttonReset, "Give every channel back to the MIDI file, clear Mute/Solo, Master to 127, Key Shift to 0");
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // labelHint
            // 
            this.labelHint.Location = new System.Drawing.Point(6, 458);
            this.labelHint.Name = "labelHint";
            this.labelHint.Size = new System.Drawing.Size(1256, 16);
            this.labelHint.TabIndex = 2;
            this.labelHint.Text = "Knobs: drag up/down or use the mouse wheel, double-click for the default.  Orange = your setting replaces the MIDI file's.  Right-click a strip to give it back to the file.";
            // 
            // FormMixer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1270, 480);
            this.Controls.Add(this.labelHint);
            this.Controls.Add(this.panelMaster);
            this.Controls.Add(this.flowLayoutStrips);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMixer";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MidiOrganize Mixer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMixer_FormClosing);
            this.Load += new System.EventHandler(this.FormMixer_Load);
            this.VisibleChanged += new System.EventHandler(this.FormMixer_VisibleChanged);
            this.panelMaster.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarMaster)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKeyShift)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
