// Stand-in for Melanchall.DryWetMidi (not served here): the 7-bit and 4-bit numbers of MIDI
// messages, with the casts the program makes.
using System;

namespace Melanchall.DryWetMidi.Common
{
    /// <summary>
    /// Unlike the library's struct, this one has no MinValue or MaxValue fields and no parsing
    /// members.
    /// </summary>
    public struct SevenBitNumber
    {
        private readonly byte value;

        public SevenBitNumber(byte value)
        {
            if (value > 127) throw new ArgumentOutOfRangeException(nameof(value), value, "Value is out of range for a seven-bit number.");
            this.value = value;
        }

        public static explicit operator SevenBitNumber(byte number) { return new SevenBitNumber(number); }
        public static implicit operator byte(SevenBitNumber number) { return number.value; }
        public override string ToString() { return value.ToString(); }
    }

    public struct FourBitNumber
    {
        private readonly byte value;

        public FourBitNumber(byte value)
        {
            if (value > 15) throw new ArgumentOutOfRangeException(nameof(value), value, "Value is out of range for a four-bit number.");
            this.value = value;
        }

        public static explicit operator FourBitNumber(byte number) { return new FourBitNumber(number); }
        public static implicit operator byte(FourBitNumber number) { return number.value; }
        public override string ToString() { return value.ToString(); }
    }
}
