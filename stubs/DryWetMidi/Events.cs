// Stand-in for Melanchall.DryWetMidi (not served here): the MIDI events the program reads,
// makes, plays and receives. A channel event keeps its status and two data bytes, so it can be
// made from and turned into the bytes of a MIDI message in one place.
using System;
using Melanchall.DryWetMidi.Common;

namespace Melanchall.DryWetMidi.Core
{
    public abstract class MidiEvent
    {
        /// <summary>Ticks since the previous event of the track chunk.</summary>
        public long DeltaTime { get; set; }

        public MidiEvent Clone() { return (MidiEvent)MemberwiseClone(); }
    }

    public abstract class ChannelEvent : MidiEvent
    {
        internal readonly byte Status;
        internal byte Data1, Data2;

        internal ChannelEvent(byte status) { Status = status; }

        public FourBitNumber Channel { get; set; }

        /// <summary>Program change and channel aftertouch carry one data byte, the others two.</summary>
        internal bool HasTwoDataBytes { get { return Status != 0xC0 && Status != 0xD0; } }

        /// <summary>The event for a channel message, or null for any other status. A note on with
        /// velocity 0 is read as a note off.</summary>
        internal static ChannelEvent FromBytes(int status, int data1, int data2)
        {
            ChannelEvent e;
            switch (status & 0xF0)
            {
                case 0x80: e = new NoteOffEvent(); break;
                case 0x90: e = data2 == 0 ? (ChannelEvent)new NoteOffEvent() : new NoteOnEvent(); break;
                case 0xA0: e = new NoteAftertouchEvent(); break;
                case 0xB0: e = new ControlChangeEvent(); break;
                case 0xC0: e = new ProgramChangeEvent(); break;
                case 0xD0: e = new ChannelAftertouchEvent(); break;
                case 0xE0: e = new PitchBendEvent(); break;
                default: return null;
            }
            e.Channel = (FourBitNumber)(byte)(status & 0x0F);
            e.Data1 = (byte)(data1 & 0x7F);
            e.Data2 = (byte)(data2 & 0x7F);
            return e;
        }

        /// <summary>Status, first and second data byte packed low byte first.</summary>
        internal int ToShortMessage()
        {
            return (Status | Channel) | (Data1 << 8) | ((HasTwoDataBytes ? Data2 : 0) << 16);
        }

        public override string ToString()
        {
            return GetType().Name.Replace("Event", "") + " ch " + (Channel + 1) + " " + Data1 + (HasTwoDataBytes ? " " + Data2 : "");
        }
    }

    public sealed class NoteOnEvent : ChannelEvent
    {
        public NoteOnEvent() : base(0x90) { }
        public NoteOnEvent(SevenBitNumber noteNumber, SevenBitNumber velocity) : this() { Data1 = noteNumber; Data2 = velocity; }
        public SevenBitNumber NoteNumber { get { return (SevenBitNumber)Data1; } set { Data1 = value; } }
        public SevenBitNumber Velocity { get { return (SevenBitNumber)Data2; } set { Data2 = value; } }
    }

    public sealed class NoteOffEvent : ChannelEvent
    {
        public NoteOffEvent() : base(0x80) { }
        public NoteOffEvent(SevenBitNumber noteNumber, SevenBitNumber velocity) : this() { Data1 = noteNumber; Data2 = velocity; }
        public SevenBitNumber NoteNumber { get { return (SevenBitNumber)Data1; } set { Data1 = value; } }
        public SevenBitNumber Velocity { get { return (SevenBitNumber)Data2; } set { Data2 = value; } }
    }

    public sealed class NoteAftertouchEvent : ChannelEvent
    {
        public NoteAftertouchEvent() : base(0xA0) { }
    }

    public sealed class ControlChangeEvent : ChannelEvent
    {
        public ControlChangeEvent() : base(0xB0) { }
        public ControlChangeEvent(SevenBitNumber controlNumber, SevenBitNumber controlValue) : this() { Data1 = controlNumber; Data2 = controlValue; }
        public SevenBitNumber ControlNumber { get { return (SevenBitNumber)Data1; } set { Data1 = value; } }
        public SevenBitNumber ControlValue { get { return (SevenBitNumber)Data2; } set { Data2 = value; } }
    }

    public sealed class ProgramChangeEvent : ChannelEvent
    {
        public ProgramChangeEvent() : base(0xC0) { }
        public ProgramChangeEvent(SevenBitNumber programNumber) : this() { Data1 = programNumber; }
        public SevenBitNumber ProgramNumber { get { return (SevenBitNumber)Data1; } set { Data1 = value; } }
    }

    public sealed class ChannelAftertouchEvent : ChannelEvent
    {
        public ChannelAftertouchEvent() : base(0xD0) { }
    }

    public sealed class PitchBendEvent : ChannelEvent
    {
        public PitchBendEvent() : base(0xE0) { }
    }

    public abstract class SysExEvent : MidiEvent
    {
        /// <summary>The bytes after the opening F0, up to and with the closing F7.</summary>
        public byte[] Data { get; set; }

        public override string ToString() { return "SysEx F0 " + BitConverter.ToString(Data ?? new byte[0]).Replace('-', ' '); }
    }

    public sealed class NormalSysExEvent : SysExEvent
    {
        public NormalSysExEvent(byte[] data) { Data = data; }
    }

    public abstract class BaseTextEvent : MidiEvent
    {
        public string Text { get; set; }
    }

    public sealed class SequenceTrackNameEvent : BaseTextEvent
    {
        public SequenceTrackNameEvent(string text) { Text = text; }
    }

    public sealed class MarkerEvent : BaseTextEvent
    {
        public MarkerEvent(string text) { Text = text; }
    }

    public sealed class SetTempoEvent : MidiEvent
    {
        public SetTempoEvent(long microsecondsPerQuarterNote) { MicrosecondsPerQuarterNote = microsecondsPerQuarterNote; }
        public long MicrosecondsPerQuarterNote { get; set; }
    }

    public sealed class TimeSignatureEvent : MidiEvent
    {
        /// <summary>The denominator is the plain note value: 4 for quarters, 8 for eighths.</summary>
        public TimeSignatureEvent(byte numerator, byte denominator) { Numerator = numerator; Denominator = denominator; }
        public byte Numerator { get; set; }
        public byte Denominator { get; set; }
    }
}
