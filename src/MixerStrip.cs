/*
 * Shows one MIDI channel as a panel of controls and keeps them in step with a MidiMixerState
 * object passed in from outside, touching only this strip's index in its arrays. The constructor
 * builds the controls and then pulls the state into them. When the user moves the fader or a knob,
 * the value is written into the state, the matching override flag is set, a control change goes
 * out through the SendControlChange callback if one is assigned, and the strip redraws. Mute and
 * solo only flip their flags and raise MuteSoloChanged. Their button colours, and the activity
 * light, change only on a later RefreshFromState call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MidiOrganize
{
    // One mixer channel: a knob each for reverb (CC91), chorus (CC93) and pan
    // (CC10), mute/solo, a volume fader (CC7), a channel-number label, a
    // live-instrument label and an activity light.
    // Moving a knob or the fader takes that value away from the MIDI file until
    // the channel is given back, and sends the change to the sound module immediately.
    public class MixerStrip : Panel
    {
        /// <summary>
        /// Child controls are laid out against StripWidth - 2, so changing this width re-centres
        /// every control computed from it.
        /// </summary>
        public const int StripWidth = 68;
        public const int StripHeight = 440;

        private static readonly Color StripBack = Color.FromArgb(48, 48, 52);
        private static readonly Color TextColor = Color.FromArgb(225, 225, 225);
        private static readonly Color DimText = Color.FromArgb(140, 140, 140);
        /// <summary>
        /// Used for the volume label while the volume is overridden; the knobs receive the override
        /// flag themselves instead.
        /// </summary>
        private static readonly Color OverrideColor = Color.FromArgb(255, 160, 40);

        /// <summary>
        /// Zero-based index into every per-channel array of the state. Labels, tooltips and the
        /// menu show it as channel + 1.
        /// </summary>
        private readonly int channel;
        /// <summary>
        /// The same object is handed in from outside, so whatever this strip writes is visible to
        /// any other code holding it.
        /// </summary>
        private MidiMixerState state;

        private Label labelChannel;
        private Label labelInstrument;
        private Panel panelActivity;
        private Label labelReverb;
        private MixerKnob knobReverb;
        private Label labelChorus;
        private MixerKnob knobChorus;
        private Label labelPan;
        private MixerKnob knobPan;
        private Button buttonMute;
        private Button buttonSolo;
        private TrackBar trackBarVolume;
        private Label labelVolume;
        private ToolTip toolTip;

        /// <summary>
        /// Arguments are channel, controller number and value. It may be null, and every caller
        /// checks, so nothing reaches the sound module until it is assigned.
        /// </summary>
        public Action<int, int, int> SendControlChange;
        /// <summary>
        /// Raised after the mute or solo flag has been flipped; the strip does not repaint its own
        /// buttons in response.
        /// </summary>
        public event EventHandler MuteSoloChanged;

        public MixerStrip(int channelIndex, MidiMixerState mixerState, ToolTip sharedToolTip)
        {
            channel = channelIndex;
            state = mixerState;
            toolTip = sharedToolTip;

            Size = new Size(StripWidth, StripHeight);
            BackColor = StripBack;
            BorderStyle = BorderStyle.FixedSingle;
            Margin = new Padding(2);

            BuildControls();
            // force makes sure the fader is set even when its initial value already equals the
            // stored volume.
            RefreshFromState(true);
        }

        public int ChannelIndex { get { return channel; } }

        private void BuildControls()
        {
            int width = StripWidth - 2;

            labelChannel = new Label
            {
                Text = (channel + 1).ToString(),
                Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold),
                ForeColor = TextColor,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(0, 3),
                Size = new Size(width, 18)
            };

            labelInstrument = new Label
            {
                Font = new Font("Microsoft Sans Serif", 7f),
                ForeColor = DimText,
                TextAlign = ContentAlignment.TopCenter,
                Location = new Point(1, 22),
                Size = new Size(width - 2, 26)
            };

            // Centred light: with width 66, x = (66 - 24) / 2 = 21.
            panelActivity = new Panel
            {
                Location = new Point((width - 24) / 2, 50),
                Size = new Size(24, 6),
                BackColor = Color.FromArgb(30, 30, 30)
            };

            // Each knob sits 14 pixels below its caption label, which RefreshFromState fills with
            // "Rev", "Cho" or "Pan" and the value.
            labelReverb = MakeKnobLabel(62);
            knobReverb = MakeKnob(76, MidiMixerState.DefaultReverb, false);
            knobReverb.UserChanged += new EventHandler(KnobReverb_UserChanged);

            labelChorus = MakeKnobLabel(110);
            knobChorus = MakeKnob(124, MidiMixerState.DefaultChorus, false);
            knobChorus.UserChanged += new EventHandler(KnobChorus_UserChanged);

            labelPan = MakeKnobLabel(158);
            // Pan is the only bipolar knob, and its default comes from MidiMixerState.DefaultPan.
            knobPan = MakeKnob(172, MidiMixerState.DefaultPan, true);
            knobPan.UserChanged += new EventHandler(KnobPan_UserChanged);

            buttonMute = MakeToggle("M", 5, 210);
            buttonMute.Click += new EventHandler(ButtonMute_Click);

            // Mirrors the mute button: x = 66 - 5 - 26 = 35, leaving 5 pixels at the right edge as
            // mute leaves at the left.
            buttonSolo = MakeToggle("S", width - 5 - 26, 210);
            buttonSolo.Click += new EventHandler(ButtonSolo_Click);

            // The 0..127 range matches a 7-bit controller value. AutoSize is off so the fixed
            // 170-pixel height is kept.
            trackBarVolume = new TrackBar
            {
                Orientation = Orientation.Vertical,
                Minimum = 0,
                Maximum = 127,
                TickFrequency = 16,
                SmallChange = 1,
                LargeChange = 8,
                TickStyle = TickStyle.Both,
                AutoSize = false,
                Location = new Point((width - 45) / 2, 240),
                Size = new Size(45, 170),
                BackColor = StripBack
            };
            // Scroll is raised by user input rather than by setting Value in code, so
            // RefreshFromState writing the fader does not loop back into this handler.
            trackBarVolume.Scroll += new EventHandler(TrackBarVolume_Scroll);

            labelVolume = new Label
            {
                Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold),
                ForeColor = TextColor,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(0, 413),
                Size = new Size(width, 18)
            };

            Controls.AddRange(new Control[]
            {
                labelChannel, labelInstrument, panelActivity,
                labelReverb, knobReverb,
                labelChorus, knobChorus,
                labelPan, knobPan,
                buttonMute, buttonSolo,
                trackBarVolume, labelVolume
            });

            toolTip.SetToolTip(knobReverb, "Reverb send (CC 91) - drag up/down, double-click for default");
            toolTip.SetToolTip(knobChorus, "Chorus send (CC 93) - drag up/down, double-click for default");
            toolTip.SetToolTip(knobPan, "Pan (CC 10) - drag up/down, double-click to centre");
            toolTip.SetToolTip(buttonMute, "Mute channel " + (channel + 1));
            toolTip.SetToolTip(buttonSolo, "Solo channel " + (channel + 1));
            toolTip.SetToolTip(trackBarVolume, "Channel volume (CC 7)");
            toolTip.SetToolTip(panelActivity, "Lights when channel " + (channel + 1) + " plays a note");

            // Right-click the strip or its labels to hand the channel back to the file.
            ContextMenuStrip menu = new ContextMenuStrip();
            // The same menu is attached to the strip and its three text labels; the knobs, buttons
            // and fader are not given it here.
            ToolStripMenuItem itemRelease = new ToolStripMenuItem("Give channel " + (channel + 1) + " back to the MIDI file");
            itemRelease.Click += new EventHandler(Release_Click);
            menu.Items.Add(itemRelease);
            ContextMenuStrip = menu;
            labelChannel.ContextMenuStrip = menu;
            labelInstrument.ContextMenuStrip = menu;
            labelVolume.ContextMenuStrip = menu;
        }

        private Label MakeKnobLabel(int y)
        {
            return new Label
            {
                Font = new Font("Microsoft Sans Serif", 7f),
                ForeColor = TextColor,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(0, y),
                Size = new Size(StripWidth - 2, 13)
            };
        }

        /// <summary>
        /// Value starts at the default so a fresh knob shows the default before the state is
        /// applied. x = (66 - 32) / 2 = 17 centres a 32-pixel knob.
        /// </summary>
        private MixerKnob MakeKnob(int y, int defaultValue, bool bipolar)
        {
            return new MixerKnob
            {
                Minimum = 0,
                Maximum = 127,
                DefaultValue = defaultValue,
                Value = defaultValue,
                Bipolar = bipolar,
                Location = new Point((StripWidth - 2 - 32) / 2, y),
                Size = new Size(32, 32),
                BackColor = StripBack
            };
        }

        /// <summary>
        /// TabStop is off, so keyboard tabbing skips the mute and solo buttons.
        /// </summary>
        private Button MakeToggle(string text, int x, int y)
        {
            Button button = new Button
            {
                Text = text,
                Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                ForeColor = TextColor,
                BackColor = Color.FromArgb(70, 70, 75),
                Location = new Point(x, y),
                Size = new Size(26, 22),
                TabStop = false
            };
            button.FlatAppearance.BorderColor = Color.FromArgb(25, 25, 25);
            return button;
        }

        /// <summary>
        /// The raw fader value is stored, but the module receives state.EffectiveVolume(channel),
        /// which comes from the state rather than from the fader.
        /// </summary>
        private void TrackBarVolume_Scroll(object sender, EventArgs e)
        {
            state.Volume[channel] = trackBarVolume.Value;
            state.VolumeOverride[channel] = true;
            if (SendControlChange != null)
                SendControlChange(channel, MidiMixerState.CcVolume, state.EffectiveVolume(channel));
            RefreshFromState(false);
        }

        /// <summary>
        /// Unlike volume, the knob handlers send the knob's own value straight to the module.
        /// </summary>
        private void KnobReverb_UserChanged(object sender, EventArgs e)
        {
            state.Reverb[channel] = knobReverb.Value;
            state.ReverbOverride[channel] = true;
            if (SendControlChange != null) SendControlChange(channel, MidiMixerState.CcReverb, knobReverb.Value);
            RefreshFromState(false);
        }

        private void KnobChorus_UserChanged(object sender, EventArgs e)
        {
            state.Chorus[channel] = knobChorus.Value;
            state.ChorusOverride[channel] = true;
            if (SendControlChange != null) SendControlChange(channel, MidiMixerState.CcChorus, knobChorus.Value);
            RefreshFromState(false);
        }

        private void KnobPan_UserChanged(object sender, EventArgs e)
        {
            state.Pan[channel] = knobPan.Value;
            state.PanOverride[channel] = true;
            if (SendControlChange != null) SendControlChange(channel, MidiMixerState.CcPan, knobPan.Value);
            RefreshFromState(false);
        }

        /// <summary>
        /// No control change is sent and no redraw happens here; both are left to whoever handles
        /// MuteSoloChanged.
        /// </summary>
        private void ButtonMute_Click(object sender, EventArgs e)
        {
            state.Mute[channel] = !state.Mute[channel];
            if (MuteSoloChanged != null) MuteSoloChanged(this, EventArgs.Empty);
        }

        private void ButtonSolo_Click(object sender, EventArgs e)
        {
            state.Solo[channel] = !state.Solo[channel];
            if (MuteSoloChanged != null) MuteSoloChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The order matters: the state is released first, then its values are sent, then the
        /// redraw is forced so the fader is written too.
        /// </summary>
        private void Release_Click(object sender, EventArgs e)
        {
            state.ReleaseChannel(channel);
            SendCurrentValues();
            RefreshFromState(true);
        }

        // Send this strip's current values to the sound module.
        public void SendCurrentValues()
        {
            // Volume, pan, reverb and chorus are sent in that order, with volume taken through
            // EffectiveVolume as in the fader handler.
            if (SendControlChange == null) return;
            SendControlChange(channel, MidiMixerState.CcVolume, state.EffectiveVolume(channel));
            SendControlChange(channel, MidiMixerState.CcPan, state.Pan[channel]);
            SendControlChange(channel, MidiMixerState.CcReverb, state.Reverb[channel]);
            SendControlChange(channel, MidiMixerState.CcChorus, state.Chorus[channel]);
        }

        // Redraws the strip from the shared state. 'force' pushes the volume
        // to the fader even if the fader already shows it.
        public void RefreshFromState(bool force)
        {
            int volume = state.Volume[channel];
            if (force || trackBarVolume.Value != volume)
                trackBarVolume.Value = MidiMixerState.Clamp(volume, 0, 127);
            labelVolume.Text = volume.ToString();
            labelVolume.ForeColor = state.VolumeOverride[channel] ? OverrideColor : TextColor;

            // Knob values and override flags are reassigned on every call, whether or not they
            // changed.
            knobReverb.Value = state.Reverb[channel];
            knobReverb.Overridden = state.ReverbOverride[channel];
            labelReverb.Text = "Rev " + state.Reverb[channel];

            knobChorus.Value = state.Chorus[channel];
            knobChorus.Overridden = state.ChorusOverride[channel];
            labelChorus.Text = "Cho " + state.Chorus[channel];

            knobPan.Value = state.Pan[channel];
            knobPan.Overridden = state.PanOverride[channel];
            labelPan.Text = "Pan " + PanText(state.Pan[channel]);

            // The text is compared first so the label is only reassigned when the description
            // actually changes.
            string instrument = GmInstrumentNames.Describe(channel, state.Program[channel], state.ChannelUsed[channel]);
            if (labelInstrument.Text != instrument) labelInstrument.Text = instrument;

            bool mute = state.Mute[channel];
            bool solo = state.Solo[channel];
            // Active mute shows red; active solo shows yellow with black text for contrast, and
            // inactive buttons return to the default grey.
            buttonMute.BackColor = mute ? Color.FromArgb(200, 40, 40) : Color.FromArgb(70, 70, 75);
            buttonSolo.BackColor = solo ? Color.FromArgb(230, 190, 30) : Color.FromArgb(70, 70, 75);
            buttonSolo.ForeColor = solo ? Color.Black : TextColor;

            // An inaudible channel dims its number; the instrument label is dimmed separately, by
            // ChannelUsed.
            bool audible = state.IsAudible(channel);
            labelChannel.ForeColor = audible ? TextColor : DimText;
            labelInstrument.ForeColor = state.ChannelUsed[channel] ? TextColor : DimText;

            // Activity lights up briefly after the channel plays a note.
            Color lightColour;
            // Subtracting tick counts in int arithmetic still gives the right gap when
            // Environment.TickCount wraps. A LastNoteTick of 0 means no note has been recorded.
            int sinceNote = Environment.TickCount - state.LastNoteTick[channel];
            // The light stays lit for under 150 ms after a note. A negative gap, a tick later than
            // now, falls through to the idle colour.
            if (state.LastNoteTick[channel] != 0 && sinceNote >= 0 && sinceNote < 150)
            {
                int velocity = MidiMixerState.Clamp(state.LastNoteVelocity[channel], 1, 127);
                // Brightness follows velocity: 127 gives 120 + 135 = 255, 64 gives 120 + 8640 /
                // 127 = 188, and 1 gives 121. The clamp keeps a velocity of 0 from going below
                // 121.
                int green = 120 + (135 * velocity) / 127;
                lightColour = Color.FromArgb(40, green, 40);
            }
            else
            {
                // Idle colours: dark green for a used, audible channel, dark red for a used one
                // that is silenced, near-black for an unused one.
                if (state.ChannelUsed[channel])
                    lightColour = audible ? Color.FromArgb(25, 75, 25) : Color.FromArgb(70, 30, 30);
                else
                    lightColour = Color.FromArgb(30, 30, 30);
            }
            // Only assigned on change, which avoids a repaint on every refresh while the colour
            // stays the same.
            if (panelActivity.BackColor != lightColour)
                panelActivity.BackColor = lightColour;
        }

        /// <summary>
        /// 64 is centre. For example, 0 gives "L64", 40 gives "L24" and 127 gives "R63", so the
        /// right side reaches one step less than the left.
        /// </summary>
        private static string PanText(int pan)
        {
            if (pan == 64) return "C";
            if (pan < 64) return "L" + (64 - pan);
            return "R" + (pan - 64);
        }
    }
}
