/*
 * Keeps a 16-channel mixer state and rewrites the playback stream through it. ProcessEvent
 * intercepts volume, pan, reverb and chorus control changes. For each one it records the file's
 * value, adopts that value as the effective one unless the user has overridden it, and returns a
 * new control change carrying the effective value. ProcessNote drops notes on inaudible channels,
 * shifts non-drum notes by the master key shift, and scales velocity. Overrides, mute and solo
 * belong to the user and survive ResetFileTrackedValues. The file and effective arrays are plain
 * fields, while masterLevel and masterKeyShift are volatile.
 */
using System;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Multimedia;

namespace MidiOrganize
{
    /// <summary>
    /// State of the software channel strip for 16 MIDI channels: the values the file
    /// sets, the user's overrides, mute/solo, master level and key shift. Control
    /// changes and notes pass through here on their way to the output, so the
    /// effective values replace the file's ones.
    /// </summary>
    public class MidiMixerState
    {
        /// <summary>
        /// Returns every file-tracked value to its default, and does the same to each effective
        /// value whose override is off. Overrides, mute, solo and the master settings are left
        /// alone. A Program value of -1 means no program change has been seen yet.
        /// </summary>
        public void ResetFileTrackedValues()
        {
            for (int i = 0; i < Channels; i++)
            {
                FileVolume[i] = DefaultVolume;
                FilePan[i] = DefaultPan;
                FileReverb[i] = DefaultReverb;
                FileChorus[i] = 0;
                if (!VolumeOverride[i]) Volume[i] = DefaultVolume;
                if (!PanOverride[i]) Pan[i] = DefaultPan;
                if (!ReverbOverride[i]) Reverb[i] = DefaultReverb;
                if (!ChorusOverride[i]) Chorus[i] = 0;
                Program[i] = -1;
                ChannelUsed[i] = false;
                LastNoteTick[i] = 0;
                LastNoteVelocity[i] = 0;
            }
        }

        /// <summary>
        /// Clears all four overrides on one channel and copies back the file's last values, so the
        /// effective values follow the file again. Channel must be 0..15, since nothing here checks
        /// the index.
        /// </summary>
        public void ReleaseChannel(int channel)
        {
            VolumeOverride[channel] = false;
            PanOverride[channel] = false;
            ReverbOverride[channel] = false;
            ChorusOverride[channel] = false;
            Volume[channel] = FileVolume[channel];
            Pan[channel] = FilePan[channel];
            Reverb[channel] = FileReverb[channel];
            Chorus[channel] = FileChorus[channel];
        }

        public readonly int[] Volume = new int[Channels];   // 0..127 effective
        public readonly int[] Pan = new int[Channels];      // 0..127, 64 = centre
        public readonly int[] Reverb = new int[Channels];   // 0..127 effective
        public readonly int[] Chorus = new int[Channels];   // 0..127 effective (defaults 0 = off)
        public readonly int[] FileVolume = new int[Channels];
        public readonly int[] FilePan = new int[Channels];
        public readonly int[] FileReverb = new int[Channels];
        public readonly int[] FileChorus = new int[Channels];
        public readonly bool[] VolumeOverride = new bool[Channels];
        public readonly bool[] PanOverride = new bool[Channels];
        public readonly bool[] ReverbOverride = new bool[Channels];
        public readonly bool[] ChorusOverride = new bool[Channels];
        public readonly bool[] Mute = new bool[Channels];
        public readonly bool[] Solo = new bool[Channels];
        public readonly int[] Program = new int[Channels]; // -1 = none seen this file
        public readonly int[] LastNoteTick = new int[Channels];
        public readonly int[] LastNoteVelocity = new int[Channels];
        public readonly bool[] ChannelUsed = new bool[Channels];
        public const int Channels = 16;
        /// <summary>
        /// Index 9 is MIDI channel 10 in 1-based numbering, the General MIDI percussion channel,
        /// which ProcessNote exempts from key shift.
        /// </summary>
        public const int DrumChannelIndex = 9;
        public const int DefaultVolume = 100;
        public const int DefaultPan = 64;
        public const int DefaultReverb = 40;
        public const int DefaultChorus = 0;
        public const int DefaultMasterLevel = 127;
        public const int CcVolume = 7;
        public const int CcPan = 10;
        public const int CcReverb = 91;
        public const int CcChorus = 93;
        public const int CcAllSoundOff = 120;
        public const int CcAllNotesOff = 123;

        // Volatile: ProcessNote/ProcessEvent run on the player's own thread while
        // the UI thread writes these.
        private volatile int masterLevel = DefaultMasterLevel;
        private volatile int masterKeyShift = 0;

        /// <summary>
        /// ResetFileTrackedValues fills the file and effective values first, because ResetAll's
        /// ReleaseChannel copies the effective values from the file arrays.
        /// </summary>
        public MidiMixerState()
        {
            ResetFileTrackedValues();
            ResetAll();
        }

        public int MasterLevel
        {
            get { return masterLevel; }
            // A level of 127 leaves channel volumes unscaled, and 0 silences them through
            // EffectiveVolume.
            set { masterLevel = Clamp(value, 0, DefaultMasterLevel); }
        }

        /// <summary>Semitones added to every non-drum note.</summary>
        public int MasterKeyShift
        {
            get { return masterKeyShift; }
            set { masterKeyShift = Clamp(value, -24, 24); }
        }

        /// <summary>
        /// Scans all 16 Solo flags on every read, and IsAudible reads it once per note.
        /// </summary>
        public bool AnySolo
        {
            get
            {
                for (int i = 0; i < Channels; i++)
                    if (Solo[i]) return true;
                return false;
            }
        }

