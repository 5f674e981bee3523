using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MidiOrganize {
    // The mixer window: one strip per MIDI channel plus a master level and key shift.
    // It is attached to a shared MidiMixerState and sends control changes through a callback.
    public partial class FormMixer : Form {
        private const int ChannelCount = 16;
        private const int ControllerVolume = 7;
        private const int ControllerAllSoundOff = 120;
        private const int ControllerAllNotesOff = 123;

        private MidiMixerState state;
        private readonly List<MixerStrip> strips = new List<MixerStrip>();
        private System.Windows.Forms.Timer refreshTimer;
        private bool suppressKeyShiftEvent = false;
        public Action<int, int, int> SendControlChange;

        public FormMixer() {
            InitializeComponent();
        }

        public void Attach(MidiMixerState mixerState, Action<int, int, int> sendControlChange) {
            state = mixerState;
            SendControlChange = sendControlChange;
            // The strips and the timer are built once; a later Attach only swaps the callback.
            if (strips.Count == 0)
                BuildStrips();
        }

        private void BuildStrips() {
            flowLayoutStrips.SuspendLayout();
            for (int ch = 0 ; ch < ChannelCount ; ch++) {
                MixerStrip strip = new MixerStrip(ch, state, toolTipMixer);
                // Go through the form's field on each call rather than capturing the callback, so
                // a later Attach also reaches the strips.
                strip.SendControlChange = (c, cc, v) => { SendControlChange?.Invoke(c, cc, v); };
                strip.MuteSoloChanged += Strip_MuteSoloChanged;
                strips.Add(strip);
                flowLayoutStrips.Controls.Add(strip);
            }
            flowLayoutStrips.ResumeLayout();

            // The timer exists only after Attach, so VisibleChanged does nothing until the form is
            // attached.
            refreshTimer = new System.Windows.Forms.Timer();
            refreshTimer.Interval = 80;
            refreshTimer.Tick += RefreshTimer_Tick;
        }

        private void FormMixer_Load(object sender, EventArgs e) {
            RefreshAll(true);
        }

        private void FormMixer_VisibleChanged(object sender, EventArgs e) {
            // VisibleChanged can fire before Attach has built the strips and the timer.
            if (refreshTimer == null)
                return;
            if (Visible) {
                // Force a full refresh on show, because the state may have changed while the
                // window was hidden.
                RefreshAll(true);
                refreshTimer.Start();
            } else
                refreshTimer.Stop();
        }

        private void FormMixer_FormClosing(object sender, FormClosingEventArgs e) {
            // Only a user close is turned into a hide; shutdown and owner closes still dispose the
            // form.
            if (e.CloseReason == CloseReason.UserClosing) {
                // Keep the mixer (and its state) alive - just hide it.
                e.Cancel = true;
                Hide();
            }
        }

        private void RefreshTimer_Tick(object sender, EventArgs e) {
            RefreshAll(false);
        }

        private void RefreshAll(bool force) {
            if (state == null)
                return;
            foreach (MixerStrip strip in strips)
                strip.RefreshFromState(force);
            // Skip the write when the value already matches, so the 80 ms timer does not reset a
            // slider the user is dragging.
            if (force || trackBarMaster.Value != state.MasterLevel)
                trackBarMaster.Value = state.MasterLevel;
            labelMasterValue.Text = state.MasterLevel.ToString();
            // Only write the box when it differs, and mute the ValueChanged handler meanwhile, so
            // a refresh never writes the shown value back into the state.
            if ((int)numericUpDownKeyShift.Value != state.MasterKeyShift) {
                suppressKeyShiftEvent = true;
                numericUpDownKeyShift.Value = state.MasterKeyShift;
                suppressKeyShiftEvent = false;
            }
        }

        // Solo/mute on any strip can make a channel inaudible, so stop the notes
        // still sounding on every channel that is no longer audible.
        private void Strip_MuteSoloChanged(object sender, EventArgs e) {
            for (int ch = 0 ; ch < ChannelCount ; ch++)
                if (!state.IsAudible(ch))
                    SilenceChannel(ch);
            // Refresh after silencing so every strip shows the new mute/solo state at once, not on
            // the next tick.
            RefreshAll(false);
        }

        private void SilenceChannel(int ch) {
            // All Sound Off first, as in buttonAllNotesOff_Click, so sustained notes stop too.
            SendControlChange?.Invoke(ch, ControllerAllSoundOff, 0);
            SendControlChange?.Invoke(ch, ControllerAllNotesOff, 0);
        }

        private void trackBarMaster_Scroll(object sender, EventArgs e) {
            if (state == null)
                return;
            state.MasterLevel = trackBarMaster.Value;
            labelMasterValue.Text = state.MasterLevel.ToString();
            // Re-send every channel's volume scaled by the new master level.
            for (int ch = 0 ; ch < ChannelCount ; ch++)
                SendControlChange?.Invoke(ch, ControllerVolume, state.EffectiveVolume(ch));
        }

        private void numericUpDownKeyShift_ValueChanged(object sender, EventArgs e) {
            if (suppressKeyShiftEvent || state == null)
                return;
            state.MasterKeyShift = (int)numericUpDownKeyShift.Value;
        }

        private void buttonAllNotesOff_Click(object sender, EventArgs e) {
            for (int ch = 0 ; ch < ChannelCount ; ch++) {
                // Send All Sound Off before All Notes Off on each channel, so held or sustained
                // notes stop too.
                SendControlChange?.Invoke(ch, ControllerAllSoundOff, 0);
                SendControlChange?.Invoke(ch, ControllerAllNotesOff, 0);
            }
        }

        private void buttonReset_Click(object sender, EventArgs e) {
            if (state == null)
                return;
            state.ResetAll();
            // ResetAll only changes the state; each strip then resends its values so the output
            // device matches the file again.
            foreach (MixerStrip strip in strips)
                strip.SendCurrentValues();
            RefreshAll(true);
        }
    }
}
