namespace MidiOrganize {
    partial class GrooveChainForm {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonAddTrack;
        private System.Windows.Forms.Button buttonAddRest;
        private System.Windows.Forms.Button buttonAddMatching;
        private System.Windows.Forms.Button buttonClearTemp;
        private System.Windows.Forms.Label labelChainFile;
        private System.Windows.Forms.DataGridView gridTracks;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnTrack;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnChannel;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnName;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnProgram;
        private System.Windows.Forms.Panel panelTimeline;
        private GrooveTimeline timeline;
        private System.Windows.Forms.Timer timerPlayhead;
        private System.Windows.Forms.ToolTip toolTipChain;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.buttonAddTrack = new System.Windows.Forms.Button();
            this.buttonAddRest = new System.Windows.Forms.Button();
            this.buttonAddMatching = new System.Windows.Forms.Button();
            this.buttonClearTemp = new System.Windows.Forms.Button();
            this.labelChainFile = new System.Windows.Forms.Label();
            this.gridTracks = new System.Windows.Forms.DataGridView();
            this.columnTrack = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnChannel = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnProgram = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.panelTimeline = new System.Windows.Forms.Panel();
            this.timeline = new GrooveTimeline();
            this.timerPlayhead = new System.Windows.Forms.Timer(this.components);
            this.toolTipChain = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridTracks)).BeginInit();
            this.panelTimeline.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonAddTrack
            // 
            this.buttonAddTrack.Location = new System.Drawing.Point(8, 8);
            this.buttonAddTrack.Name = "buttonAddTrack";
            this.buttonAddTrack.Size = new System.Drawing.Size(90, 26);
            this.buttonAddTrack.TabIndex = 0;
            this.buttonAddTrack.Text = "Add Track";
            this.buttonAddTrack.UseVisualStyleBackColor = true;
            this.buttonAddTrack.Click += new System.EventHandler(this.buttonAddTrack_Click);
            // 
            // buttonAddRest
            // 
            this.buttonAddRest.Location = new System.Drawing.Point(104, 8);
            this.buttonAddRest.Name = "buttonAddRest";
            this.buttonAddRest.Size = new System.Drawing.Size(90, 26);
            this.buttonAddRest.TabIndex = 1;
            this.buttonAddRest.Text = "Add Rest";
            this.toolTipChain.SetToolTip(this.buttonAddRest, "Add a one-bar rest after the selected block - drag its right edge to lengthen it");
            this.buttonAddRest.UseVisualStyleBackColor = true;
            this.buttonAddRest.Click += new System.EventHandler(this.buttonAddRest_Click);
            // 
            // buttonAddMatching
            // 
            this.buttonAddMatching.Location = new System.Drawing.Point(200, 8);
            this.buttonAddMatching.Name = "buttonAddMatching";
            this.buttonAddMatching.Size = new System.Drawing.Size(130, 26);
            this.buttonAddMatching.TabIndex = 2;
            this.buttonAddMatching.Text = "Add Matching Parts";
            this.toolTipChain.SetToolTip(this.buttonAddMatching, "Add the selected loop's partners from the other channel folders");
            this.buttonAddMatching.UseVisualStyleBackColor = true;
            this.buttonAddMatching.Click += new System.EventHandler(this.buttonAddMatching_Click);
            // 
            // buttonClearTemp
            // 
            this.buttonClearTemp.Location = new System.Drawing.Point(336, 8);
            this.buttonClearTemp.Name = "buttonClearTemp";
            this.buttonClearTemp.Size = new System.Drawing.Size(110, 26);
            this.buttonClearTemp.TabIndex = 3;
            this.buttonClearTemp.Text = "Clear Temp Files";
            this.toolTipChain.SetToolTip(this.buttonClearTemp, "Delete the groove chain files made so far");
            this.buttonClearTemp.UseVisualStyleBackColor = true;
            this.buttonClearTemp.Click += new System.EventHandler(this.buttonClearTemp_Click);
            // 
            // labelChainFile
            // 
            this.labelChainFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.labelChainFile.Location = new System.Drawing.Point(456, 14);
            this.labelChainFile.Name = "labelChainFile";
            this.labelChainFile.Size = new System.Drawing.Size(636, 16);
            this.labelChainFile.TabIndex = 4;
            this.labelChainFile.Text = "Click the ruler to build the chain and play it from that bar.";
            // 
            // gridTracks
            // 
            this.gridTracks.AllowUserToAddRows = false;
            this.gridTracks.AllowUserToDeleteRows = false;
            this.gridTracks.AllowUserToResizeRows = false;
            this.gridTracks.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.gridTracks.ColumnHeadersHeight = GrooveTimeline.RulerHeight;
            this.gridTracks.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gridTracks.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnTrack,
            this.columnChannel,
            this.columnName,
            this.columnProgram});
            this.gridTracks.Location = new System.Drawing.Point(8, 40);
            this.gridTracks.MultiSelect = false;
            this.gridTracks.Name = "gridTracks";
            this.gridTracks.RowHeadersVisible = false;
            this.gridTracks.RowTemplate.Height = GrooveTimeline.LaneHeight;
            this.gridTracks.Size = new System.Drawing.Size(392, 432);
            this.gridTracks.TabIndex = 5;
            this.gridTracks.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridTracks_CellValueChanged);
            this.gridTracks.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridTracks_CurrentCellDirtyStateChanged);
            // 
            // columnTrack
            // 
            this.columnTrack.HeaderText = "Track";
            this.columnTrack.Name = "columnTrack";
            this.columnTrack.ReadOnly = true;
            this.columnTrack.Width = 45;
            // 
            // columnChannel
            // 
            this.columnChannel.HeaderText = "Channel";
            this.columnChannel.Name = "columnChannel";
            this.columnChannel.Width = 60;
            // 
            // columnName
            // 
            this.columnName.HeaderText = "Name";
            this.columnName.Name = "columnName";
            this.columnName.Width = 120;
            // 
            // columnProgram
            // 
            this.columnProgram.HeaderText = "Program Changes";
            this.columnProgram.Name = "columnProgram";
            this.columnProgram.Width = 150;
            // 
            // panelTimeline
            // 
            this.panelTimeline.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelTimeline.AutoScroll = true;
            this.panelTimeline.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelTimeline.Controls.Add(this.timeline);
            this.panelTimeline.Location = new System.Drawing.Point(404, 40);
            this.panelTimeline.Name = "panelTimeline";
            this.panelTimeline.Size = new System.Drawing.Size(688, 432);
            this.panelTimeline.TabIndex = 6;
            // 
            // timeline
            // 
            this.timeline.Location = new System.Drawing.Point(0, 0);
            this.timeline.Name = "timeline";
            this.timeline.TabIndex = 0;
            // 
            // timerPlayhead
            // 
            this.timerPlayhead.Interval = 50;
            this.timerPlayhead.Tick += new System.EventHandler(this.timerPlayhead_Tick);
            // 
            // GrooveChainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1100, 480);
            this.Controls.Add(this.panelTimeline);
            this.Controls.Add(this.gridTracks);
            this.Controls.Add(this.labelChainFile);
            this.Controls.Add(this.buttonClearTemp);
            this.Controls.Add(this.buttonAddMatching);
            this.Controls.Add(this.buttonAddRest);
            this.Controls.Add(this.buttonAddTrack);
            this.Name = "GrooveChainForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MidiOrganize Groove Chain";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GrooveChainForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.gridTracks)).EndInit();
            this.panelTimeline.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
