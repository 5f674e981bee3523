/*
 * Lets the user bind five player commands to MIDI messages from a chosen input interface, with the
 * public string properties carrying bindings into and out of the dialog. Load fills the interface
 * list and shows any bindings already present in the properties. A Learn click runs
 * ToggleLearning, which opens the selected device and records the target. Each Note On, Control
 * Change or Program Change is read on the receive thread, posted to the UI thread, listed, and
 * assigned to the target through AddReceivedCommand and AssignCommand. StopListening then disposes
 * the device and resets the buttons. learnDevice and activeLearnTarget are the shared state;
 * ToggleLearning sets them and StopListening clears them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Multimedia;

namespace MidiOrganize
{
    /// <summary>
    /// The user clicks "Learn" next to one of five commands (Play/Stop, Tempo Increase, Tempo
    /// Decrease, Volume Increase, Volume Decrease), presses the corresponding button,
    /// key, or pedal on their MIDI controller, and the first message received on that
    /// command is automatically assigned (going straight from "learn" to assigned) and the
    /// OK button enables as soon as at least one command is assigned - "Tempo" and
    /// "Volume" are each a pair of commands, e.g. two separate pedals/keys.
    /// </summary>
    public partial class FormLearnMidi : Form
    {
        /// <summary>
        /// Device opened for the Learn in progress, or null when idle. StopListening is the only
        /// place it is released and cleared.
        /// </summary>
        private InputDevice learnDevice;
        private string activeLearnTarget; // "PlayStop", "TempoUp", "TempoDown", "VolumeUp", "VolumeDown", or null if not learning.
        /// <summary>
        /// Keys of the form "EventType|Channel|Number" seen in the current Learn session.
        /// ToggleLearning clears the set each time a Learn starts.
        /// </summary>
        private HashSet<string> receivedKeys = new HashSet<string>();

        /// <summary>
        /// On load, this name is preselected if it is still among the listed interfaces.
        /// AssignCommand overwrites it with the interface in use when a command is learned.
        /// </summary>
        public string SelectedDeviceName { get; set; } = "";
        /// <summary>
        /// Each command is stored as three strings: event type ("NoteOn", "ControlChange",
        /// "ProgramChange"), the channel as the event reported it, and the note, controller or
        /// program number. An empty event type means the command is unassigned, and both Load and
        /// UpdateOkEnabled test for exactly that.
        /// </summary>
        public string PlayStopEventType { get; set; } = "";
        public string PlayStopChannel { get; set; } = "";
        public string PlayStopNumber { get; set; } = "";
        public string TempoUpEventType { get; set; } = "";
        public string TempoUpChannel { get; set; } = "";
        public string TempoUpNumber { get; set; } = "";
        public string TempoDownEventType { get; set; } = "";
        public string TempoDownChannel { get; set; } = "";
        public string TempoDownNumber { get; set; } = "";
        public string VolumeUpEventType { get; set; } = "";
        public string VolumeUpChannel { get; set; } = "";
        public string VolumeUpNumber { get; set; } = "";
        public string VolumeDownEventType { get; set; } = "";
        public string VolumeDownChannel { get; set; } = "";
        public string VolumeDownNumber { get; set; } = "";

        public FormLearnMidi()
        {
            InitializeComponent();
        }

        private void FormLearnMidi_Load(object sender, EventArgs e)
        {
            comboBoxInterface.Items.Clear();
            foreach (var device in InputDevice.GetAll())
                comboBoxInterface.Items.Add(device.Name);

            // With no interfaces, every Learn button is disabled, so ToggleLearning can never run
            // with an empty list.
            if (comboBoxInterface.Items.Count == 0)
            {
                labelInstructions.Text = "No MIDI input interfaces were found on this system. Connect a MIDI controller and reopen this dialog.";
                buttonLearnPlayStop.Enabled = false;
                buttonLearnTempoUp.Enabled = false;
                buttonLearnTempoDown.Enabled = false;
                buttonLearnVolumeUp.Enabled = false;
                buttonLearnVolumeDown.Enabled = false;
            }
            else if (!string.IsNullOrEmpty(SelectedDeviceName) && comboBoxInterface.Items.Contains(SelectedDeviceName))
            {
                comboBoxInterface.SelectedItem = SelectedDeviceName;
            }
            else
            {
                // The saved device name is missing or absent from the list, so the first interface
                // is chosen.
                comboBoxInterface.SelectedIndex = 0;
            }

            // Only assigned commands replace the "(not learned yet)" placeholder that the designer
            // sets.
            if (!string.IsNullOrEmpty(PlayStopEventType))
                textBoxLearnedPlayStop.Text = DescribeCommand(PlayStopEventType, PlayStopChannel, PlayStopNumber);
            if (!string.IsNullOrEmpty(TempoUpEventType))
                textBoxLearnedTempoUp.Text = DescribeCommand(TempoUpEventType, TempoUpChannel, TempoUpNumber);
            if (!string.IsNullOrEmpty(TempoDownEventType))
                textBoxLearnedTempoDown.Text = DescribeCommand(TempoDownEventType, TempoDownChannel, TempoDownNumber);
            if (!string.IsNullOrEmpty(VolumeUpEventType))
                textBoxLearnedVolumeUp.Text = DescribeCommand(VolumeUpEventType, VolumeUpChannel, VolumeUpNumber);
            if (!string.IsNullOrEmpty(VolumeDownEventType))
                textBoxLearnedVolumeDown.Text = DescribeCommand(VolumeDownEventType, VolumeDownChannel, VolumeDownNumber);

            UpdateOkEnabled();
        }

        /// <summary>
        /// Builds the text shown in the learned text boxes and in the received list. The number is
        /// shown as stored, and the channel is shifted up by one. Example: if Utility.nullCheckZero
        /// returns 9 for the channel, NoteOn with number "36" reads "Note On - Channel 10, Note
        /// 36".
        /// </summary>
        private string DescribeCommand(string eventType, string channel, string number)
        {
            int displayChannel = Utility.nullCheckZero(channel) + 1;
            switch (eventType)
            {
                case "NoteOn":
                    return "Note On - Channel " + displayChannel + ", Note " + number;
                case "ControlChange":
                    return "Control Change - Channel " + displayChannel + ", CC " + number;
                case "ProgramChange":
                    return "Program Change - Channel " + displayChannel + ", Program " + number;
                // An unknown or empty type gets the same placeholder as an unassigned command.
                default:
                    return "(not learned yet)";
            }
        }

        /// <summary>
        /// OK is enabled once any one of the five commands has an event type. Load calls this, and
        /// so does each assignment.
        /// </summary>
        private void UpdateOkEnabled()
        {
            buttonOK.Enabled = !string.IsNullOrEmpty(PlayStopEventType)
                || !string.IsNullOrEmpty(TempoUpEventType)
                || !string.IsNullOrEmpty(TempoDownEventType)
                || !string.IsNullOrEmpty(VolumeUpEventType)
                || !string.IsNullOrEmpty(VolumeDownEventType);
        }

        private void buttonLearnPlayStop_Click(object sender, EventArgs e)
        {
            ToggleLearning("PlayStop", buttonLearnPlayStop, "Play/Stop");
        }

        private void buttonLearnTempoUp_Click(object sender, EventArgs e)
        {
            ToggleLearning("TempoUp", buttonLearnTempoUp, "Tempo Increase");
        }

        private void buttonLearnTempoDown_Click(object sender, EventArgs e)
        {
            ToggleLearning("TempoDown", buttonLearnTempoDown, "Tempo Decrease");
        }

        private void buttonLearnVolumeUp_Click(object sender, EventArgs e)
        {
            ToggleLearning("VolumeUp", buttonLearnVolumeUp, "Volume Increase");
        }

        private void buttonLearnVolumeDown_Click(object sender, EventArgs e)
        {
            ToggleLearning("VolumeDown", buttonLearnVolumeDown, "Volume Decrease");
        }

        /// <summary>
        /// Clicking the button that is already listening cancels that Learn. While a Learn runs,
        /// the other Learn buttons are disabled, so a different target can only start from the idle
        /// state.
        /// </summary>
        private void ToggleLearning(string target, Button button, string friendlyName)
        {
            if (activeLearnTarget == target)
            {
                // Cancel without assigning anything.
                StopListening();
                return;
            }

            if (comboBoxInterface.SelectedItem == null)
            {
                MessageBox.Show("Select a MIDI interface first.");
                return;
            }

            // Stop any other command's "Learn" before starting this one's.
            StopListening();

            string deviceName = comboBoxInterface.SelectedItem.ToString();
            try
            {
                // The device is opened before activeLearnTarget is set. If opening fails, the
                // catch leaves the form idle with no target.
                learnDevice = InputDevice.GetByName(deviceName);
                learnDevice.EventReceived += LearnDevice_EventReceived;
                learnDevice.StartEventsListening();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open '" + deviceName + "':\n" + ex.Message);
                // If GetByName succeeded but StartEventsListening threw, StopListening detaches and
                // disposes the device; activeLearnTarget stays null so the UI remains idle.
                StopListening();
                return;
            }

            activeLearnTarget = target;
            // Clearing the seen keys and the visible list starts a fresh session, so a message
            // captured in an earlier Learn can be listed and assigned again.
            receivedKeys.Clear();
            comboBoxReceived.Items.Clear();
            // Locking the interface choice and the other Learn buttons keeps one device and one
            // target active until StopListening re-enables them.
            comboBoxInterface.Enabled = false;
            buttonLearnPlayStop.Enabled = target == "PlayStop";
            buttonLearnTempoUp.Enabled = target == "TempoUp";
            buttonLearnTempoDown.Enabled = target == "TempoDown";
            buttonLearnVolumeUp.Enabled = target == "VolumeUp";
            buttonLearnVolumeDown.Enabled = target == "VolumeDown";
            button.Text = "Stop Listening";
            labelInstructions.Text = "Listening for " + friendlyName + " - press a button, key, or pedal on your controller. The message will be shown above and assigned automatically as soon as it's received (or click '" + button.Text + "' again to cancel without assigning anything).";
        }

        private void LearnDevice_EventReceived(object sender, MidiEventReceivedEventArgs e)
        {
            // Capture the first concrete fields now (while still on the MIDI-receive thread),
            // then marshal to the UI thread to update controls.
            string eventType = null;
            string channel = null;
            string number = null;

            // A Note On with velocity 0 is treated as a note release in MIDI. It falls through to
            // the ignored branch, so letting go of a key cannot be learned as a command.
            if (e.Event is NoteOnEvent noteOn && noteOn.Velocity > 0)
            {
                eventType = "NoteOn";
                channel = noteOn.Channel.ToString();
                number = noteOn.NoteNumber.ToString();
            }
            else if (e.Event is ControlChangeEvent controlChange)
            {
                eventType = "ControlChange";
                channel = controlChange.Channel.ToString();
                number = controlChange.ControlNumber.ToString();
            }
            else if (e.Event is ProgramChangeEvent programChange)
            {
                eventType = "ProgramChange";
                channel = programChange.Channel.ToString();
                number = programChange.ProgramNumber.ToString();
            }
            else
            {
                return; // Note Off, pitch bend, clock, etc - not something a "button" normally produces.
            }

            // BeginInvoke posts the work without blocking the receive thread. The three locals
            // captured by the lambda are fixed before the post.
            if (InvokeRequired)
                BeginInvoke(new Action(() => AddReceivedCommand(eventType, channel, number)));
            else
                AddReceivedCommand(eventType, channel, number);
        }

        private void AddReceivedCommand(string eventType, string channel, string number)
        {
            // This check also drops events that were posted before AssignCommand stopped listening
            // and only run afterwards.
            if (activeLearnTarget == null) return; // A stray event after Learn was cancelled.
            // Example key for controller 64 on stored channel "0": "ControlChange|0|64".
            // HashSet.Add returns false for a key already seen, and such a message is neither
            // listed nor assigned.
            string key = eventType + "|" + channel + "|" + number;
            if (!receivedKeys.Add(key)) return;

            var command = new ReceivedMidiCommand
            {
                EventType = eventType,
                Channel = channel,
                Number = number,
                Description = DescribeCommand(eventType, channel, number)
            };
            comboBoxReceived.Items.Add(command);
            // Selecting the new entry makes the list show the message that is about to be
            // assigned.
            comboBoxReceived.SelectedItem = command;

            // Assigning straight away means the first new message ends the session, because
            // AssignCommand calls StopListening.
            AssignCommand(command);
        }

        /// <summary>
        /// Copies the three fields into the properties for the active target, updates that row's
        /// text box, and records the interface the command came from. A target string outside the
        /// five cases changes no property but still stops listening.
        /// </summary>
        private void AssignCommand(ReceivedMidiCommand command)
        {
            if (activeLearnTarget == null) return;

            if (comboBoxInterface.SelectedItem != null)
                SelectedDeviceName = comboBoxInterface.SelectedItem.ToString();

            switch (activeLearnTarget)
            {
                case "PlayStop":
                    PlayStopEventType = command.EventType;
                    PlayStopChannel = command.Channel;
                    PlayStopNumber = command.Number;
                    textBoxLearnedPlayStop.Text = command.Description;
                    break;
                case "TempoUp":
                    TempoUpEventType = command.EventType;
                    TempoUpChannel = command.Channel;
                    TempoUpNumber = command.Number;
                    textBoxLearnedTempoUp.Text = command.Description;
                    break;
                case "TempoDown":
                    TempoDownEventType = command.EventType;
                    TempoDownChannel = command.Channel;
                    TempoDownNumber = command.Number;
                    textBoxLearnedTempoDown.Text = command.Description;
                    break;
                case "VolumeUp":
                    VolumeUpEventType = command.EventType;
                    VolumeUpChannel = command.Channel;
                    VolumeUpNumber = command.Number;
                    textBoxLearnedVolumeUp.Text = command.Description;
                    break;
                case "VolumeDown":
                    VolumeDownEventType = command.EventType;
                    VolumeDownChannel = command.Channel;
                    VolumeDownNumber = command.Number;
                    textBoxLearnedVolumeDown.Text = command.Description;
                    break;
            }

            // Stopping before the OK update returns the buttons and the interface list to idle
            // before the dialog can be confirmed.
            StopListening();
            UpdateOkEnabled();
        }

        /// <summary>
        /// Callers are ToggleLearning, AssignCommand and FormClosing. When idle, the device block
        /// is skipped and only the UI reset runs.
        /// </summary>
        private void StopListening()
        {
            if (learnDevice != null)
            {
                // Each teardown step has its own try, so a throw in one still lets the rest run,
                // and learnDevice always ends up null.
                try { learnDevice.EventReceived -= LearnDevice_EventReceived; } catch { }
                try { learnDevice.StopEventsListening(); } catch { }
                try { learnDevice.Dispose(); } catch { }
                learnDevice = null;
            }
            activeLearnTarget = null;
            buttonLearnPlayStop.Text = "Learn";
            buttonLearnTempoUp.Text = "Learn";
            buttonLearnTempoDown.Text = "Learn";
            buttonLearnVolumeUp.Text = "Learn";
            buttonLearnVolumeDown.Text = "Learn";
            buttonLearnPlayStop.Enabled = true;
            buttonLearnTempoUp.Enabled = true;
            buttonLearnTempoDown.Enabled = true;
            buttonLearnVolumeUp.Enabled = true;
            buttonLearnVolumeDown.Enabled = true;
            comboBoxInterface.Enabled = true;
            labelInstructions.Text = "Click 'Learn' next to a command, then press a button, key, or pedal on your MIDI controller - it'll show up above and be assigned automatically.";
        }

        /// <summary>
        /// Learned bindings are written to the properties when they are assigned, not here. They
        /// stay on this instance whichever button closes the dialog.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Releases the device however the dialog closes: OK, Cancel, or the title bar.
        /// </summary>
        private void FormLearnMidi_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopListening();
        }

        /// <summary>
        /// Item type held by comboBoxReceived. ToString returns Description, so the list shows the
        /// readable text instead of the type name.
        /// </summary>
        private class ReceivedMidiCommand
        {
            public string EventType;
            public string Channel;
            public string Number;
            public string Description;
            public override string ToString() => Description;
        }
    }
}
