/*
 * Checks the mixer state that rewrites events on their way out. A file's volume controller is
 * recorded, then replaced by an override scaled by the master level, and restored on release.
 * Other controllers and program changes pass through as the very same object, and programs are
 * recorded. Notes are dropped by mute or solo, transposed except on the drum channel, and scaled
 * in velocity.
 */
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Multimedia;
using Xunit;

namespace MidiOrganize.Tests
{
    public class MidiMixerStateTests
    {
        static NotePlaybackData Note(int channel, int note, int velocity = 100)
        {
            // The release velocity is always 0 here, since only note number, velocity and channel
            // matter to these checks.
            return new NotePlaybackData((SevenBitNumber)(byte)note, (SevenBitNumber)(byte)velocity, (SevenBitNumber)0, (FourBitNumber)(byte)channel);
        }

        [Fact]
        public void FileVolumeGivesWayToAnOverrideAndComesBackOnRelease()
        {
            var state = new MidiMixerState();
            // With no override, the file's volume value passes through on its own channel.
            var sent = (ControlChangeEvent)state.ProcessEvent(TestMidi.Cc(2, 7, 90));
            Assert.Equal(90, (byte)sent.ControlValue);
            Assert.Equal(2, (byte)sent.Channel);

            state.Volume[2] = 50;
            state.VolumeOverride[2] = true;
            state.MasterLevel = 64;
            sent = (ControlChangeEvent)state.ProcessEvent(TestMidi.Cc(2, 7, 110));
            // The override, scaled by the master level: 50 x 64 / 127 = 25.2.
            Assert.Equal(25, (byte)sent.ControlValue);

            state.ReleaseChannel(2);
            // Release brings back the last value the file sent, 110, not the override of 50.
            Assert.Equal(110, state.Volume[2]);
            Assert.False(state.HasAnyOverride(2));
        }

        [Fact]
        public void OtherControllersPassUnchangedAndProgramsAreRecorded()
        {
            var state = new MidiMixerState();
            var sustain = TestMidi.Cc(0, 64, 127);
            Assert.Same(sustain, state.ProcessEvent(sustain));
            var program = TestMidi.Program(4, 33);
            Assert.Same(program, state.ProcessEvent(program));
            Assert.Equal(33, state.Program[4]);
        }

        [Fact]
        public void MuteAndSoloSilenceNotesButTheChannelCountsAsUsed()
        {
            var state = new MidiMixerState();
            state.Mute[1] = true;
            Assert.Null(state.ProcessNote(Note(1, 60), 127));
            // A muted note is dropped, yet the channel is still marked as used.
            Assert.True(state.ChannelUsed[1]);

            state.Solo[3] = true;
            // A solo on channel index 3 silences every channel without a solo.
            Assert.Null(state.ProcessNote(Note(0, 60), 127));
            Assert.NotNull(state.ProcessNote(Note(3, 60), 127));
            // Mute beats solo.
            state.Mute[3] = true;
            Assert.Null(state.ProcessNote(Note(3, 60), 127));
        }

        [Fact]
        public void KeyShiftSparesDrumsAndVelocityScalesDownToOne()
        {
            var state = new MidiMixerState { MasterKeyShift = 2 };
            Assert.Equal(62, (byte)state.ProcessNote(Note(0, 60), 127).NoteNumber);
            Assert.Equal(36, (byte)state.ProcessNote(Note(MidiMixerState.DrumChannelIndex, 36), 127).NoteNumber);
            // A shift of 2 would take note 127 to 129, outside the MIDI range, so the note is
            // dropped.
            Assert.Null(state.ProcessNote(Note(0, 127), 127));

            // Velocity 100 scaled by 64 of 127 is 50.4, which becomes 50.
            Assert.Equal(50, (byte)state.ProcessNote(Note(0, 60, 100), 64).Velocity);
            // Scaling by 0 would give 0, which MIDI reads as a note off, so the velocity is held
            // at 1. The last sent velocity is recorded for that channel.
            Assert.Equal(1, (byte)state.ProcessNote(Note(0, 60, 100), 0).Velocity);
            Assert.Equal(1, state.LastNoteVelocity[0]);
        }
    }
}
