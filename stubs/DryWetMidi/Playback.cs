// Stand-in for Melanchall.DryWetMidi's player (not served here): plays a file's channel and system
// exclusive events to an output device on its own thread, timed from their ticks by the file's
// tempo map and scaled by Speed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;

namespace Melanchall.DryWetMidi.Multimedia
{
    public delegate NotePlaybackData NoteCallback(NotePlaybackData rawNoteData, long rawTime, long rawLength, TimeSpan playbackTime);

    public delegate MidiEvent EventCallback(MidiEvent rawEvent, long rawTime, TimeSpan playbackTime);

    public static class PlaybackUtilities
    {
        public static Playback GetPlayback(this MidiFile midiFile, IOutputDevice outputDevice)
        {
            return new Playback(midiFile, outputDevice);
        }
    }

    public class Playback : IDisposable
    {
        private readonly List<TimedEvent> events;
        private readonly double[] micros;
        // For each note on, the index of the note off that ends it; notes sent so far by their note on.
        private readonly Dictionary<int, int> noteOffOf = new Dictionary<int, int>();
        private readonly Dictionary<int, NotePlaybackData> sounding = new Dictionary<int, NotePlaybackData>();
        private readonly IOutputDevice outputDevice;
        private readonly TempoMap tempoMap;
        private readonly object sync = new object();
        private Thread thread;
        private volatile bool running;
        private double position;    // microseconds into the file
        private int next;           // index of the next event to play
        private double speed = 1;

        internal Playback(MidiFile midiFile, IOutputDevice outputDevice)
        {
            this.outputDevice = outputDevice;
            tempoMap = midiFile.GetTempoMap();
            events = midiFile.GetTimedEvents().Where(e => e.Event is ChannelEvent || e.Event is SysExEvent).ToList();
            micros = events.Select(e => tempoMap.ToMicroseconds(e.Time)).ToArray();
            var open = new Dictionary<int, Queue<int>>();
            for (int i = 0; i < events.Count; i++)
            {
                var on = events[i].Event as NoteOnEvent;
                var off = events[i].Event as NoteOffEvent;
                if (on == null && off == null) continue;
                int key = on != null ? on.Channel * 128 + on.NoteNumber : off.Channel * 128 + off.NoteNumber;
                Queue<int> starts;
                if (!open.TryGetValue(key, out starts)) open[key] = starts = new Queue<int>();
                if (on != null) starts.Enqueue(i);
                else if (starts.Count > 0) noteOffOf[starts.Dequeue()] = i;
            }
        }

        public NoteCallback NoteCallback { get; set; }
        public EventCallback EventCallback { get; set; }
        public event EventHandler Finished;

        public double Speed
        {
            get { return speed; }
            set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException(nameof(value), value, "Speed must be above zero.");
                speed = value;
            }
        }

        public void Start()
        {
            if (running) return;
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "Playback" };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
            thread = null;
        }

        public void MoveToTime(ITimeSpan time)
        {
            long ticks = MidiTimeSpan.TicksOf(time);
            lock (sync)
            {
                position = tempoMap.ToMicroseconds(ticks);
                next = events.FindIndex(e => e.Time >= ticks);
                if (next < 0) next = events.Count;
            }
        }

        public TTimeSpan GetCurrentTime<TTimeSpan>() where TTimeSpan : ITimeSpan
        {
            // Only MidiTimeSpan can be asked for here: any other type argument fails the cast with
            // InvalidCastException, while the library converts the current time to the requested
            // type.
            lock (sync) return (TTimeSpan)(ITimeSpan)new MidiTimeSpan(tempoMap.ToTicks(position));
        }

        public void Dispose() { Stop(); }

        private void Run()
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            bool finished = false;
            while (running && !finished)
            {
                lock (sync)
                {
                    double now = clock.Elapsed.TotalMilliseconds * 1000;
                    position += (now - last) * speed;
                    last = now;
                    while (next < events.Count && micros[next] <= position) Play(next++);
                    finished = next >= events.Count;
                }
                if (!finished) Thread.Sleep(1);
            }
            if (!finished) return;
            running = false;
            Finished?.Invoke(this, EventArgs.Empty);
        }

        private void Play(int index)
        {
            var timed = events[index];
            var playbackTime = TimeSpan.FromTicks((long)(position * 10));
            NotePlaybackData note;
            if (timed.Event is NoteOnEvent on)
            {
                int offIndex;
                bool paired = noteOffOf.TryGetValue(index, out offIndex);
                var off = paired ? (NoteOffEvent)events[offIndex].Event : null;
                note = new NotePlaybackData(on.NoteNumber, on.Velocity, off != null ? off.Velocity : default(SevenBitNumber), on.Channel);
                // The callback's answer is used for both ends of the note; null leaves the note out.
                if (NoteCallback != null) note = NoteCallback(note, timed.Time, paired ? events[offIndex].Time - timed.Time : 0, playbackTime);
                if (note == null) return;
                if (paired) sounding[offIndex] = note;
                outputDevice.SendEvent(new NoteOnEvent(note.NoteNumber, note.Velocity) { Channel = note.Channel });
                return;
            }
            if (timed.Event is NoteOffEvent)
            {
                // The end of a note that was left out, or whose start was skipped, is not sent.
                if (!sounding.TryGetValue(index, out note)) return;
                sounding.Remove(index);
                outputDevice.SendEvent(new NoteOffEvent(note.NoteNumber, note.OffVelocity) { Channel = note.Channel });
                return;
            }
            var midiEvent = timed.Event.Clone();
            if (EventCallback != null) midiEvent = EventCallback(midiEvent, timed.Time, playbackTime);
            if (midiEvent != null) outputDevice.SendEvent(midiEvent);
        }
    }
}
