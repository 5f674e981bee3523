// Stand-in for Melanchall.DryWetMidi (not served here): a Standard MIDI File as chunks of events
// with delta times. The file format itself is handed on to NAudio.Midi.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Na = NAudio.Midi;

namespace Melanchall.DryWetMidi.Core
{
    public enum MissedEndOfTrackPolicy { Abort, Ignore }

    public sealed class ReadingSettings
    {
        public MissedEndOfTrackPolicy MissedEndOfTrackPolicy { get; set; }
    }

    public abstract class TimeDivision { }

    public sealed class TicksPerQuarterNoteTimeDivision : TimeDivision
    {
        public TicksPerQuarterNoteTimeDivision() : this(96) { }
        public TicksPerQuarterNoteTimeDivision(short ticksPerQuarterNote) { TicksPerQuarterNote = ticksPerQuarterNote; }
        public short TicksPerQuarterNote { get; }
    }

    /// <summary>Frames and subframes per second; read, never written.</summary>
    public sealed class SmpteTimeDivision : TimeDivision
    {
        internal SmpteTimeDivision() { }
    }

    public abstract class MidiChunk { }

    public sealed class EventsCollection : Collection<MidiEvent> { }

    public sealed class TrackChunk : MidiChunk
    {
        public EventsCollection Events { get; } = new EventsCollection();
    }

    public static class TrackChunkUtilities
    {
        public static IEnumerable<TrackChunk> GetTrackChunks(this MidiFile file)
        {
            return file.Chunks.OfType<TrackChunk>();
        }
    }

    public sealed class MidiFile
    {
        private static readonly FieldInfo sysexData = typeof(Na.SysexEvent).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance);

        public MidiFile() { }
        public MidiFile(IEnumerable<MidiChunk> chunks) { Chunks.AddRange(chunks); }

        /// <summary>
        /// Internal here, while the library's MidiFile exposes its Chunks collection publicly.
        /// </summary>
        internal List<MidiChunk> Chunks { get; } = new List<MidiChunk>();
        public TimeDivision TimeDivision { get; set; } = new TicksPerQuarterNoteTimeDivision();

        public static MidiFile Read(string filePath, ReadingSettings settings = null)
        {
            bool strict = settings == null || settings.MissedEndOfTrackPolicy == MissedEndOfTrackPolicy.Abort;
            var source = new Na.MidiFile(filePath, strict);
            var file = new MidiFile();
            // The division's top bit marks SMPTE timing, which NAudio reads as plain ticks.
            if ((source.DeltaTicksPerQuarterNote & 0x8000) != 0)
                file.TimeDivision = new SmpteTimeDivision();
            else
                file.TimeDivision = new TicksPerQuarterNoteTimeDivision((short)source.DeltaTicksPerQuarterNote);
            for (int t = 0; t < source.Tracks; t++)
            {
                var chunk = new TrackChunk();
                long previous = 0;
                foreach (var e in source.Events[t])
                {
                    var converted = FromNAudio(e);
                    if (converted == null) continue;
                    converted.DeltaTime = e.AbsoluteTime - previous;
                    previous = e.AbsoluteTime;
                    chunk.Events.Add(converted);
                }
                file.Chunks.Add(chunk);
            }
            return file;
        }

        public void Write(string filePath, bool overwriteFile = false)
        {
            var tpq = TimeDivision as TicksPerQuarterNoteTimeDivision;
            // The library can also write files with an SMPTE division; this stub writes only ticks
            // per quarter note.
            if (tpq == null) throw new NotSupportedException("Only ticks-per-quarter-note files can be written.");
            if (!overwriteFile && File.Exists(filePath)) throw new IOException("File '" + filePath + "' already exists.");
            var chunks = this.GetTrackChunks().ToList();
            // A single track chunk is written as format 0 here, while the library's Write uses
            // format 1 (multi-track) by default, whatever the number of chunks.
            var output = new Na.MidiEventCollection(chunks.Count > 1 ? 1 : 0, tpq.TicksPerQuarterNote);
            foreach (var chunk in chunks)
            {
                var track = output.AddTrack();
                long time = 0;
                foreach (var e in chunk.Events)
                {
                    time += e.DeltaTime;
                    var converted = ToNAudio(e, time);
                    if (converted != null) track.Add(converted);
                }
                track.Add(new Na.MetaEvent(Na.MetaEventType.EndTrack, 0, time));
            }
            Na.MidiFile.Export(filePath, output);
        }

        private static MidiEvent FromNAudio(Na.MidiEvent e)
        {
            if (e.CommandCode < Na.MidiCommandCode.Sysex)
            {
                int message = e.GetAsShortMessage();
                return ChannelEvent.FromBytes(message & 0xFF, (message >> 8) & 0xFF, (message >> 16) & 0xFF);
            }
            if (e is Na.SysexEvent)
                return new NormalSysExEvent((byte[])sysexData.GetValue(e));
            if (e is Na.TempoEvent tempo)
                return new SetTempoEvent(tempo.MicrosecondsPerQuarterNote);
            if (e is Na.TimeSignatureEvent ts)
                return new TimeSignatureEvent((byte)ts.Numerator, (byte)(1 << ts.Denominator));
            if (e is Na.TextEvent text && text.MetaEventType == Na.MetaEventType.SequenceTrackName)
                return new SequenceTrackNameEvent(text.Text);
            if (e is Na.TextEvent marker && marker.MetaEventType == Na.MetaEventType.Marker)
                return new MarkerEvent(marker.Text);
            // End of track and the meta events the program does not use.
            return null;
        }

        private static Na.MidiEvent ToNAudio(MidiEvent e, long time)
        {
            Na.MidiEvent converted = null;
            if (e is ChannelEvent channelEvent)
                converted = Na.MidiEvent.FromRawMessage(channelEvent.ToShortMessage());
            else if (e is SysExEvent sysex)
                return new SysExOut(time, sysex.Data);
            else if (e is SetTempoEvent tempo)
                return new Na.TempoEvent((int)tempo.MicrosecondsPerQuarterNote, time);
            else if (e is TimeSignatureEvent ts)
                return new Na.TimeSignatureEvent(time, ts.Numerator, (int)Math.Round(Math.Log(ts.Denominator, 2)), 24, 8);
            else if (e is SequenceTrackNameEvent name)
                return new Na.TextEvent(name.Text, Na.MetaEventType.SequenceTrackName, time);
            else if (e is MarkerEvent marker)
                return new Na.TextEvent(marker.Text, Na.MetaEventType.Marker, time);
            if (converted != null) converted.AbsoluteTime = time;
            return converted;
        }

        /// <summary>A system exclusive message written as F0, its length and its data.</summary>
        private sealed class SysExOut : Na.MidiEvent
        {
            private readonly byte[] data;

            public SysExOut(long time, byte[] data) : base(time, 1, Na.MidiCommandCode.Sysex) { this.data = data ?? new byte[0]; }

            public override void Export(ref long absoluteTime, BinaryWriter writer)
            {
                base.Export(ref absoluteTime, writer);
                WriteVarInt(writer, data.Length);
                writer.Write(data);
            }
        }
    }
}
