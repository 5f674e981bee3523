using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Melanchall.DryWetMidi.Core;
using Xunit;

namespace MidiOrganize.Tests
{
    /// <summary>The main window as the program starts it, with the stand-in output captured.</summary>
    public class FormMainTests : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();
        readonly string folder = TestMidi.NewFolder();
        readonly string input;

        public FormMainTests()
        {
            // Synchronized because the playback thread writes through the output device to the
            // console while the test thread reads it.
            Console.SetOut(TextWriter.Synchronized(output));
            input = Path.Combine(folder, "in.txt");
            File.WriteAllText(input, "");
            Environment.SetEnvironmentVariable("MIDI_IN_STANDIN", input);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("MIDI_IN_STANDIN", null);
        }

        string[] Lines() { return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries); }

        FormMain Start()
        {
            var main = new FormMain(Path.Combine(folder, "settings.txt"));
            main.Show();
            return main;
        }

        /// <summary>Opens MIDI Learn from the main window, lets the dialog act, and waits for it to close.</summary>
        static void InLearnDialog(FormMain main, Action<FormLearnMidi> act)
        {
            // Clicking Learn returns only once the dialog has closed, so the dialog is reached
            // from this Windows Forms timer, whose ticks run on the UI thread while the dialog is
            // open.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<FormLearnMidi>().FirstOrDefault(f => f.Visible);
                    if (dialog == null) return;
                    // Stopped before act so that act runs only once, even if later ticks come
                    // while it is still waiting.
                    timer.Stop();
                    act(dialog);
                };
                timer.Start();
                TestMidi.Find<Button>(main, "buttonLearn").PerformClick();
            }
        }

        /// <summary>Learns each command (a Learn button's name) from its message line on the stand-in input, then clicks OK.</summary>
        void Learn(FormMain main, params string[] buttonsAndMessages)
        {
            InLearnDialog(main, dialog =>
            {
                for (int i = 0; i < buttonsAndMessages.Length; i += 2)
                {
                    // Entries come in pairs: for ("buttonLearnPlayStop", "B0 40 7F") the button is
                    // clicked, the line is appended to the input file, and the loop waits until
                    // the button reads Learn again before it goes to the next pair.
                    var learn = TestMidi.Find<Button>(dialog, buttonsAndMessages[i]);
                    learn.PerformClick();
                    File.AppendAllText(input, buttonsAndMessages[i + 1] + "\n");
                    TestMidi.WaitFor(() => learn.Text == "Learn");
                }
                TestMidi.Find<Button>(dialog, "buttonOK").PerformClick();
            });
        }

        [Fact]
        public void AFilePlaysThroughTheMixerToTheOutput()
        {
            string song = TestMidi.Write(Path.Combine(folder, "song.mid"), 480, TestMidi.Track(
                (0, TestMidi.Cc(0, 7, 100)), (0, TestMidi.On(0, 60)), (0, TestMidi.On(1, 64)), (0, TestMidi.On(9, 36)),
                (240, TestMidi.Off(0, 60)), (240, TestMidi.Off(1, 64)), (240, TestMidi.Off(9, 36))));
            using (var main = Start())
            {
                // These settings show in the expected output below: the file's volume of 100 on
                // channel 1 goes out as the overridden 50, the note 64 on muted channel 2 never
                // appears, and the key shift of 2 raises note 60 to 62, while the drum note 36 on
                // channel 10 stays as it is.
                main.MixerState.Volume[0] = 50;
                main.MixerState.VolumeOverride[0] = true;
                main.MixerState.Mute[1] = true;
                main.MixerState.MasterKeyShift = 2;
                Assert.True(main.LoadFile(song));
                TestMidi.Find<Button>(main, "buttonPlay").PerformClick();
                Assert.Equal("Stop", TestMidi.Find<Button>(main, "buttonPlay").Text);
                TestMidi.WaitFor(() => main.Playback == null);

                // Channels print one-based. The mixer's four controller values for channel 1 come
                // first, and after the last note off every channel gets controllers 120 and 123
                // with value 0.
                Assert.Equal(new[]
                {
                    "ControlChange ch 1 7 50", "ControlChange ch 1 10 64", "ControlChange ch 1 91 40", "ControlChange ch 1 93 0",
                    "ControlChange ch 1 7 50", "NoteOn ch 1 62 100", "NoteOn ch 10 36 100", "NoteOff ch 1 62 0", "NoteOff ch 10 36 0",
                }.Concat(Enumerable.Range(1, 16).SelectMany(ch => new[] { "ControlChange ch " + ch + " 120 0", "ControlChange ch " + ch + " 123 0" })), Lines());
                Assert.Equal("Play", TestMidi.Find<Button>(main, "buttonPlay").Text);
                Assert.Equal("Acoustic Grand Piano", GmInstrumentNames.Describe(0, main.MixerState.Program[0], main.MixerState.ChannelUsed[0]));
            }
        }

        [Fact]
        public void TheMixerSendsItsChangesToTheOutput()
        {
            using (var main = Start())
            {
                TestMidi.Find<Button>(main, "buttonMixer").PerformClick();
                var mixer = main.OwnedForms.OfType<FormMixer>().Single();
                Assert.True(mixer.Visible);
                Assert.Equal(16, mixer.Controls.Find("flowLayoutStrips", true)[0].Controls.OfType<MixerStrip>().Count());
                // Channel 16, the last channel, is checked for both controllers 120 and 123.
                TestMidi.Find<Button>(mixer, "buttonAllNotesOff").PerformClick();
                Assert.Contains("ControlChange ch 16 120 0", Lines());
                Assert.Contains("ControlChange ch 16 123 0", Lines());

                // A second Attach keeps the 16 strips.
                mixer.Attach(main.MixerState, (ch, cc, v) => { });
                Assert.Equal(16, mixer.Controls.Find("flowLayoutStrips", true)[0].Controls.OfType<MixerStrip>().Count());
            }
        }

        [Fact]
        public void LearnedCommandsAreShownAgainAfterARestart()
        {
            using (var main = Start())
                Learn(main, "buttonLearnPlayStop", "B0 40 7F");
            // Checked after the first window is disposed, so by then the learned controller 64 (40
            // hex) must be saved in settings.txt.
            Assert.Contains("MidiLearn.PlayStopNumber=64", File.ReadAllLines(Path.Combine(folder, "settings.txt")));

            string shown = null;
            using (var main = Start())
                InLearnDialog(main, dialog =>
                {
                    shown = TestMidi.Find<TextBox>(dialog, "textBoxLearnedPlayStop").Text;
                    TestMidi.Find<Button>(dialog, "buttonCancel").PerformClick();
                });
            // B0 is a control change on zero-based channel 0, shown as Channel 1.
            Assert.Equal("Control Change - Channel 1, CC 64", shown);
        }

        [Fact]
        public void LearnedMessagesPlayStopAndChangeTempoAndVolume()
        {
            // One note lasting 480 × 100 ticks: at 480 ticks per quarter note and the default
            // 500000 microseconds per quarter, that is 100 quarters, or 50 seconds, so playback
            // keeps running through every step below.
            string song = TestMidi.Write(Path.Combine(folder, "long.mid"), 480, TestMidi.Track((0, TestMidi.On(0, 60)), (480 * 100, TestMidi.Off(0, 60))));
            using (var main = Start())
            {
                Learn(main, "buttonLearnPlayStop", "B0 40 7F", "buttonLearnVolumeUp", "90 3C 64", "buttonLearnVolumeDown", "90 3E 64", "buttonLearnTempoUp", "C0 05");
                var status = TestMidi.Find<Label>(main, "labelStatus");
                main.LoadFile(song);

                File.AppendAllText(input, "B0 40 7F\n");
                TestMidi.WaitFor(() => main.Playback != null);
                File.AppendAllText(input, "90 3E 64\n");
                TestMidi.WaitFor(() => status.Text.EndsWith("Volume 119"));
                File.AppendAllText(input, "90 3C 64\n");
                TestMidi.WaitFor(() => status.Text.EndsWith("Volume 127"));
                File.AppendAllText(input, "C0 05\n");
                TestMidi.WaitFor(() => status.Text.Contains("Tempo 105%"));
                // Tempo 105% must set the playback speed to 1.05, compared to three decimal
                // places.
                Assert.Equal(1.05, main.Playback.Speed, 3);
                File.AppendAllText(input, "B0 40 7F\n");
                TestMidi.WaitFor(() => main.Playback == null);
                Assert.Contains("ControlChange ch 1 123 0", Lines());
            }
        }
    }
}
