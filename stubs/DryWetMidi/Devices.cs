// Stand-in for Melanchall.DryWetMidi's MIDI devices, which these machines lack:
// - "Stand-in MIDI In" is listed while the environment variable MIDI_IN_STANDIN names a file. Once
//   listening, each line appended to that file is one MIDI message in hex bytes ("B0 40 7F").
// - "Stand-in MIDI Out" writes each event it is sent as one line to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;

namespace Melanchall.DryWetMidi.Multimedia
{
    public sealed class MidiEventReceivedEventArgs : EventArgs
    {
        public MidiEventReceivedEventArgs(MidiEvent midiEvent) { Event = midiEvent; }

        public MidiEvent Event { get; }
    }

    public sealed class InputDevice : IDisposable
    {
        private const string StandInVariable = "MIDI_IN_STANDIN";
        private readonly string path;
        private Thread thread;
        private volatile bool listening;

        private InputDevice(string path)
        {
            this.path = path;
            Name = "Stand-in MIDI In";
        }

        public string Name { get; }
        public event EventHandler<MidiEventReceivedEventArgs> EventReceived;

        public static ICollection<InputDevice> GetAll()
        {
            string file = Environment.GetEnvironmentVariable(StandInVariable);
            return string.IsNullOrEmpty(file) ? new List<InputDevice>() : new List<InputDevice> { new InputDevice(file) };
        }

        public static InputDevice GetByName(string name)
        {
            var device = GetAll().FirstOrDefault(d => d.Name == name);
            if (device == null) throw new ArgumentException("There is no MIDI input device '" + name + "'.", nameof(name));
            return device;
        }

        public void StartEventsListening()
        {
            if (listening) return;
            // Only lines written from now on are messages.
            long start = File.Exists(path) ? new FileInfo(path).Length : 0;
            listening = true;
            thread = new Thread(() => Follow(start)) { IsBackground = true, Name = Name };
            thread.Start();
        }

        public void StopEventsListening()
        {
            listening = false;
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
            thread = null;
        }

        public void Dispose() { StopEventsListening(); }

        private void Follow(long offset)
        {
            string pending = "";
            while (listening)
            {
                if (File.Exists(path))
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        stream.Seek(offset, SeekOrigin.Begin);
                        var bytes = new byte[Math.Max(0, stream.Length - offset)];
                        int read = stream.Read(bytes, 0, bytes.Length);
                        offset += read;
                        pending += Encoding.ASCII.GetString(bytes, 0, read);
                    }
                    int end;
                    while ((end = pending.IndexOf('\n')) >= 0)
                    {
                        var midiEvent = Parse(pending.Substring(0, end));
                        pending = pending.Substring(end + 1);
                        if (midiEvent != null && EventReceived != null) EventReceived(this, new MidiEventReceivedEventArgs(midiEvent));
                    }
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>A channel message from a line of hex bytes; null for a line that is not one.</summary>
        private static MidiEvent Parse(string line)
        {
            var bytes = new List<int>();
            foreach (string part in line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int value;
                if (!int.TryParse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) return null;
                bytes.Add(value);
            }
            if (bytes.Count == 0) return null;
            return ChannelEvent.FromBytes(bytes[0], bytes.Count > 1 ? bytes[1] : 0, bytes.Count > 2 ? bytes[2] : 0);
        }
    }

    public interface IOutputDevice : IDisposable
    {
        void SendEvent(MidiEvent midiEvent);
    }

    public sealed class OutputDevice : IOutputDevice
    {
        private OutputDevice() { Name = "Stand-in MIDI Out"; }

        public string Name { get; }

        /// <summary>
        /// This list always holds this one device, even on a machine with no MIDI output, whereas
        /// the library lists the system's real output devices.
        /// </summary>
        public static ICollection<OutputDevice> GetAll() { return new List<OutputDevice> { new OutputDevice() }; }

        public void SendEvent(MidiEvent midiEvent) { Console.Out.WriteLine(midiEvent); }

        /// <summary>
        /// Dispose releases nothing here; the library's OutputDevice closes its system handle.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class NotePlaybackData
    {
        public NotePlaybackData(SevenBitNumber noteNumber, SevenBitNumber velocity, SevenBitNumber offVelocity, FourBitNumber channel)
        {
            NoteNumber = noteNumber;
            Velocity = velocity;
            OffVelocity = offVelocity;
            Channel = channel;
        }

        public SevenBitNumber NoteNumber { get; }
        public SevenBitNumber Velocity { get; }
        public SevenBitNumber OffVelocity { get; }
        public FourBitNumber Channel { get; }
    }
}