        /// <summary>
        /// Mute beats solo. When any channel is soloed, only soloed channels sound, so with channel
        /// 2 soloed a note on channel 3 is dropped.
        /// </summary>
        public bool IsAudible(int channel)
        {
            if (Mute[channel]) return false;
            return !AnySolo || Solo[channel];
        }

        /// <summary>
        /// Scales the channel volume by master level. For example, volume 100 at master 64 gives
        /// 100 × 64/127 ≈ 50.39, which rounds to 50.
        /// </summary>
        public int EffectiveVolume(int channel)
        {
            return Clamp((int)Math.Round(Volume[channel] * (masterLevel / 127.0)), 0, DefaultMasterLevel);
        }

        public bool HasAnyOverride(int channel)
        {
            return VolumeOverride[channel] || PanOverride[channel] || ReverbOverride[channel] || ChorusOverride[channel];
        }

        public void ResetAll()
        {
            for (int i = 0; i < Channels; i++)
            {
                ReleaseChannel(i);
                Mute[i] = false;
                Solo[i] = false;
            }
            masterLevel = DefaultMasterLevel;
            masterKeyShift = 0;
        }

        /// <summary>
        /// True whenever the master level is below 127, because the setter clamps it to at most
        /// 127.
        /// </summary>
        public bool MasterNeedsApplying
        {
            get { return masterLevel != DefaultMasterLevel; }
        }

        /// <summary>
        /// Only CC 7 is scaled by master level. Pan, reverb and chorus go out at their effective
        /// values unchanged, other controllers pass through as they are, and a program change is
        /// only recorded before the original event is returned.
        /// </summary>
        public MidiEvent ProcessEvent(MidiEvent midiEvent)
        {
            ControlChangeEvent cc = midiEvent as ControlChangeEvent;
            if (cc != null)
            {
                int ch = cc.Channel;
                int ctrl = cc.ControlNumber;
                int val = cc.ControlValue;
                if (ctrl == CcVolume)
                {
                    FileVolume[ch] = val;
                    if (!VolumeOverride[ch])
                        Volume[ch] = val;
                    return MakeCc(ch, CcVolume, EffectiveVolume(ch));
                }
                if (ctrl == CcPan)
                {
                    FilePan[ch] = val;
                    if (!PanOverride[ch])
                        Pan[ch] = val;
                    return MakeCc(ch, CcPan, Pan[ch]);
                }
                if (ctrl == CcReverb)
                {
                    FileReverb[ch] = val;
                    if (!ReverbOverride[ch])
                        Reverb[ch] = val;
                    return MakeCc(ch, CcReverb, Reverb[ch]);
                }
                if (ctrl == CcChorus)
                {
                    FileChorus[ch] = val;
                    if (!ChorusOverride[ch])
                        Chorus[ch] = val;
                    return MakeCc(ch, CcChorus, Chorus[ch]);
                }
                return midiEvent;
            }

            ProgramChangeEvent pc = midiEvent as ProgramChangeEvent;
            if (pc != null)
            {
                Program[pc.Channel] = pc.ProgramNumber;
            }
            return midiEvent;
        }

        /// <summary>
        /// ChannelUsed is set before the audibility check, so muted channels still count as used,
        /// and a null return means the note is not played. velocityScale127 of 127 keeps velocity
        /// as it is; with velocity 100 and scale 64 the result is 50.
        /// </summary>
        public NotePlaybackData ProcessNote(NotePlaybackData rawNoteData, int velocityScale127)
        {
            int ch = rawNoteData.Channel;
            ChannelUsed[ch] = true;
            if (!IsAudible(ch))
                return null;

            int note = rawNoteData.NoteNumber;
            if (ch != DrumChannelIndex)
            {
                note += masterKeyShift;
                // For example, note 120 with a key shift of +12 gives 132, so the note is dropped.
                if (note < 0 || note > 127)
                    return null; // outside the MIDI range altogether: silence, not a wrapped pitch
            }
            int vel = (int)Math.Round(rawNoteData.Velocity * (velocityScale127 / 127.0));
            // The lower bound of 1 keeps a scaled note from becoming velocity 0, which MIDI treats
            // as a note-off.
            vel = Clamp(vel, 1, DefaultMasterLevel);
            LastNoteVelocity[ch] = vel;
            // Stores Environment.TickCount in milliseconds, so LastNoteTick is a wall-clock time
            // rather than a MIDI tick.
            LastNoteTick[ch] = Environment.TickCount;
            // Only the note number and velocity change; the off velocity and channel are copied
            // from the raw data.
            return new NotePlaybackData((SevenBitNumber)(byte)note, (SevenBitNumber)(byte)vel, rawNoteData.OffVelocity, rawNoteData.Channel);
        }

        public static ControlChangeEvent MakeCc(int channel, int controller, int value)
        {
            // Every argument is clamped first, so each cast to the seven-bit or four-bit type
            // receives a value in range.
            return new ControlChangeEvent((SevenBitNumber)(byte)Clamp(controller, 0, 127), (SevenBitNumber)(byte)Clamp(value, 0, 127)) { Channel = (FourBitNumber)(byte)Clamp(channel, 0, 15) };
        }

        /// <summary>
        /// Assumes min &lt;= max, and returns min for anything below it.
        /// </summary>
        public static int Clamp(int v, int min, int max)
        {
            return v < min ? min : (v > max ? max : v);
        }
    }
}
