/*
 * Turns General MIDI program numbers into instrument names for display. Describe picks a channel's
 * label from its index, its last program (negative when none was seen) and whether it played.
 */
namespace MidiOrganize
{
    /// <summary>The 128 General MIDI instruments, by 0-based program number.</summary>
    public static class GmInstrumentNames
    {
        /// <summary>
        /// Each name's array position is its program number, e.g. index 0 is "Acoustic Grand Piano"
        /// and 40 is "Violin".
        /// </summary>
        private static readonly string[] names =
        {
            "Acoustic Grand Piano", "Bright Acoustic Piano", "Electric Grand Piano", "Honky-tonk Piano",
            "Electric Piano 1", "Electric Piano 2", "Harpsichord", "Clavinet",
            "Celesta", "Glockenspiel", "Music Box", "Vibraphone",
            "Marimba", "Xylophone", "Tubular Bells", "Dulcimer",
            "Drawbar Organ", "Percussive Organ", "Rock Organ", "Church Organ",
            "Reed Organ", "Accordion", "Harmonica", "Tango Accordion",
            "Acoustic Guitar (nylon)", "Acoustic Guitar (steel)", "Electric Guitar (jazz)", "Electric Guitar (clean)",
            "Electric Guitar (muted)", "Overdriven Guitar", "Distortion Guitar", "Guitar Harmonics",
            "Acoustic Bass", "Electric Bass (finger)", "Electric Bass (pick)", "Fretless Bass",
            "Slap Bass 1", "Slap Bass 2", "Synth Bass 1", "Synth Bass 2",
            "Violin", "Viola", "Cello", "Contrabass",
            "Tremolo Strings", "Pizzicato Strings", "Orchestral Harp", "Timpani",
            "String Ensemble 1", "String Ensemble 2", "Synth Strings 1", "Synth Strings 2",
            "Choir Aahs", "Voice Oohs", "Synth Voice", "Orchestra Hit",
            "Trumpet", "Trombone", "Tuba", "Muted Trumpet",
            "French Horn", "Brass Section", "Synth Brass 1", "Synth Brass 2",
            "Soprano Sax", "Alto Sax", "Tenor Sax", "Baritone Sax",
            "Oboe", "English Horn", "Bassoon", "Clarinet",
            "Piccolo", "Flute", "Recorder", "Pan Flute",
            "Blown Bottle", "Shakuhachi", "Whistle", "Ocarina",
            "Lead 1 (square)", "Lead 2 (sawtooth)", "Lead 3 (calliope)", "Lead 4 (chiff)",
            "Lead 5 (charang)", "Lead 6 (voice)", "Lead 7 (fifths)", "Lead 8 (bass + lead)",
            "Pad 1 (new age)", "Pad 2 (warm)", "Pad 3 (polysynth)", "Pad 4 (choir)",
            "Pad 5 (bowed)", "Pad 6 (metallic)", "Pad 7 (halo)", "Pad 8 (sweep)",
            "FX 1 (rain)", "FX 2 (soundtrack)", "FX 3 (crystal)", "FX 4 (atmosphere)",
            "FX 5 (brightness)", "FX 6 (goblins)", "FX 7 (echoes)", "FX 8 (sci-fi)",
            "Sitar", "Banjo", "Shamisen", "Koto",
            "Kalimba", "Bagpipe", "Fiddle", "Shanai",
            "Tinkle Bell", "Agogo", "Steel Drums", "Woodblock",
            "Taiko Drum", "Melodic Tom", "Synth Drum", "Reverse Cymbal",
            "Guitar Fret Noise", "Breath Noise", "Seashore", "Bird Tweet",
            "Telephone Ring", "Helicopter", "Applause", "Gunshot"
        };

        /// <summary>The instrument's name; "" for a number outside 0-127.</summary>
        public static string Name(int program)
        {
            // Bounded by the array's length, so Name(128) and Name(-1) both give "".
            return program >= 0 && program < names.Length ? names[program] : "";
        }

        /// <summary>
        /// What a channel plays: "Drums" on channel index 9, else its program's instrument. A
        /// channel that has played nothing and had no program change shows nothing; one that
        /// plays before any program change sounds the General MIDI default, program 0.
        /// </summary>
        public static string Describe(int channelIndex, int program, bool used)
        {
            // A negative program means no program change was seen. Channel 3 with program -1 and
            // used false gives "". This check comes before the drum test, so an idle drum channel
            // shows nothing as well.
            if (!used && program < 0) return "";
            // A drum channel that played or had a program change shows "Drums" whatever its
            // program is.
            if (channelIndex == MidiMixerState.DrumChannelIndex) return "Drums";
            // A channel that played without a program change falls back to 0, e.g. channel 2 with
            // -1 and used true gives "Acoustic Grand Piano".
            return Name(program >= 0 ? program : 0);
        }
    }
}
