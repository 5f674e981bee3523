/*
 * Runs the groove chain builder on real MIDI files written to temporary folders. It covers how
 * single loops are analysed and why unusable files are turned down, and how a chain file is built
 * from tracks of loops, rests and repeats. It also covers the next free chain file name, splitting
 * a song into per-channel parts, and finding matching parts through channel-marked folders.
 * Results are read back with DryWetMidi, usually as absolute tick times from Timed, so the checks
 * see what was really written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melanchall.DryWetMidi.Core;
using Xunit;

namespace MidiOrganize.Tests
{
    public class GrooveChainBuilderTests
    {
        /// <summary>The chunk's events at their absolute ticks.</summary>
        internal static List<(long Time, MidiEvent Event)> Timed(TrackChunk chunk)
        {
            // The lambda adds each delta to this running total, so every event gets the sum of all
            // deltas up to and including its own.
            long time = 0;
            // ToList makes the query run once, in order. A deferred query that was enumerated
            // again would keep adding to the same captured total and give wrong ticks.
            return chunk.Events.Select(e => (time += e.DeltaTime, e)).ToList();
        }

        static GrooveChainItem Analyzed(string path)
        {
            var item = new GrooveChainItem { FilePath = path };
            // Analyze fills in the item it is given rather than returning a result, so the helper
            // hands that same item back for the assertions.
            GrooveChainBuilder.Analyze(item);
            return item;
        }

        [Fact]
        public void AnalyzeReadsALoopAndReportsWhatItCannotUse()
        {
            string folder = TestMidi.NewFolder();
            var good = Analyzed(TestMidi.Loop(Path.Combine(folder, "good.mid"), 1, 2, 5));
            Assert.True(good.IsValid);
            // The loop was written on channel index 1 and two 4/4 bars. The reported channel 2
            // shows that loop channels are counted from one, while the program comes back exactly
            // as written.
            Assert.Equal(2, good.Bars);
            Assert.Equal(2, good.LoopChannel);
            Assert.Equal(5, good.Program);
            Assert.Equal("4/4", good.TimeSignatureText);

            // A track that holds only a program change is a readable file, yet it must still be
            // refused, with its own problem text.
            var empty = Analyzed(TestMidi.Write(Path.Combine(folder, "empty.mid"), 480, TestMidi.Track((0, TestMidi.Program(0, 3)))));
            Assert.False(empty.IsValid);
            Assert.Equal("contains no notes", empty.Problem);

            File.WriteAllText(Path.Combine(folder, "bad.mid"), "not a MIDI file");
            var bad = Analyzed(Path.Combine(folder, "bad.mid"));
            Assert.False(bad.IsValid);
            // Text that is not MIDI is reported as a problem instead of being thrown. Only the
            // start of the problem text is fixed, so only that much is checked.
            Assert.StartsWith("could not be read (", bad.Problem);

            // A header with an SMPTE division (25 frames, 40 subframes) and an empty track.
            File.WriteAllBytes(Path.Combine(folder, "smpte.mid"), new byte[] { 0x4D, 0x54, 0x68, 0x64, 0, 0, 0, 6, 0, 0, 0, 1, 0xE7, 0x28,
                0x4D, 0x54, 0x72, 0x6B, 0, 0, 0, 4, 0, 0xFF, 0x2F, 0 });
            Assert.Equal("uses SMPTE timing, which groove chains do not support", Analyzed(Path.Combine(folder, "smpte.mid")).Problem);
        }

        [Fact]
        public void BuildLaysTracksOnTheirChannelsWithRestsRepeatsAndPrograms()
        {
            // At 480 ticks a quarter, a 4/4 bar is 1920 ticks. The held note's off at 2160 lies
            // 240 ticks past its bar, so the chain has to cut it at each bar end.
            string folder = TestMidi.NewFolder();
            // One bar whose note holds past the bar end, with a program change of its own.
            string held = TestMidi.Write(Path.Combine(folder, "held.mid"), 480, TestMidi.Track(
                (0, TestMidi.Program(0, 5)), (0, TestMidi.On(0, 40)), (2160, TestMidi.Off(0, 40))));
            // At 96 ticks a quarter: a note on the second beat.
            string drums = TestMidi.Write(Path.Combine(folder, "drums.mid"), 96, TestMidi.Track((96, TestMidi.On(9, 36)), (120, TestMidi.Off(9, 36))));

            // The edited program 33 must win over the loop's own program 5. Channel 3, counted
            // from one, puts every channel event of this track on index 2.
            var bass = new GrooveChainTrack(1) { Channel = 3, Program = 33, ProgramEdited = true };
            // Two repeats fill bars one and two, the one-bar rest fills bar three, and the last
            // item fills bar four. The note times are therefore 0 to 1920, 1920 to 3840, then 5760
            // to 7680.
            bass.Items.Add(new GrooveChainItem { FilePath = held, Repeats = 2 });
            bass.Items.Add(GrooveChainItem.MakeRest(1));
            bass.Items.Add(new GrooveChainItem { FilePath = held });
            var beat = new GrooveChainTrack(2) { Channel = 10 };
            // A file that is gone is skipped and reported with its track number and file name. It
            // takes no time, so the drum loop still starts at the first bar.
            beat.Items.Add(new GrooveChainItem { FilePath = Path.Combine(folder, "gone.mid") });
            beat.Items.Add(new GrooveChainItem { FilePath = drums });
            var skipped = new List<string>();
            string chain = Path.Combine(folder, "chain.mid");

            GrooveChainBuilder.Build(new[] { bass, beat }, chain, skipped);

            Assert.Equal(new[] { "Track 2: gone.mid: file no longer exists" }, skipped);
            var chunks = MidiFile.Read(chain).GetTrackChunks().ToList();
            // The chain holds one chunk ahead of the two track chunks, so the bass track is chunk
            // 1 and the drums are chunk 2.
            Assert.Equal(3, chunks.Count);
            var bassEvents = Timed(chunks[1]);
            // The track name is the instrument name of the edited program, followed by the
            // channel.
            Assert.Equal("Electric Bass (finger) (ch 3)", ((SequenceTrackNameEvent)bassEvents[0].Event).Text);
            Assert.Equal(new[] { 33 }, bassEvents.Select(e => e.Event).OfType<ProgramChangeEvent>().Select(p => (int)p.ProgramNumber));
            Assert.All(bassEvents.Select(e => e.Event).OfType<ChannelEvent>(), e => Assert.Equal(2, (byte)e.Channel));
            // The held note ends at each repeat's end; the rest takes the third bar.
            Assert.Equal(new long[] { 0, 1920, 1920, 3840, 5760, 7680 },
                bassEvents.Where(e => e.Event is NoteOnEvent || e.Event is NoteOffEvent).Select(e => e.Time));
            // Each placed item gets a marker. Repeated items are numbered "k of n", and a single
            // play carries just the file name.
            Assert.Equal(new[] { "held.mid (1 of 2)", "held.mid (2 of 2)", "held.mid" }, bassEvents.Select(e => e.Event).OfType<MarkerEvent>().Select(m => m.Text));

            var drumEvents = Timed(chunks[2]);
            // This track has no program, so its name falls back to the track number.
            Assert.Equal("Track 2 (ch 10)", ((SequenceTrackNameEvent)drumEvents[0].Event).Text);
            var drumNote = drumEvents.Single(e => e.Event is NoteOnEvent);
            // The note at 96 ticks, at 96 ticks a quarter, is rescaled to the chain's 480 ticks a
            // quarter (checked below). 96 × 480 / 96 = 480, so the note stays on the second beat.
            Assert.Equal(480, drumNote.Time);
            Assert.Equal(9, (byte)((NoteOnEvent)drumNote.Event).Channel);
            Assert.Equal(480, ((TicksPerQuarterNoteTimeDivision)MidiFile.Read(chain).TimeDivision).TicksPerQuarterNote);
        }

        [Fact]
        public void ChainFileNamesCountUpPastTheHighestOfTheDay()
        {
            string folder = TestMidi.NewFolder();
            var day = new DateTime(2026, 12, 15);
            // In an empty folder the counter for the day starts at 0001.
            Assert.Equal(Path.Combine(folder, "M2612150001.mid"), GrooveChainBuilder.NextChainFilePath(folder, day));
            // Only names that exactly fit the pattern for the given day count. The name with a
            // five-digit counter, another day's name and x.mid are all ignored, so the highest
            // counter is 0005 and the next name is 0006.
            foreach (string name in new[] { "M2612150005.mid", "M26121500099.mid", "M2612140007.mid", "x.mid" })
                File.WriteAllText(Path.Combine(folder, name), "");
            Assert.Equal(Path.Combine(folder, "M2612150006.mid"), GrooveChainBuilder.NextChainFilePath(folder, day));
            Assert.True(GrooveChainBuilder.IsChainFileName("M2612150005.mid"));
            Assert.False(GrooveChainBuilder.IsChainFileName("M26121500099.mid"));

            // Once the four-digit counter has reached 9999, there is no name left and the call
            // throws instead of wrapping round.
            File.WriteAllText(Path.Combine(folder, "M2612159999.mid"), "");
            Assert.Throws<InvalidOperationException>(() => GrooveChainBuilder.NextChainFilePath(folder, day));
        }

        [Fact]
        public void SplitSongPartsGivesOnePartPerChannelWithItsTrackNameAndProgram()
        {
            string folder = TestMidi.NewFolder();
            // The first track, named with spaces around it, plays on channel index 0. The second
            // track sets program 33 on index 1, and also plays a note on index 0.
            string song = TestMidi.Write(Path.Combine(folder, "song.mid"), 480,
                TestMidi.Track((0, new SequenceTrackNameEvent(" Piano ")), (0, TestMidi.On(0, 60)), (480, TestMidi.Off(0, 60))),
                TestMidi.Track((0, new SequenceTrackNameEvent("Bass")), (0, TestMidi.Program(1, 33)), (0, TestMidi.On(1, 40)), (480, TestMidi.Off(1, 40)),
                    (480, TestMidi.On(0, 64)), (960, TestMidi.Off(0, 64))));

            var parts = GrooveChainBuilder.SplitSongParts(song);
            // Parts are made per channel, not per track. Channel 1 keeps the trimmed name of the
            // first track and has no program, shown as -1. The index-0 note inside the Bass track
            // neither adds a part nor renames channel 1.
            Assert.Equal(new[] { "1 Piano -1", "2 Bass 33" }, parts.Select(p => p.Channel + " " + p.Name + " " + p.Program));
            Assert.True(GrooveChainBuilder.IsMultiPart(song));
            Assert.False(GrooveChainBuilder.IsMultiPart(TestMidi.Loop(Path.Combine(folder, "loop.mid"), 0, 1)));
            // A file that does not exist gives an empty list rather than an exception.
            Assert.Empty(GrooveChainBuilder.SplitSongParts(Path.Combine(folder, "missing.mid")));
        }

        [Fact]
        public void MatchingPartsAndTrackNamesComeFromTheChannelFolders()
        {
            string library = TestMidi.NewFolder();
            string bass = TestMidi.Loop(Path.Combine(library, "Bass (ch. 2)", "Funk", "Funk - Verse Bass - A.mid"), 1, 1);
            string keys = TestMidi.Loop(Path.Combine(library, "Keys (ch. 3)", "Funk", "Funk - Verse Keys - A.mid"), 2, 1);
            TestMidi.Loop(Path.Combine(library, "Keys (ch. 3)", "Funk", "Funk - Verse - A.mid"), 2, 1);
            TestMidi.Loop(Path.Combine(library, "Drums (ch. 10)", "Rock", "Funk - Verse Drums - A.mid"), 9, 1);
            TestMidi.Loop(Path.Combine(library, "Other", "Funk", "Funk - Verse Pads - A.mid"), 4, 1);

            var matches = GrooveChainBuilder.FindMatchingParts(bass);
            // Only the keys loop comes back, paired with its folder's channel. The file with no
            // part word, the drum loop under another style folder and the pads loop in a folder
            // without a channel marker are all left out.
            Assert.Equal(new[] { Tuple.Create(keys, 3) }, matches);

            // The name comes from the channel-marked folder the loop sits in.
            Assert.Equal("Bass", GrooveChainBuilder.SuggestTrackName(Analyzed(bass), 2));
            // With no marked folder, program 34 gives its instrument name.
            Assert.Equal("Electric Bass (pick)", GrooveChainBuilder.SuggestTrackName(new GrooveChainItem { FilePath = Path.Combine(library, "x", "a.mid"), Program = 34 }, 2));
            // Channel 10 gives Drums even when a program is known.
            Assert.Equal("Drums", GrooveChainBuilder.SuggestTrackName(new GrooveChainItem { FilePath = Path.Combine(library, "x", "a.mid"), Program = 34 }, 10));
            // With neither a marked folder nor a program, the plain parent folder name is used.
            Assert.Equal("x", GrooveChainBuilder.SuggestTrackName(new GrooveChainItem { FilePath = Path.Combine(library, "x", "a.mid") }, 2));
        }
    }
}
