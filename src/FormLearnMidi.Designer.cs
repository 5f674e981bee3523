namespace MidiOrganize
{
    partial class FormLearnMidi
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label labelPurpose;
        private System.Windows.Forms.Label labelInterface;
        private System.Windows.Forms.ComboBox comboBoxInterface;
        private System.Windows.Forms.Label labelPlayStop;
        private System.Windows.Forms.TextBox textBoxLearnedPlayStop;
        private System.Windows.Forms.Button buttonLearnPlayStop;
        private System.Windows.Forms.Label labelTempoUp;
        private System.Windows.Forms.TextBox textBoxLearnedTempoUp;
        private System.Windows.Forms.Button buttonLearnTempoUp;
        private System.Windows.Forms.Label labelTempoDown;
        private System.Windows.Forms.TextBox textBoxLearnedTempoDown;
        private System.Windows.Forms.Button buttonLearnTempoDown;
        private System.Windows.Forms.Label labelVolumeUp;
        private System.Windows.Forms.TextBox textBoxLearnedVolumeUp;
        private System.Windows.Forms.Button buttonLearnVolumeUp;
        private System.Windows.Forms.Label labelVolumeDown;
        private System.Windows.Forms.TextBox textBoxLearnedVolumeDown;
        private System.Windows.Forms.Button buttonLearnVolumeDown;
        private System.Windows.Forms.Label labelReceived;
        private System.Windows.Forms.ComboBox comboBoxReceived;
        private System.Windows.Forms.Label labelInstructions;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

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
            this.labelPurpose = new System.Windows.Forms.Label();
            this.labelInterface = new System.Windows.Forms.Label();
            this.comboBoxInterface = new System.Windows.Forms.ComboBox();
            this.labelPlayStop = new System.Windows.Forms.Label();
            this.textBoxLearnedPlayStop = new System.Windows.Forms.TextBox();
            this.buttonLearnPlayStop = new System.Windows.Forms.Button();
            this.labelTempoUp = new System.Windows.Forms.Label();
            this.textBoxLearnedTempoUp = new System.Windows.Forms.TextBox();
            this.buttonLearnTempoUp = new System.Windows.Forms.Button();
            this.labelTempoDown = new System.Windows.Forms.Label();
            this.textBoxLearnedTempoDown = new System.Windows.Forms.TextBox();
            this.buttonLearnTempoDown = new System.Windows.Forms.Button();
            this.labelVolumeUp = new System.Windows.Forms.Label();
            this.textBoxLearnedVolumeUp = new System.Windows.Forms.TextBox();
            this.buttonLearnVolumeUp = new System.Windows.Forms.Button();
            this.labelVolumeDown = new System.Windows.Forms.Label();
            this.textBoxLearnedVolumeDown = new System.Windows.Forms.TextBox();
            this.buttonLearnVolumeDown = new System.Windows.Forms.Button();
            this.labelReceived = new System.Windows.Forms.Label();
            this.comboBoxReceived = new System.Windows.Forms.ComboBox();
            this.labelInstructions = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // labelPurpose
            //
            this.labelPurpose.Location = new System.Drawing.Point(12, 9);
            this.labelPurpose.Name = "labelPurpose";
            this.labelPurpose.Size = new System.Drawing.Size(436, 56);
            this.labelPurpose.TabIndex = 23;
            this.labelPurpose.Text = "You have the option to control these MIDI player functions with a remote foot pedalboard or any other MIDI controller. Select your MIDI interface, press the learn button, and then press a button on your remote MIDI controller.";
            //
            // labelInterface
            //
            this.labelInterface.AutoSize = true;
            this.labelInterface.Location = new System.Drawing.Point(12, 73);
            this.labelInterface.Name = "labelInterface";
            this.labelInterface.Size = new System.Drawing.Size(78, 13);
            this.labelInterface.TabIndex = 0;
            this.labelInterface.Text = "MIDI Interface:";
            //
            // comboBoxInterface
            //
            this.comboBoxInterface.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxInterface.FormattingEnabled = true;
            this.comboBoxInterface.Location = new System.Drawing.Point(110, 70);
            this.comboBoxInterface.Name = "comboBoxInterface";
            this.comboBoxInterface.Size = new System.Drawing.Size(330, 21);
            this.comboBoxInterface.TabIndex = 1;
            //
            // labelPlayStop
            //
            this.labelPlayStop.AutoSize = true;
            this.labelPlayStop.Location = new System.Drawing.Point(12, 113);
            this.labelPlayStop.Name = "labelPlayStop";
            this.labelPlayStop.Size = new System.Drawing.Size(63, 13);
            this.labelPlayStop.TabIndex = 2;
            this.labelPlayStop.Text = "Play / Stop:";
            //
            // textBoxLearnedPlayStop
            //
            this.textBoxLearnedPlayStop.Location = new System.Drawing.Point(110, 110);
            this.textBoxLearnedPlayStop.Name = "textBoxLearnedPlayStop";
            this.textBoxLearnedPlayStop.ReadOnly = true;
            this.textBoxLearnedPlayStop.Size = new System.Drawing.Size(230, 20);
            this.textBoxLearnedPlayStop.TabIndex = 3;
            this.textBoxLearnedPlayStop.Text = "(not learned yet)";
            //
            // buttonLearnPlayStop
            //
            this.buttonLearnPlayStop.Location = new System.Drawing.Point(350, 109);
            this.buttonLearnPlayStop.Name = "buttonLearnPlayStop";
            this.buttonLearnPlayStop.Size = new System.Drawing.Size(90, 23);
            this.buttonLearnPlayStop.TabIndex = 4;
            this.buttonLearnPlayStop.Text = "Learn";
            this.buttonLearnPlayStop.UseVisualStyleBackColor = true;
            this.buttonLearnPlayStop.Click += new System.EventHandler(this.buttonLearnPlayStop_Click);
            //
            // labelTempoUp
            //
            this.labelTempoUp.AutoSize = true;
            this.labelTempoUp.Location = new System.Drawing.Point(12, 143);
            this.labelTempoUp.Name = "labelTempoUp";
            this.labelTempoUp.Size = new System.Drawing.Size(83, 13);
            this.labelTempoUp.TabIndex = 5;
            this.labelTempoUp.Text = "Tempo Increase:";
            //
            // textBoxLearnedTempoUp
            //
            this.textBoxLearnedTempoUp.Location = new System.Drawing.Point(110, 140);
            this.textBoxLearnedTempoUp.Name = "textBoxLearnedTempoUp";
            this.textBoxLearnedTempoUp.ReadOnly = true;
            this.textBoxLearnedTempoUp.Size = new System.Drawing.Size(230, 20);
            this.textBoxLearnedTempoUp.TabIndex = 6;
            this.textBoxLearnedTempoUp.Text = "(not learned yet)";
            //
            // buttonLearnTempoUp
            //
            this.buttonLearnTempoUp.Location = new System.Drawing.Point(350, 139);
            this.buttonLearnTempoUp.Name = "buttonLearnTempoUp";
            this.buttonLearnTempoUp.Size = new System.Drawing.Size(90, 23);
            this.buttonLearnTempoUp.TabIndex = 7;
            this.buttonLearnTempoUp.Text = "Learn";
            this.buttonLearnTempoUp.UseVisualStyleBackColor = true;
            this.buttonLearnTempoUp.Click += new System.EventHandler(this.buttonLearnTempoUp_Click);
            //
            // labelTempoDown
            //
            this.labelTempoDown.AutoSize = true;
            this.labelTempoDown.Location = new System.Drawing.Point(12, 173);
            this.labelTempoDown.Name = "labelTempoDown";
            this.labelTempoDown.Size = new System.Drawing.Size(90, 13);
            this.labelTempoDown.TabIndex = 8;
            this.labelTempoDown.Text = "Tempo Decrease:";
            //
            // textBoxLearnedTempoDown
            //
            this.textBoxLearnedTempoDown.Location = new System.Drawing.Point(110, 170);
            this.textBoxLearnedTempoDown.Name = "textBoxLearnedTempoDown";
            this.textBoxLearnedTempoDown.ReadOnly = true;
            this.textBoxLearnedTempoDown.Size = new System.Drawing.Size(230, 20);
            this.textBoxLearnedTempoDown.TabIndex = 9;
            this.textBoxLearnedTempoDown.Text = "(not learned yet)";
            //
            // buttonLearnTempoDown
            //
            this.buttonLearnTempoDown.Location = new System.Drawing.Point(350, 169);
            this.buttonLearnTempoDown.Name = "buttonLearnTempoDown";
            this.buttonLearnTempoDown.Size = new System.Drawing.Size(90, 23);
            this.buttonLearnTempoDown.TabIndex = 10;
            this.buttonLearnTempoDown.Text = "Learn";
            this.buttonLearnTempoDown.UseVisualStyleBackColor = true;
            this.buttonLearnTempoDown.Click += new System.EventHandler(this.buttonLearnTempoDown_Click);
            //
            // labelVolumeUp
            //
            this.labelVolumeUp.AutoSize = true;
            this.labelVolumeUp.Location = new System.Drawing.Point(12, 203);
            this.labelVolumeUp.Name = "labelVolumeUp";
            this.labelVolumeUp.Size = new System.Drawing.Size(89, 13);
            this.labelVolumeUp.TabIndex = 11;
            this.labelVolumeUp.Text = "Volume Increase:";
            //
            // textBoxLearnedVolumeUp
            //
            this.textBoxLearnedVolumeUp.Location = new System.Drawing.Point(110, 200);
            this.textBoxLearnedVolumeUp.Name = "textBoxLearnedVolumeUp";
            this.textBoxLearnedVolumeUp.ReadOnly = true;
            this.textBoxLearnedVolumeUp.Size = new System.Drawing.Size(230, 20);
            this.textBoxLearnedVolumeUp.TabIndex = 12;
            this.textBoxLearnedVolumeUp.Text = "(not learned yet)";
            //
            // buttonLearnVolumeUp
            //
            this.buttonLearnVolumeUp.Location = new System.Drawing.Point(350, 199);
            this.buttonLearnVolumeUp.Name = "buttonLearnVolumeUp";
            this.buttonLearnVolumeUp.Size = new System.Drawing.Size(90, 23);
            this.buttonLearnVolumeUp.TabIndex = 13;
            this.buttonLearnVolumeUp.Text = "Learn";
            this.buttonLearnVolumeUp.UseVisualStyleBackColor = true;
            this.buttonLearnVolumeUp.Click += new System.EventHandler(this.buttonLearnVolumeUp_Click);
            //
            // labelVolumeDown
            //
            this.labelVolumeDown.AutoSize = true;
            this.labelVolumeDown.Location = new System.Drawing.Point(12, 233);
            this.labelVolumeDown.Name = "labelVolumeDown";
            this.labelVolumeDown.Size = new System.Drawing.Size(96, 13);
            this.labelVolumeDown.TabIndex = 14;
            this.labelVolumeDown.Text = "Volume Decrease:";
            //
            // textBoxLearnedVolumeDown
            //
            this.textBoxLearnedVolumeDown.Location = new System.Drawing.Point(110, 230);
            this.textBoxLearnedVolumeDown.Name = "textBoxLearnedVolumeDown";
            this.textBoxLearnedVolumeDown.ReadOnly = true;
            this.textBoxLearnedVolumeDown.Size = new System.Drawing.Size(230, 20);
            this.textBoxLearnedVolumeDown.TabIndex = 15;
            this.textBoxLearnedVolumeDown.Text = "(not learned yet)";
            //
            // buttonLearnVolumeDown
            //
            this.buttonLearnVolumeDown.Location = new System.Drawing.Point(350, 229);
            this.buttonLearnVolumeDown.Name = "buttonLearnVolumeDown";
            this.buttonLearnVolumeDown.Size = new System.Drawing.Size(90, 23);
            this.buttonLearnVolumeDown.TabIndex = 16;
            this.buttonLearnVolumeDown.Text = "Learn";
            this.buttonLearnVolumeDown.UseVisualStyleBackColor = true;
            this.buttonLearnVolumeDown.Click += new System.EventHandler(this.buttonLearnVolumeDown_Click);
            //
            // labelReceived
            //
            this.labelReceived.AutoSize = true;
            this.labelReceived.Location = new System.Drawing.Point(12, 266);
            this.labelReceived.Name = "labelReceived";
            this.labelReceived.Size = new System.Drawing.Size(132, 13);
            this.labelReceived.TabIndex = 17;
            this.labelReceived.Text = "MIDI Commands Received:";
            //
            // comboBoxReceived
            //
            this.comboBoxReceived.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxReceived.FormattingEnabled = true;
            this.comboBoxReceived.Location = new System.Drawing.Point(12, 284);
            this.comboBoxReceived.Name = "comboBoxReceived";
            this.comboBoxReceived.Size = new System.Drawing.Size(436, 21);
            this.comboBoxReceived.TabIndex = 18;
            //
            // labelInstructions
            //
            this.labelInstructions.Location = new System.Drawing.Point(12, 314);
            this.labelInstructions.Name = "labelInstructions";
            this.labelInstructions.Size = new System.Drawing.Size(436, 42);
            this.labelInstructions.TabIndex = 19;
            this.labelInstructions.Text = "Click 'Learn' next to a command, then press a button, key, or pedal on your MIDI controller - it'll show up above and be assigned automatically.";
            //
            // buttonOK
            //
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(290, 362);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 25);
            this.buttonOK.TabIndex = 20;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.Location = new System.Drawing.Point(373, 362);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.TabIndex = 21;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            //
            // FormLearnMidi
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 403);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelInstructions);
            this.Controls.Add(this.comboBoxReceived);
            this.Controls.Add(this.labelReceived);
            this.Controls.Add(this.buttonLearnVolumeDown);
            this.Controls.Add(this.textBoxLearnedVolumeDown);
            this.Controls.Add(this.labelVolumeDown);
            this.Controls.Add(this.buttonLearnVolumeUp);
            this.Controls.Add(this.textBoxLearnedVolumeUp);
            this.Controls.Add(this.labelVolumeUp);
            this.Controls.Add(this.buttonLearnTempoDown);
            this.Controls.Add(this.textBoxLearnedTempoDown);
            this.Controls.Add(this.labelTempoDown);
            this.Controls.Add(this.buttonLearnTempoUp);
            this.Controls.Add(this.textBoxLearnedTempoUp);
            this.Controls.Add(this.labelTempoUp);
            this.Controls.Add(this.buttonLearnPlayStop);
            this.Controls.Add(this.textBoxLearnedPlayStop);
            this.Controls.Add(this.labelPlayStop);
            this.Controls.Add(this.comboBoxInterface);
            this.Controls.Add(this.labelInterface);
            this.Controls.Add(this.labelPurpose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLearnMidi";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MIDI Learn - Play/Stop, Tempo, and Volume Commands";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLearnMidi_FormClosing);
            this.Load += new System.EventHandler(this.FormLearnMidi_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
