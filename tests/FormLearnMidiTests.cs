using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MidiOrganize.Tests
{
    public class FormLearnMidiTests
    {
        [Fact]
        public void ACommandIsLearnedFromTheFirstMessageOfTheInput()
        {
            string input = Path.Combine(TestMidi.NewFolder(), "in.txt");
            File.WriteAllText(input, "B0 07 10\n");
            Environment.SetEnvironmentVariable("MIDI_IN_STANDIN", input);
            try
            {
                using (var form = new FormLearnMidi())
                {
                    form.Show();
                    Assert.False(TestMidi.Find<Button>(form, "buttonOK").Enabled);
                    TestMidi.Find<Button>(form, "buttonLearnTempoUp").PerformClick();
                    Assert.False(TestMidi.Find<Button>(form, "buttonLearnPlayStop").Enabled);
                    // A released key (note on at velocity 0) is not learned; the pedal after it is.
                    File.AppendAllText(input, "91 3C 00\nB1 40 7F\n");
                    TestMidi.WaitFor(() => form.TempoUpEventType != "");

                    // Status byte B1 is a control change on zero-based channel 1, shown as Channel
                    // 2, and 40 hex is controller 64.
                    Assert.Equal("ControlChange|1|64", form.TempoUpEventType + "|" + form.TempoUpChannel + "|" + form.TempoUpNumber);
                    Assert.Equal("Stand-in MIDI In", form.SelectedDeviceName);
                    Assert.Equal("Control Change - Channel 2, CC 64", TestMidi.Find<TextBox>(form, "textBoxLearnedTempoUp").Text);
                    Assert.True(TestMidi.Find<Button>(form, "buttonOK").Enabled);
                    Assert.True(TestMidi.Find<Button>(form, "buttonLearnPlayStop").Enabled);
                    Assert.Equal("", form.PlayStopEventType);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIDI_IN_STANDIN", null);
            }
        }

        [Fact]
        public void WithoutInputDevicesTheDialogSaysSoAndCannotLearn()
        {
            using (var form = new FormLearnMidi())
            {
                form.Show();
                Assert.StartsWith("No MIDI input interfaces were found", TestMidi.Find<Label>(form, "labelInstructions").Text);
                Assert.False(TestMidi.Find<Button>(form, "buttonLearnPlayStop").Enabled);
            }
        }
    }
}
