/*
 * Loads a MIDI file and plays it on the first output device, sending the shared MixerState's
 * channel values before playback and passing every played event and note through it. Settings are
 * key=value lines, read in the constructor and written on close and after a learn dialog is
 * confirmed. A learned input device sends remote commands. Its handler runs on the device's
 * thread, so each command is queued onto the window thread with BeginInvoke. There it changes
 * play/stop, the tempo percent or the velocity scale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;
using Melanchall.DryWetMidi.Multimedia;

namespace MidiOrganize {
    // The main window: it owns the settings, the MIDI output, the player and the one
    // MidiMixerState that the player and the mixer share, and opens the other windows.
    public partial class FormMain : Form {
        /// <summary>
        /// Tempo changes by 5 points per command and never drops below this step, e.g. 10 down to
        /// 5, and 5 stays 5.
        /// </summary>
        private const int TempoStepPercent = 5;
        /// <summary>
        /// Velocity scale moves by 8 per command within 0-127, e.g. 127 down to 119.
        /// </summary>
        private const int VolumeStep = 8;
        private const string LearnKeyPrefix = "MidiLearn.";
        /// <summary>
        /// Each command is matched through three settings, e.g. MidiLearn.PlayStopEventType,
        /// MidiLearn.PlayStopChannel and MidiLearn.PlayStopNumber.
        /// </summary>
        private static readonly string[] RemoteCommands = { "PlayStop", "TempoUp", "TempoDown", "VolumeUp", "VolumeDown" };
        // The dialog's string properties, each stored under LearnKeyPrefix plus its name.
        private static readonly PropertyInfo[] LearnProperties = typeof(FormLearnMidi)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(p => p.PropertyType == typeof(string)).ToArray();

        public readonly MidiMixerState MixerState = new MidiMixerState();
        private readonly string settingsPath;
        private readonly Dictionary<string, string> settings;
        /// <summary>
        /// First() throws when no output device exists, so the window can't be built without one.
        /// </summary>
        private readonly OutputDevice output = OutputDevice.GetAll().First();
        private MidiFile midiFile;
        private string fileName = "";
        private Playback playback;
        /// <summary>
        /// Becomes the playback speed as tempoPercent / 100, e.g. 105 gives 1.05.
        /// </summary>
        private int tempoPercent = 100;
        // Read by the player's thread in the note callback.
        private volatile int velocityScale = 127;
        private FormMixer formMixer;
        private GrooveChainForm formGrooveChain;
        private InputDevice remoteDevice;

        public FormMain(string settingsFilePath) {
            InitializeComponent();
            settingsPath = settingsFilePath;
            // The loop channel rules read from this dictionary, so it must be loaded before them.
            settings = LoadSettings(settingsPath);
            LoopChannelRules.LoadFolderRules(settings);
            LoopChannelRules.LoadBookmarkRules(settings);
            UpdateStatus();
        }

        /// <summary>The playback under way, or null when stopped.</summary>
        public Playback Playback { get { return playback; } }

        /// <summary>
        /// Each line splits at its first '=', so a value may itself hold '='. A line with no '=',
        /// or one that starts with it, is skipped, and a later duplicate key wins. A missing file
        /// gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> LoadSettings(string path) {
            Dictionary<string, string> loaded = new Dictionary<string, string>();
            if (File.Exists(path)) {
                foreach (string line in File.ReadAllLines(path)) {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                        loaded[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
            return loaded;
        }

        private void SaveSettings() {
            // Folder rules are written into the dictionary first so they reach the file. The
            // directory is created because it may not exist before the first save.
            LoopChannelRules.SaveFolderRules(settings);
            Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
            File.WriteAllLines(settingsPath, settings.Select(kv => kv.Key + "=" + kv.Value));
        }

        private void FormMain_Load(object sender, EventArgs e) {
            // Listening starts once the window exists, since commands are handed to its thread.
            OpenRemoteDevice();
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e) {
            StopPlaying();
            CloseRemoteDevice();
            SaveSettings();
        }

        private void UpdateStatus() {
            labelStatus.Text = (fileName.Length > 0 ? fileName : "No file open") + "    Tempo " + tempoPercent + "%    Volume " + velocityScale;
        }

        private void SendControlChange(int channel, int controller, int value) {
            output.SendEvent(MidiMixerState.MakeCc(channel, controller, value));
        }

        /// <summary>Reads a MIDI file to play; false, after telling the user, when it can't be read.</summary>
        public bool LoadFile(string path) {
            // Playback is stopped even if the read then fails. In that case midiFile and fileName
            // keep the previous file, so Play still plays that one.
            StopPlaying();
            try {
                midiFile = MidiFile.Read(path);
            } catch (Exception ex) {
                MessageBox.Show(this, "Could not read '" + path + "':\n" + ex.Message);
                return false;
            }
            fileName = Path.GetFileName(path);
            // Runs only after a successful read.
            MixerState.ResetFileTrackedValues();
            UpdateStatus();
            return true;
        }

        public void PlayFile(string path, long fromTick) {
            if (LoadFile(path))
                StartPlaying(fromTick);
        }

        public void StartPlaying(long fromTick) {
            // Does nothing without a loaded file or while already playing, so a second start can't
            // stack playbacks.
            if (midiFile == null || playback != null)
                return;
            // What the mixer holds goes out first, so the file's own values don't sound meanwhile.
            for (int ch = 0 ; ch < MidiMixerState.Channels ; ch++) {
                // A channel with any override gets all four controllers. Otherwise only its volume
                // is sent, and only when MasterNeedsApplying is set.
                if (MixerState.HasAnyOverride(ch)) {
                    SendControlChange(ch, MidiMixerState.CcVolume, MixerState.EffectiveVolume(ch));
                    SendControlChange(ch, MidiMixerState.CcPan, MixerState.Pan[ch]);
                    SendControlChange(ch, MidiMixerState.CcReverb, MixerState.Reverb[ch]);
                    SendControlChange(ch, MidiMixerState.CcChorus, MixerState.Chorus[ch]);
                } else if (MixerState.MasterNeedsApplying)
                    SendControlChange(ch, MidiMixerState.CcVolume, MixerState.EffectiveVolume(ch));
            }
            Playback started = midiFile.GetPlayback(output);
            started.Speed = tempoPercent / 100.0;
            // Both callbacks run on the playback's thread. velocityScale is read there at each
            // note, so remote volume changes take effect mid-song.
            started.EventCallback = (midiEvent, rawTime, time) => MixerState.ProcessEvent(midiEvent);
            started.NoteCallback = (note, rawTime, length, time) => MixerState.ProcessNote(note, velocityScale);
            // Finished is raised off the window thread, so the stop is queued onto it. The
            // identity check keeps a late Finished from stopping a newer playback started after
            // Stop and Play.
            started.Finished += (s, e) => BeginInvoke(new Action(() => { if (playback == started) StopPlaying(); }));
            // Positioned in MIDI ticks before Start, so playback begins at fromTick rather than
            // jumping after it has begun.
            started.MoveToTime(new MidiTimeSpan(fromTick));
            playback = started;
            playback.Start();
            buttonPlay.Text = "Stop";
        }

        public void StopPlaying() {
            if (playback == null)
                return;
            // After disposal, All Sound Off and All Notes Off go to every channel so notes that
            // were sounding don't hang.
            playback.Dispose();
            playback = null;
            for (int ch = 0 ; ch < MidiMixerState.Channels ; ch++) {
                SendControlChange(ch, MidiMixerState.CcAllSoundOff, 0);
                SendControlChange(ch, MidiMixerState.CcAllNotesOff, 0);
            }
            buttonPlay.Text = "Play";
        }

        private void buttonOpen_Click(object sender, EventArgs e) {
            if (openFileDialogMidi.ShowDialog(this) == DialogResult.OK)
                LoadFile(openFileDialogMidi.FileName);
        }

        private void buttonPlay_Click(object sender, EventArgs e) {
            if (playback != null)
                StopPlaying();
            else
                StartPlaying(0);
        }

        private void buttonMixer_Click(object sender, EventArgs e) {
            // The mixer window is created once and reused, and is attached to the same MixerState
            // the player uses.
            if (formMixer == null) {
                formMixer = new FormMixer { Owner = this };
                formMixer.Attach(MixerState, SendControlChange);
            }
            formMixer.Show();
        }

        private void buttonGrooveChain_Click(object sender, EventArgs e) {
            if (formGrooveChain == null)
                formGrooveChain = new GrooveChainForm(this) { Owner = this };
            formGrooveChain.Show();
        }

        private void buttonLearn_Click(object sender, EventArgs e) {
            // The dialog opens the device itself, so the remote commands let go of it meanwhile.
            CloseRemoteDevice();
            using (FormLearnMidi form = new FormLearnMidi()) {
                // Every string property of the dialog is filled from its setting. They are copied
                // back only on OK, and then saved at once.
                foreach (PropertyInfo property in LearnProperties)
                    property.SetValue(form, Utility.getSetting(settings, LearnKeyPrefix + property.Name, ""));
                if (form.ShowDialog(this) == DialogResult.OK) {
                    foreach (PropertyInfo property in LearnProperties)
                        settings[LearnKeyPrefix + property.Name] = (string)property.GetValue(form);
                    SaveSettings();
                }
            }
            // Reopened after the dialog, so a newly chosen device is picked up here.
            OpenRemoteDevice();
        }

        private void OpenRemoteDevice() {
            // With no device chosen, no remote commands are listened for.
            string deviceName = Utility.getSetting(settings, LearnKeyPrefix + "SelectedDeviceName", "");
            if (deviceName.Length == 0)
                return;
            try {
                remoteDevice = InputDevice.GetByName(deviceName);
                remoteDevice.EventReceived += RemoteDevice_EventReceived;
                remoteDevice.StartEventsListening();
            } catch (Exception) {
                // The device is not there now; the commands work again once it is and the program restarts.
                remoteDevice = null;
            }
        }

        private void CloseRemoteDevice() {
            if (remoteDevice == null)
                return;
            remoteDevice.EventReceived -= RemoteDevice_EventReceived;
            remoteDevice.Dispose();
            remoteDevice = null;
        }

        // Runs on the device's thread. The message is described as FormLearnMidi stores a command:
        // its type, its zero-based channel and its number.
        private void RemoteDevice_EventReceived(object sender, MidiEventReceivedEventArgs e) {
            string key = null;
            // A note-on with velocity 0 is skipped, since it acts as a note-off. A key looks like
            // "NoteOn|0|60": type, zero-based channel, number.
            if (e.Event is NoteOnEvent noteOn && noteOn.Velocity > 0)
                key = "NoteOn|" + noteOn.Channel + "|" + noteOn.NoteNumber;
            else if (e.Event is ControlChangeEvent controlChange)
                key = "ControlChange|" + controlChange.Channel + "|" + controlChange.ControlNumber;
            else if (e.Event is ProgramChangeEvent programChange)
                key = "ProgramChange|" + programChange.Channel + "|" + programChange.ProgramNumber;
            if (key != null)
                BeginInvoke(new Action(() => RunRemoteCommand(key)));
        }

        /// <summary>
        /// Every command whose stored type, channel and number build the same key runs, so two
        /// commands learned on one control both fire. A command with no stored type is skipped.
        /// </summary>
        private void RunRemoteCommand(string key) {
            foreach (string command in RemoteCommands) {
                string eventType = Utility.getSetting(settings, LearnKeyPrefix + command + "EventType", "");
                if (eventType.Length == 0 || key != eventType + "|" + Utility.getSetting(settings, LearnKeyPrefix + command + "Channel", "")
                        + "|" + Utility.getSetting(settings, LearnKeyPrefix + command + "Number", ""))
                    continue;
                switch (command) {
                    case "PlayStop":
                        buttonPlay_Click(this, EventArgs.Empty);
                        break;
                    case "TempoUp":
                    case "TempoDown":
                        // Floors at TempoStepPercent. A running playback gets the new speed at
                        // once, and the next StartPlaying uses it too.
                        tempoPercent = Math.Max(TempoStepPercent, tempoPercent + (command == "TempoUp" ? TempoStepPercent : -TempoStepPercent));
                        if (playback != null)
                            playback.Speed = tempoPercent / 100.0;
                        break;
                    default:
                        // The default case serves VolumeUp and VolumeDown. The result is clamped,
                        // e.g. 123 + 8 = 131 gives 127.
                        velocityScale = MidiMixerState.Clamp(velocityScale + (command == "VolumeUp" ? VolumeStep : -VolumeStep), 0, 127);
                        break;
                }
            }
            // Runs even when no command matched.
            UpdateStatus();
        }
    }
}
