// Stand-in for Melanchall.DryWetMidi (not served here): events at absolute times, and the tempo
// map that turns ticks into time. Only times in ticks (MidiTimeSpan) are supported.
using System;
using System.Collections.Generic;
using System.Linq;
using Melanchall.DryWetMidi.Core;

namespace Melanchall.DryWetMidi.Interaction
{
    public interface ITimeSpan { }

    public sealed class MidiTimeSpan : ITimeSpan
    {
        public MidiTimeSpan(long timeSpan) { TimeSpan = timeSpan; }
        public long TimeSpan { get; }

        internal static long TicksOf(ITimeSpan time)
        {
            var midi = time as MidiTimeSpan;
            if (midi == null) throw new NotSupportedException("Only MIDI ticks (MidiTimeSpan) are supported.");
            return midi.TimeSpan;
        }
    }

    public sealed class TimedEvent
    {
        public TimedEvent(MidiEvent midiEvent, long time) { Event = midiEvent; Time = time; }
        public MidiEvent Event { get; }
        /// <summary>Ticks from the start of the file.</summary>
        public long Time { get; }
    }

    public static class TimedEventsManagingUtilities
    {
        /// <summary>Every event of every track chunk at its absolute time, in time order; events at
        /// the same time keep their chunk's order.</summary>
        public static ICollection<TimedEvent> GetTimedEvents(this MidiFile file)
        {
            var all = new List<TimedEvent>();
            foreach (var chunk in file.GetTrackChunks())
            {
                long time = 0;
                foreach (var e in chunk.Events)
                {
                    time += e.DeltaTime;
                    all.Add(new TimedEvent(e, time));
                }
            }
            return all.OrderBy(e => e.Time).ToList();
        }
    }

    public sealed class Tempo
    {
        public static readonly Tempo Default = new Tempo(500000);
        /// <summary>
        /// A zero or negative value is accepted here, while the library's Tempo constructor throws
        /// on one.
        /// </summary>
        public Tempo(long microsecondsPerQuarterNote) { MicrosecondsPerQuarterNote = microsecondsPerQuarterNote; }
        public long MicrosecondsPerQuarterNote { get; }
        public double BeatsPerMinute { get { return 60000000.0 / MicrosecondsPerQuarterNote; } }
    }

    public sealed class TimeSignature
    {
        public static readonly TimeSignature Default = new TimeSignature(4, 4);
        public TimeSignature(int numerator, int denominator) { Numerator = numerator; Denominator = denominator; }
        public int Numerator { get; }
        public int Denominator { get; }
    }

    public sealed class TempoMap
    {
        private readonly int ticksPerQuarterNote;
        private readonly List<Tuple<long, Tempo>> tempos = new List<Tuple<long, Tempo>>();
        private readonly List<Tuple<long, TimeSignature>> timeSignatures = new List<Tuple<long, TimeSignature>>();

        internal TempoMap(MidiFile file)
        {
            var tpq = file.TimeDivision as TicksPerQuarterNoteTimeDivision;
            // A file whose division is not a positive ticks-per-quarter count, SMPTE included, is
            // timed here at 96 ticks per quarter note, while the library's tempo map handles SMPTE
            // divisions as they are.
            ticksPerQuarterNote = tpq != null && tpq.TicksPerQuarterNote > 0 ? tpq.TicksPerQuarterNote : 96;
            foreach (var te in file.GetTimedEvents())
            {
                if (te.Event is SetTempoEvent tempo)
                    tempos.Add(Tuple.Create(te.Time, new Tempo(tempo.MicrosecondsPerQuarterNote)));
                else if (te.Event is TimeSignatureEvent ts)
                    timeSignatures.Add(Tuple.Create(te.Time, new TimeSignature(ts.Numerator, ts.Denominator)));
            }
        }

        public Tempo GetTempoAtTime(ITimeSpan time)
        {
            return AtTime(tempos, MidiTimeSpan.TicksOf(time)) ?? Tempo.Default;
        }

        public TimeSignature GetTimeSignatureAtTime(ITimeSpan time)
        {
            return AtTime(timeSignatures, MidiTimeSpan.TicksOf(time)) ?? TimeSignature.Default;
        }

        private static T AtTime<T>(List<Tuple<long, T>> changes, long ticks) where T : class
        {
            return changes.LastOrDefault(c => c.Item1 <= ticks)?.Item2;
        }

        /// <summary>Microseconds from the start to a tick, each stretch at its own tempo.</summary>
        internal double ToMicroseconds(long ticks)
        {
            double micros = 0;
            long at = 0;
            long perQuarter = Tempo.Default.MicrosecondsPerQuarterNote;
            foreach (var change in tempos.Where(c => c.Item1 < ticks))
            {
                micros += (change.Item1 - at) * (double)perQuarter / ticksPerQuarterNote;
                at = change.Item1;
                perQuarter = change.Item2.MicrosecondsPerQuarterNote;
            }
            return micros + (ticks - at) * (double)perQuarter / ticksPerQuarterNote;
        }

        /// <summary>The tick reached after the given microseconds from the start.</summary>
        internal long ToTicks(double micros)
        {
            long at = 0;
            long perQuarter = Tempo.Default.MicrosecondsPerQuarterNote;
            double atMicros = 0;
            foreach (var change in tempos)
            {
                double changeMicros = atMicros + (change.Item1 - at) * (double)perQuarter / ticksPerQuarterNote;
                if (changeMicros > micros) break;
                at = change.Item1;
                atMicros = changeMicros;
                perQuarter = change.Item2.MicrosecondsPerQuarterNote;
            }
            return at + (long)((micros - atMicros) * ticksPerQuarterNote / perQuarter);
        }
    }

    public static class TempoMapManagingUtilities
    {
        public static TempoMap GetTempoMap(this MidiFile file) { return new TempoMap(file); }
    }
}
