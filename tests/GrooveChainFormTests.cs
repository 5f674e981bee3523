/*
 * Drives the groove chain window, opened from the main window, without a real mouse or keyboard.
 * Drops, moves, key presses and ruler clicks are made by calling the timeline's handlers directly.
 * The window's private track list is read by reflection so each action's effect can be checked.
 * Every test gets its own library folder and a fresh main window from the constructor; Dispose
 * closes that window and restores the console, which stays silenced while the test runs. Grid rows
 * are compared as text in the order: track number, channel, name, program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Melanchall.DryWetMidi.Core;
using Xunit;

namespace MidiOrganize.Tests
{
    /// <summary>The groove chain window opened from the main window, its timeline's callbacks
    /// invoked as a drop, a move, a key or a click would.</summary>
    public class GrooveChainFormTests : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly string library = TestMidi.NewFolder();
        readonly FormMain main;
        readonly GrooveChainForm form;
        readonly GrooveTimeline timeline;
        readonly List<GrooveChainTrack> tracks;

        public GrooveChainFormTests()
        {
            Console.SetOut(TextWriter.Null);
            // The settings file lives in this test's own folder, so tests never read each other's
            // settings.
            main = new FormMain(Path.Combine(library, "settings.txt"));
            main.Show();
            TestMidi.Find<Button>(main, "buttonGrooveChain").PerformClick();
            // The button opens the chain window as a form owned by the main window, and it is
            // found there.
            form = main.OwnedForms.OfType<GrooveChainForm>().Single();
            timeline = TestMidi.Find<GrooveTimeline>(form, "timeline");
            // This is the window's own live list, so changes made through the timeline show up in
            // it straight away.
            tracks = (List<GrooveChainTrack>)typeof(GrooveChainForm).GetField("tracks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public void Dispose()
        {
            main.Close();
            main.Dispose();
            // The console is put back only after the windows are gone, so nothing they write on
            // closing reaches the real output.
            Console.SetOut(console);
        }

        string BassLoop(string name)
        {
            // The folder marker gives these loops channel 2, and the loop sets program 33 on
            // channel index 1.
            return TestMidi.Loop(Path.Combine(library, "Bass (ch. 2)", "Funk", name), 1, 1, 33);
        }

        string[] GridRow(int row)
        {
            // Cells are converted to strings, so an empty cell compares as an empty string.
            return TestMidi.Find<DataGridView>(form, "gridTracks").Rows[row].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray();
        }

        [Fact]
        public void DroppedLoopsSetTheTracksChannelNameAndProgram()
        {
            var files = new List<string> { BassLoop("Funk - Verse Bass - A.mid"), Path.Combine(library, "Bass (ch. 2)", "Funk", "bad.mid"), BassLoop("Funk - Chorus Bass - A.mid") };
            File.WriteAllText(files[1], "not MIDI");
            Assert.Single(tracks);
            timeline.FilesDropped(0, 0, files);

            // The items end up in the order asserted, not in drop order. The unreadable file is
            // kept as an invalid item rather than refused.
            Assert.Equal(new[] { "bad.mid", "Funk - Chorus Bass - A.mid", "Funk - Verse Bass - A.mid" }, tracks[0].Items.Select(i => i.FileName));
            Assert.False(tracks[0].Items[0].IsValid);
            Assert.True(tracks[0].ChannelSet);
            // The track takes its channel and name from the loops' marked folder and its program
            // from the loops themselves.
            Assert.Equal(new[] { "1", "2", "Bass", "Electric Bass (finger)" }, GridRow(0));
        }

        [Fact]
        public void ASongsPartsSpreadOverTracksDownward()
        {
            string song = TestMidi.Write(Path.Combine(library, "Songs", "song.mid"), 480,
                TestMidi.Track((0, new SequenceTrackNameEvent("Piano")), (0, TestMidi.On(0, 60)), (480, TestMidi.Off(0, 60))),
                TestMidi.Track((0, new SequenceTrackNameEvent("Bass")), (0, TestMidi.Program(1, 33)), (0, TestMidi.On(1, 40)), (480, TestMidi.Off(1, 40))));
            // A song with two channels dropped onto one track spreads into one track per part,
            // from that track downward.
            timeline.FilesDropped(0, 0, new List<string> { song });

            Assert.Equal(2, tracks.Count);
            // Each part's item carries the part name and a channel filter, and each track takes
            // the channel of its part.
            Assert.Equal(new[] { "Piano 1 1", "Bass 2 2" }, tracks.Select(t => t.Items.Single().PartName + " " + t.Items.Single().ChannelFilter + " " + t.Channel));
            Assert.Equal(new[] { "2", "2", "Bass", "Electric Bass (finger)" }, GridRow(1));
        }

        [Fact]
        public void BlocksMoveCopyAndDeleteAndAnEmptiedTrackForgetsItsChannel()
        {
            timeline.FilesDropped(0, 0, new List<string> { BassLoop("a.mid"), BassLoop("b.mid") });
            TestMidi.Find<Button>(form, "buttonAddTrack").PerformClick();
            TestMidi.Find<DataGridView>(form, "gridTracks").Rows[0].Cells[2].Value = "My bass";

            // With copy set, track 1 gets its own copy of the item rather than a shared one. That
            // empty track also takes the item's channel 2.
            timeline.BlockMoved(0, 0, 1, 0, true);
            Assert.Equal(new[] { "a.mid", "b.mid" }, tracks[0].Items.Select(i => i.FileName));
            Assert.Equal("a.mid", tracks[1].Items.Single().FileName);
            Assert.NotSame(tracks[0].Items[0], tracks[1].Items[0]);
            Assert.Equal(2, tracks[1].Channel);

            // Moving a block later on its own track.
            timeline.BlockMoved(0, 0, 0, 2, false);
            // Moving the first block to position 2 on its own track puts it after b.mid, so
            // positions are counted before the block is taken out.
            Assert.Equal(new[] { "b.mid", "a.mid" }, tracks[0].Items.Select(i => i.FileName));

            timeline.BlockMoved(1, 0, 0, 0, false);
            Assert.Empty(tracks[1].Items);
            // Moving out a track's only block leaves it empty. Since that track's name was never
            // typed, both its channel and its name are cleared.
            Assert.False(tracks[1].ChannelSet);
            Assert.Equal("", tracks[1].Name);

            // Delete is pressed three times on a track of two blocks. The extra press, with
            // nothing left to select, must cause no error.
            for (int i = 0; i < 3; i++)
            {
                timeline.SelectBlock(0, 0);
                // OnKeyDown is protected, so it is reached by reflection.
                typeof(GrooveTimeline).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timeline, new object[] { new KeyEventArgs(Keys.Delete) });
            }
            Assert.Empty(tracks[0].Items);
            Assert.False(tracks[0].ChannelSet);
            // The name typed into the grid survives emptying the track, while the channel is
            // cleared and the program goes back to -1.
            Assert.Equal("My bass", tracks[0].Name);
            Assert.Equal(-1, tracks[0].Program);
        }

        [Fact]
        public void MatchingPartsGoToTheTrackOfTheirChannelOrANewOne()
        {
            string drums = TestMidi.Loop(Path.Combine(library, "Drums (ch. 10)", "Funk", "Funk - Verse Drums - A.mid"), 9, 1);
            string keys = TestMidi.Loop(Path.Combine(library, "Keys (ch. 3)", "Funk", "Funk - Verse Keys - A.mid"), 2, 1);
            timeline.FilesDropped(0, 0, new List<string> { BassLoop("Funk - Verse Bass - A.mid") });
            TestMidi.Find<Button>(form, "buttonAddTrack").PerformClick();
            // Setting track 2 to channel 10 gives the drum match an existing track to land on.
            TestMidi.Find<DataGridView>(form, "gridTracks").Rows[1].Cells[1].Value = "10";

            timeline.SelectBlock(0, 0);
            TestMidi.Find<Button>(form, "buttonAddMatching").PerformClick();
            // The drum loop joins the channel-10 track. The keys loop has no track on channel 3,
            // so a third track is made for it, with the folder's name and no program.
            Assert.Equal(3, tracks.Count);
            Assert.Equal(drums, tracks[1].Items.Single().FilePath);
            Assert.Equal(keys, tracks[2].Items.Single().FilePath);
            Assert.Equal(new[] { "3", "3", "Keys", "none" }, GridRow(2));
        }

        [Fact]
        public void ARulerClickBuildsTheChainAndPlaysItWithAMovingPlayhead()
        {
            timeline.FilesDropped(0, 0, new List<string> { BassLoop("a.mid") });
            TestMidi.Find<Button>(form, "buttonAddRest").PerformClick();
            TestMidi.Find<Button>(form, "buttonAddTrack").PerformClick();
            // The bass track holds a one-bar loop and a rest; the second track holds a two-bar
            // drum loop written on channel index 0.
            timeline.FilesDropped(1, 0, new List<string> { TestMidi.Loop(Path.Combine(library, "Drums (ch. 10)", "d.mid"), 0, 2) });

            timeline.RulerClicked(1);
            string chain = TestMidi.Find<Label>(form, "labelChainFile").Text;
            // A ruler click first writes the chain into the temporary folder under a chain file
            // name.
            Assert.True(GrooveChainBuilder.IsChainFileName(chain));
            Assert.Equal(GrooveChainForm.TempFolder, Path.GetDirectoryName(chain));
            var chunks = MidiFile.Read(chain).GetTrackChunks().ToList();
            Assert.Equal(new[] { "Bass (ch 2)", "Drums (ch 10)" }, chunks.Skip(1).Select(c => c.Events.OfType<SequenceTrackNameEvent>().First().Text));
            Assert.All(chunks[1].Events.OfType<ChannelEvent>(), e => Assert.Equal(1, (byte)e.Channel));
            // The drum loop was written on index 0 but lands on index 9, following its folder's
            // channel 10.
            Assert.All(chunks[2].Events.OfType<ChannelEvent>(), e => Assert.Equal(9, (byte)e.Channel));

            Assert.NotNull(main.Playback);
            // Playback runs on the main window, and the playhead must move past bar 1 while window
            // messages are pumped.
            TestMidi.WaitFor(() => timeline.PlayheadBar > 1.01);
            main.StopPlaying();
            // Stopping is only seen once the playhead goes back to -1, its value for not playing.
            TestMidi.WaitFor(() => timeline.PlayheadBar == -1);
        }

        [Fact]
        public void ClearTempFilesRemovesOnlyChainFiles()
        {
            Directory.CreateDirectory(GrooveChainForm.TempFolder);
            string chain = Path.Combine(GrooveChainForm.TempFolder, "M2612150001.mid");
            // This name has five counter digits, so it does not fit the chain pattern and must
            // survive the clear.
            string other = Path.Combine(GrooveChainForm.TempFolder, "M26121500012.mid");
            File.WriteAllText(chain, "");
            File.WriteAllText(other, "");
            TestMidi.Find<Button>(form, "buttonClearTemp").PerformClick();
            Assert.False(File.Exists(chain));
            Assert.True(File.Exists(other));
            // The temporary folder is shared by all tests, so the leftover file is removed by
            // hand.
            File.Delete(other);
        }
    }
}
