/*
 * Turns standard MIDI files into one groove chain file and reads the facts the chain needs from
 * each file. GetPartInfo measures a file as whole bars, counted from the start of its last
 * sounding note, and takes the time signature and tempo in force at tick 0. Analyze copies these
 * facts onto a list item. Build lays each track's parts and rests end to end on that track's
 * channel, scaled to the highest resolution among the files. A separate conductor track holds the
 * name, the tempo, the time signatures and an end marker. The other helpers name chain files,
 * split songs into their channels and find matching files in sibling channel folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;

namespace MidiOrganize
{
    /// <summary>
    /// Makes and reads the groove chain files: each track plays its files one after another on its
    /// own channel, with rests and repeats, all scaled to one common resolution.
    /// </summary>
    public static class GrooveChainBuilder
    {
        /// <summary>
        /// Fills the item's display fields from a single read of the file. Any exception leaves the
        /// item invalid with a short problem text instead of propagating, and fields not yet
        /// reached keep their earlier values.
        /// </summary>
        public static void Analyze(GrooveChainItem item)
        {
            try
            {
                MidiFile midiFile = MidiFile.Read(item.FilePath, readingSettings);
                PartInfo info = GetPartInfo(midiFile);
                // GetPartInfo leaves LengthTicks at 0 when no note-on has velocity above zero, so
                // only files with a sounding note are valid.
                item.IsValid = info.LengthTicks > 0;
                item.Problem = item.IsValid ? "" : "contains no notes";
                item.Bars = info.Bars;
                item.TimeSigNumerator = info.Numerator;
                item.TimeSigDenominator = info.Denominator;
                item.Bpm = info.Bpm;
                item.LoopChannel = DetectLoopChannel(item.FilePath, midiFile);
                // This is the first program change in chunk order, which is not necessarily the
                // earliest in time. The value is -1 when the file has none.
                var pc = midiFile.GetTrackChunks().SelectMany(c => c.Events).OfType<ProgramChangeEvent>().FirstOrDefault();
                item.Program = pc != null ? pc.ProgramNumber : -1;
            }
            catch (Exception ex)
            {
                item.IsValid = false;
                // A NotSupportedException carries GetPartInfo's own message about SMPTE timing, so
                // it is shown as is. Other failures show only the exception type's name.
                item.Problem = ex is NotSupportedException ? ex.Message : "could not be read (" + ex.GetType().Name + ")";
            }
        }

        /// <summary>
        /// Groove chain file name: "M" + yyMMdd + nnnn, the sequence number counting up from 0001 for
        /// files made that day. Only existing names count - if today's numbers were already used
        /// elsewhere they are simply skipped over. 4 digits means 9999 files a day.
        /// </summary>
        public static string NextChainFilePath(string tempDir, DateTime now)
        {
            // The prefix is "M" followed by six date digits, and only files starting with it are
            // scanned below.
            string prefix = "M" + now.ToString("yyMMdd");
            int max = 0;
            if (Directory.Exists(tempDir))
            {
                foreach (string f in Directory.GetFiles(tempDir, prefix + "*.mid"))
                {
                    string name = Path.GetFileNameWithoutExtension(f);
                    // A name whose tail is not exactly four characters, such as a copy with a
                    // suffix, is ignored and cannot raise the count.
                    if (name.Length != prefix.Length + 4) continue;
                    int n;
                    // Only the highest number counts, and gaps are never reused. With 0001 and
                    // 0005 present, the next name ends in 0006.
                    if (int.TryParse(name.Substring(prefix.Length), out n) && n > max) max = n;
                }
            }
            // The check comes before formatting, because 10000 would need five digits and would no
            // longer fit the ten-digit name pattern.
            if (max >= 9999) throw new InvalidOperationException("All 9999 groove chain file names for today are in use in\n" + tempDir + "\nDelete some of them (or use Clear Temp Files) and try again.");
            // "D4" zero-pads the number, so a highest existing number of 41 gives a name ending in
            // 0042.
            return Path.Combine(tempDir, prefix + (max + 1).ToString("D4") + ".mid");
        }

        // ------------------------------------------------------------------ building

        /// <summary>True when a file name is one of our own groove chain file names.</summary>
        public static bool IsChainFileName(string filePath)
        {
            // A null path becomes an empty name, which fails the match instead of throwing. Only
            // the file name is tested, never its folder.
            string name = Path.GetFileName(filePath ?? "");
            // The ten digits are the six date digits plus the four sequence digits that
            // NextChainFilePath writes.
            return System.Text.RegularExpressions.Regex.IsMatch(name, @"^M\d{10}\.mid$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Builds the groove chain file. Missing/unreadable/empty files are skipped and
        /// reported rather than failing the whole build.
        /// </summary>
        public static void Build(IList<GrooveChainTrack> tracks, string outputPath, List<string> skipped)
        {
            // Pass 1: read each file once, dropping the ones we cannot use.
            var usableTracks = new List<Tuple<GrooveChainTrack, List<Tuple<GrooveChainItem, MidiFile, PartInfo>>>>();
            // Pass 1 gives each track a list of (item, file, info) triples. Every failure is added
            // to skipped with a "Track n: file: " prefix.
            foreach (var track in tracks)
            {
                var usable = new List<Tuple<GrooveChainItem, MidiFile, PartInfo>>();
                foreach (var item in track.Items)
                {
                    // Rests stay in their place in the order, with a null file and null info, so
                    // later passes test Item2 for null to tell them apart.
                    if (item.IsRest) { usable.Add(Tuple.Create<GrooveChainItem, MidiFile, PartInfo>(item, null, null)); continue; }
                    string prefix = "Track " + track.Number + ": " + item.FileName + ": ";
                    try
                    {
                        if (!File.Exists(item.FilePath)) { skipped.Add(prefix + "file no longer exists"); continue; }
                        MidiFile midiFile = MidiFile.Read(item.FilePath, readingSettings);
                        PartInfo info = GetPartInfo(midiFile);
                        if (info.LengthTicks <= 0) { skipped.Add(prefix + "contains no notes"); continue; }
                        usable.Add(Tuple.Create(item, midiFile, info));
                    }
                    catch (Exception ex)
                    {
                        skipped.Add(prefix + (ex is NotSupportedException ? ex.Message : "could not be read - " + ex.Message));
                    }
                }
                // A track made only of rests or skipped files is dropped entirely, so its rests
                // cannot lengthen the chain.
                if (usable.Any(p => p.Item2 != null)) usableTracks.Add(Tuple.Create(track, usable));
            }

            // This throws only after skipped has been filled, so the caller can still report why
            // each file failed.
            if (usableTracks.Count == 0) throw new InvalidOperationException("None of the files in the chain could be used.");

            // Every part is scaled to the chain's resolution, the highest of all its files.
            int buildTicks = usableTracks.SelectMany(t => t.Item2).Where(p => p.Item2 != null).Max(p => p.Item3.TicksPerQuarter);
            // The tempo and the rest bar length come from the first usable file of the first
            // usable track. The chain gets only this one tempo, because source tempo events are
            // never copied.
            var tempoSource = usableTracks[0].Item2.First(p => p.Item2 != null);
            long microsecondsPerQuarter = tempoSource.Item3.MicrosecondsPerQuarter;
            // Bar length used for rests - from the first part's time signature.
            long barTicks = buildTicks * 4L * tempoSource.Item3.Numerator / tempoSource.Item3.Denominator;
            // With 960 ticks and 6/8, the line above gives 960*4*6/8 = 2880. This 4/4 fallback is
            // used only if integer division leaves zero or less.
            if (barTicks <= 0) barTicks = buildTicks * 4;

            // Events are held as (absolute tick, sequence number, event) until ToTrackChunk turns
            // them into deltas. The single seq counter runs across every list, so events on the
            // same tick keep the order in which they were added.
            var global = new List<Tuple<long, long, MidiEvent>> { Tuple.Create(0L, 0L, (MidiEvent)new SequenceTrackNameEvent("MidiOrganize Groove Chain")) };
            long seq = 1;
            global.Add(Tuple.Create(0L, seq++, (MidiEvent)new SetTempoEvent(microsecondsPerQuarter)));

            var trackChunks = new List<TrackChunk>();
            long projectEnd = 0;
            // Marks the first usable track, the only one whose parts write time signatures to the
            // conductor track.
            bool first = true;
            foreach (var track in usableTracks)
            {
                var events = new List<Tuple<long, long, MidiEvent>>();

                // The channel is clamped to 1..16, so 0 becomes 1 and 17 becomes 16. The line
                // below converts it to the zero-based value that MIDI events store.
                int channel = Math.Max(1, Math.Min(16, track.Item1.Channel));
                var fourBit = (FourBitNumber)(byte)(channel - 1);
                // Channel 10 is treated as drums: no program change is written, and the source's
                // program changes are dropped.
                bool drums = (channel == 10);
                string baseName = string.IsNullOrWhiteSpace(track.Item1.Name) ? "Track " + track.Item1.Number : track.Item1.Name.Trim();
                // A track given a GM instrument by the Program Changes column is named for it.
                if (track.Item1.ProgramEdited && track.Item1.Program >= 0 && channel != 10)
                    baseName = GmInstrumentNames.Name(track.Item1.Program);
                events.Add(Tuple.Create(0L, seq++, (MidiEvent)new SequenceTrackNameEvent(baseName + " (ch " + channel + ")")));
                // A program is written only when it was edited and lies in 0..127. Otherwise the
                // source file's own program changes pass through.
                bool setsProgram = !drums && track.Item1.ProgramEdited && track.Item1.Program >= 0 && track.Item1.Program <= 127;
                if (setsProgram)
                {
                    events.Add(Tuple.Create(0L, seq++, (MidiEvent)new ProgramChangeEvent((SevenBitNumber)(byte)track.Item1.Program) { Channel = fourBit }));
                }

                // Absolute tick where this track's next part or rest begins. It restarts at 0 for
                // every track, so all tracks play at the same time.
                long cursor = 0;
                int lastNum = -1, lastDen = -1;
                foreach (var part in track.Item2)
                {
                    if (part.Item2 == null)
                    {
                        // A rest advances by whole bars of barTicks, and a Bars value of 0 or less
                        // counts as one bar.
                        cursor += barTicks * Math.Max(1, part.Item1.Bars);
                        continue;
                    }

                    // A Repeats value below 1 still plays the part once.
                    int reps = Math.Max(1, part.Item1.Repeats);
                    // Because buildTicks is the highest resolution, this factor is at least 1. A
                    // 480-tick file in a 960-tick chain gets 2.0.
                    double toBuild = (double)buildTicks / part.Item3.TicksPerQuarter;
                    // Each pass takes exactly the whole-bar length, not the time of the last
                    // event, so the next part starts on a bar line. Example: 2 bars of 4/4 at 480
                    // ticks is 3840 ticks, which becomes 7680 at factor 2.
                    long fileEnd = (long)Math.Round(part.Item3.LengthTicks * toBuild);
                    // The timed events are listed once and reused for every repeat.
                    var timed = part.Item2.GetTimedEvents().ToList();

                    for (int r = 0; r < reps; r++)
                    {
                        long repStart = cursor;
                        long repEnd = repStart + fileEnd;

                        // The first track sets the chain's time signatures, whenever its parts change them.
                        if (first && (part.Item3.Numerator != lastNum || part.Item3.Denominator != lastDen))
                        {
                            // The signature is written at the start of the pass, and only when it
                            // differs from the previous part's. Consecutive parts in the same
                            // meter therefore add nothing.
                            global.Add(Tuple.Create(repStart, seq++, (MidiEvent)MakeTimeSignature(part.Item3.Numerator, part.Item3.Denominator)));
                            lastNum = part.Item3.Numerator;
                            lastDen = part.Item3.Denominator;
                        }

                        string marker = part.Item1.FileName + (reps > 1 ? " (" + (r + 1) + " of " + reps + ")" : "");
                        // Each pass starts with a marker on this track, named for the file and
                        // numbered like "(2 of 3)" when the part repeats.
                        events.Add(Tuple.Create(repStart, seq++, (MidiEvent)new MarkerEvent(marker)));

                        int channelFilter = part.Item1.ChannelFilter;
                        foreach (var te in timed)
                        {
                            var ev = te.Event;
                            // Only channel and SysEx events are copied. Meta events such as the
                            // source's tempo, time signatures, names and end-of-track are left
                            // out, so the conductor track alone sets timing.
                            if (!(ev is ChannelEvent) && !(ev is SysExEvent)) continue;
                            if (channelFilter > 0)
                            {
                                var ce = ev as ChannelEvent;
                                // ChannelFilter is 1-based, and 0 means no filter. When a filter
                                // is set, SysEx events are dropped as well, since they are not
                                // channel events.
                                if (ce == null || ce.Channel != channelFilter - 1) continue;
                            }
                            // Patches from the source are dropped in favour of the one chosen for the track.
                            if ((drums || setsProgram) && ev is ProgramChangeEvent) continue;
                            // Times are scaled and rounded, so tick 241 at factor 2 lands 482
                            // ticks after the pass starts.
                            long eventTime = repStart + (long)Math.Round(te.Time * toBuild);
                            // Events past the last bar line, such as a note-off for a note held
                            // over, are pulled back to the end of the pass. Their lower seq keeps
                            // them ahead of the next pass's events on that same tick.
                            if (eventTime > repEnd) eventTime = repEnd;
                            // A copy is made so the same source event can be reused for each
                            // repeat with its own time and channel. ToTrackChunk later overwrites
                            // its DeltaTime.
                            var clone = ev.Clone();
                            { var channelEvent = clone as ChannelEvent; if (channelEvent != null) channelEvent.Channel = fourBit; }
                            events.Add(Tuple.Create(eventTime, seq++, (MidiEvent)clone));
                        }
                        cursor = repEnd;
                    }
                }
                // projectEnd becomes the end of the longest track, counting any trailing rests.
                projectEnd = Math.Max(projectEnd, cursor);
                trackChunks.Add(ToTrackChunk(events));
                first = false;
            }

            // Placing this marker at projectEnd makes the conductor track last as long as the
            // longest track.
            global.Add(Tuple.Create(projectEnd, seq++, (MidiEvent)new MarkerEvent("End of Groove Chain")));

            // The conductor track comes first, followed by the note tracks in their usable order.
            var chunks = new List<MidiChunk> { ToTrackChunk(global) };
            chunks.AddRange(trackChunks);
            // The cast to short holds because buildTicks is the largest of values that were read
            // from the files' own tick divisions.
            var output = new MidiFile(chunks) { TimeDivision = new TicksPerQuarterNoteTimeDivision((short)buildTicks) };
            // Any existing file at outputPath is deleted first, and Write is also told to
            // overwrite.
            if (File.Exists(outputPath)) File.Delete(outputPath);
            output.Write(outputPath, true);
        }

        /// <summary>
        /// Sorts by absolute tick, then by sequence number, and turns each time into a delta. Ticks
        /// 0, 480 and 480 become deltas 0, 480 and 0. The DeltaTime of the passed events is changed
        /// in place.
        /// </summary>
        static TrackChunk ToTrackChunk(List<Tuple<long, long, MidiEvent>> events)
        {
            var chunk = new TrackChunk();
            long previous = 0;
            foreach (var e in events.OrderBy(x => x.Item1).ThenBy(x => x.Item2))
            {
                e.Item3.DeltaTime = e.Item1 - previous;
                previous = e.Item1;
                chunk.Events.Add(e.Item3);
            }
            return chunk;
        }

        // ------------------------------------------------------------------ parts of a song

        public class SongPart
        {
            /// <summary>
            /// A 1-based channel number, the way the user sees channels.
            /// </summary>
            public int Channel;
            public string Name = "";
            public int Program = -1; // initial program change from the file, -1 if not set
        }

        /// <summary>
        /// The channels a song's notes play on, one part per channel with its track's name and the
        /// first program change on that channel. Empty when it cannot be read.
        /// </summary>
        public static List<SongPart> SplitSongParts(string filePath)
        {
            // If reading fails partway, the parts found so far are returned, usually none.
            var parts = new List<SongPart>();
            try
            {
                MidiFile midiFile = MidiFile.Read(filePath, readingSettings);
                foreach (var chunk in midiFile.GetTrackChunks())
                {
                    // The part name is the first track-name event in the chunk, or "" when there
                    // is none.
                    string name = chunk.Events.OfType<SequenceTrackNameEvent>().Select(e => e.Text).FirstOrDefault() ?? "";
                    foreach (var on in chunk.Events.OfType<NoteOnEvent>())
                    {
                        int ch = on.Channel + 1;
                        // A note-on with velocity 0 acts as a note-off and is ignored. A channel
                        // is taken only from the first chunk that plays it, so that chunk supplies
                        // its name.
                        if (on.Velocity == 0 || parts.Any(x => x.Channel == ch)) continue;
                        // The program search stays within the same chunk and takes the first one
                        // on that channel, even if it comes after the note.
                        var pc = chunk.Events.OfType<ProgramChangeEvent>().FirstOrDefault(e => e.Channel == on.Channel);
                        parts.Add(new SongPart { Channel = ch, Name = name.Trim(), Program = pc != null ? pc.ProgramNumber : -1 });
                    }
                }
            }
            catch { }
            return parts;
        }

        /// <summary>True when a file has notes on more than one channel.</summary>
        public static bool IsMultiPart(string filePath)
        {
            // Reads the whole file on every call. An unreadable file yields no parts and therefore
            // false.
            return SplitSongParts(filePath).Count > 1;
        }

        /// <summary>
        /// Default track name for an added part - its part name, else its channel folder's name
        /// without the channel, "Drums" on channel 10, the GM name for its program, else the name
        /// of the folder the file sits in.
        /// </summary>
        public static string SuggestTrackName(GrooveChainItem item, int channel)
        {
            // Rests and items without a path get an empty name.
            if (item == null || item.IsRest || string.IsNullOrEmpty(item.FilePath)) return "";
            if (!string.IsNullOrWhiteSpace(item.PartName)) return item.PartName.Trim();
            string channelFolder = LoopChannelRules.ChannelFolderFor(item.FilePath);
            if (!string.IsNullOrEmpty(channelFolder))
            {
                string named = LoopChannelRules.NameWithoutChannel(Path.GetFileName(channelFolder));
                if (named.Length > 0) return named;
            }
            if (channel == 10) return "Drums";
            if (item.Program >= 0)
            {
                string gm = GmInstrumentNames.Describe(0, item.Program, true);
                if (!string.IsNullOrEmpty(gm)) return gm;
            }
            // Uses OriginalPath's result when it is not null, else the item's own path, and
            // returns the name of the folder that holds it.
            string source = LoopChannelRules.OriginalPath(item.FilePath) ?? item.FilePath;
            // Any error from an odd path gives an empty name instead of throwing.
            try { return Path.GetFileName(Path.GetDirectoryName(source)) ?? ""; }
            catch { return ""; }
        }

        /// <summary>
        /// The matching file in every other channel folder of the same library, as (path, channel)
        /// pairs - the first file in the same style folder whose name is a partner of this one.
        /// </summary>
        public static List<Tuple<string, int>> FindMatchingParts(string filePath)
        {
            // Expects the layout library\channel folder\style folder\file.mid and walks up three
            // levels from the source path.
            var found = new List<Tuple<string, int>>();
            try
            {
                string source = LoopChannelRules.OriginalPath(filePath) ?? filePath;
                string folder = Path.GetDirectoryName(source);
                string channelFolder = Path.GetDirectoryName(folder);
                string library = Path.GetDirectoryName(channelFolder);
                if (string.IsNullOrEmpty(library)) return found;
                // The file's own channel folder must give a channel, or no matches are looked for.
                if (LoopChannelRules.ChannelOfFolder(channelFolder) == null) return found;
                string style = Path.GetFileName(folder);
                string[] words = Path.GetFileNameWithoutExtension(source).Split(new[] { " - " }, StringSplitOptions.None);
                foreach (var channelDir in Directory.GetDirectories(library))
                {
                    // Skips the file's own channel folder, so only other channels are searched.
                    if (channelDir.Equals(channelFolder, StringComparison.OrdinalIgnoreCase)) continue;
                    var ch = LoopChannelRules.ChannelOfFolder(channelDir);
                    if (ch == null) continue;
                    string styleDir = Path.Combine(channelDir, style);
                    if (!Directory.Exists(styleDir)) continue;
                    // Only the first partner in Directory.GetFiles order is taken from each
                    // channel folder.
                    foreach (var f in Directory.GetFiles(styleDir, "*.mid"))
                    {
                        string[] otherWords = Path.GetFileNameWithoutExtension(f).Split(new[] { " - " }, StringSplitOptions.None);
                        if (!PartnerNames(words, otherWords)) continue;
                        found.Add(Tuple.Create(f, ch.Value));
                        break;
                    }
                }
            }
            catch { }
            // Any I/O error ends the search with whatever was found so far.
            return found;
        }

        // Names split at " - " are partners when every piece matches except the second, which must
        // differ yet either extend the other by more words or share all but its last word.
        static bool PartnerNames(string[] a, string[] b)
        {
            // Example: "Funk - Verse A - 1" and "Funk - Verse B - 1" are partners because both
            // second pieces drop to "Verse". "Funk - Verse - 1" and "Funk - Verse Fill - 1" are
            // partners because the second extends the first.
            if (a.Length != b.Length || a.Length < 2) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (i == 1)
                {
                    string x = a[1].Trim(), y = b[1].Trim();
                    // Identical second pieces mean the same part, not a partner.
                    if (x.Equals(y, StringComparison.OrdinalIgnoreCase)) return false;
                    bool extends = y.StartsWith(x + " ", StringComparison.OrdinalIgnoreCase) || x.StartsWith(y + " ", StringComparison.OrdinalIgnoreCase);
                    // The root must be non-empty, so one-word pieces such as "Verse" and "Chorus"
                    // cannot match just because both drop to "".
                    bool sameRoot = DropLastWord(x).Length > 0 && DropLastWord(x).Equals(DropLastWord(y), StringComparison.OrdinalIgnoreCase);
                    if (!extends && !sameRoot) return false;
                }
                else if (!a[i].Trim().Equals(b[i].Trim(), StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        /// <summary>
        /// "Verse A" becomes "Verse". A string with no space, or with its only space at the start,
        /// becomes "".
        /// </summary>
        static string DropLastWord(string s)
        {
            int i = s.LastIndexOf(' ');
            return i > 0 ? s.Substring(0, i) : "";
        }

        /// <summary>Channel fixed by the file's folder names, if any.</summary>
        public static int? ChannelFromFolderNames(string filePath)
        {
            return LoopChannelRules.ChannelFor(filePath);
        }

        /// <summary>
        /// Channel a file's notes are played on - the channel given by its folder names when there is
        /// one, else the channel most notes land on; 0 when it has no notes.
        /// </summary>
        public static int DetectLoopChannel(string filePath, MidiFile midiFile)
        {
            // A channel fixed by the folder names wins even when the notes play on another
            // channel.
            int? fromFolder = ChannelFromFolderNames(filePath);
            if (fromFolder.HasValue) return fromFolder.Value;
            var counts = new int[16];
            foreach (var on in midiFile.GetTrackChunks().SelectMany(c => c.Events).OfType<NoteOnEvent>())
                if (on.Velocity > 0) counts[on.Channel]++;
            int best = -1;
            for (int i = 0; i < 16; i++)
                if (counts[i] > 0 && (best < 0 || counts[i] > counts[best])) best = i;
            // Converts the zero-based index back to a 1-based channel number.
            return best < 0 ? 0 : best + 1;
        }

        // ------------------------------------------------------------------ helpers

        static readonly ReadingSettings readingSettings = new ReadingSettings { MissedEndOfTrackPolicy = MissedEndOfTrackPolicy.Ignore };

        /// <summary>
        /// The defaults are 480 ticks, 4/4 and 120 BPM (500000 microseconds per quarter). They are
        /// kept when the file lacks a usable value.
        /// </summary>
        class PartInfo
        {
            public long LengthTicks;
            public int Bars;
            public int TicksPerQuarter = DefaultTicksPerQuarter;
            public int Numerator = 4;
            public int Denominator = 4;
            public long MicrosecondsPerQuarter = 500000;
            public double Bpm = 120;
        }

        const int DefaultTicksPerQuarter = 480;

        static PartInfo GetPartInfo(MidiFile midiFile)
        {
            var info = new PartInfo();
            var tpq = midiFile.TimeDivision as TicksPerQuarterNoteTimeDivision;
            // SMPTE timing throws here, and Analyze and Build show this message as it stands.
            if (tpq == null) throw new NotSupportedException("uses SMPTE timing, which groove chains do not support");
            info.TicksPerQuarter = tpq.TicksPerQuarterNote > 0 ? tpq.TicksPerQuarterNote : DefaultTicksPerQuarter;

            var tempoMap = midiFile.GetTempoMap();
            try
            {
                // Only the signature and tempo at tick 0 are used, so later changes do not alter
                // the bar length. A failed lookup keeps the defaults.
                var ts = tempoMap.GetTimeSignatureAtTime(new MidiTimeSpan(0));
                if (ts != null && ts.Numerator > 0 && ts.Denominator > 0) { info.Numerator = ts.Numerator; info.Denominator = ts.Denominator; }
            }
            catch { }
            try
            {
                var tempo = tempoMap.GetTempoAtTime(new MidiTimeSpan(0));
                if (tempo != null && tempo.MicrosecondsPerQuarterNote > 0) { info.MicrosecondsPerQuarter = tempo.MicrosecondsPerQuarterNote; info.Bpm = tempo.BeatsPerMinute; }
            }
            catch { }

            // Length counts from the start of the last note, not its end, so a note held past a
            // bar line adds no bar.
            long lastNoteStart = -1;
            foreach (var te in midiFile.GetTimedEvents())
            {
                var note = te.Event as NoteOnEvent;
                if (note == null) continue;
                if (note.Velocity == 0) continue;
                if (te.Time > lastNoteStart) lastNoteStart = te.Time;
            }

            // A file with no sounding notes returns LengthTicks 0 and Bars 0, which callers treat
            // as empty.
            if (lastNoteStart < 0) return info;

            long barTicks = info.TicksPerQuarter * 4L * info.Numerator / info.Denominator;
            if (barTicks <= 0) barTicks = info.TicksPerQuarter * 4L;
            // At 480 ticks in 4/4 a bar is 1920 ticks. A last note at 3840 gives 3840/1920+1 = 3
            // bars, so LengthTicks is 5760.
            info.Bars = (int)(lastNoteStart / barTicks + 1);
            info.LengthTicks = info.Bars * barTicks;
            return info;
        }

        static TimeSignatureEvent MakeTimeSignature(int numerator, int denominator)
        {
            // Both values are cast to byte unchanged, as read from GetPartInfo.
            return new TimeSignatureEvent((byte)numerator, (byte)denominator);
        }
    }
}
