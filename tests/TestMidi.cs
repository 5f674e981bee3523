/*
 * Shared helpers for the tests. They make fresh temporary folders, single MIDI events, track
 * chunks from absolute tick times, and whole files at a chosen resolution. They also make simple
 * one-note-a-beat loops, find named controls inside windows, and wait while keeping the window
 * message loop running. Because the tests share static state, the assembly attribute makes them
 * run one after another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;
using Xunit;

// LoopChannelRules, the environment and the console are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidiOrganize.Tests
{
    /// <summary>Makes the MIDI files, folders and window steps the tests need.</summary>
    static class TestMidi
    {
        public static string NewFolder()
        {
            // A new GUID-named folder under the system temp path keeps each test's files apart;
            // the folder is never removed.
            string folder = Path.Combine(Path.GetTempPath(), "MidiOrganizeTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static NoteOnEvent On(int channel, int note, int velocity = 100)
        {
            return new NoteOnEvent((SevenBitNumber)(byte)note, (SevenBitNumber)(byte)velocity) { Channel = (FourBitNumber)(byte)channel };
        }

        public static NoteOffEvent Off(int channel, int note)
        {
            return new NoteOffEvent((SevenBitNumber)(byte)note, (SevenBitNumber)0) { Channel = (FourBitNumber)(byte)channel };
        }

        public static ControlChangeEvent Cc(int channel, int controller, int value)
        {
            return new ControlChangeEvent((SevenBitNumber)(byte)controller, (SevenBitNumber)(byte)value) { Channel = (FourBitNumber)(byte)channel };
        }

        public static ProgramChangeEvent Program(int channel, int program)
        {
            return new ProgramChangeEvent((SevenBitNumber)(byte)program) { Channel = (FourBitNumber)(byte)channel };
        }

        /// <summary>A track chunk of events at absolute ticks.</summary>
        public static TrackChunk Track(params (long Time, MidiEvent Event)[] events)
        {
            TrackChunk chunk = new TrackChunk();
            long previous = 0;
            // OrderBy is stable, so events given at the same tick keep the order they were passed
            // in.
            foreach (var e in events.OrderBy(x => x.Time))
            {
                // The delta is set on the event object itself, so one event object must not be
                // passed twice.
                e.Event.DeltaTime = e.Time - previous;
                previous = e.Time;
                chunk.Events.Add(e.Event);
            }
            return chunk;
        }

        public static string Write(string path, short ticksPerQuarter, params TrackChunk[] chunks)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The final argument lets an existing file at the path be overwritten.
            new MidiFile(chunks) { TimeDivision = new TicksPerQuarterNoteTimeDivision(ticksPerQuarter) }.Write(path, true);
            return path;
        }

        /// <summary>A loop of one note a beat on the channel, for the given number of 4/4 bars at 480 ticks.</summary>
        public static string Loop(string path, int channel, int bars, int program = -1)
        {
            // Each beat gets an on at beat × 480 and an off 240 ticks later. For 2 bars that is 8
            // notes, the last off at 3600. The long literal keeps the products in long.
            var events = Enumerable.Range(0, bars * 4).SelectMany(beat => new (long, MidiEvent)[] { (beat * 480L, On(channel, 60)), (beat * 480L + 240, Off(channel, 60)) }).ToList();
            // The program goes first at tick 0, and the stable sort keeps it ahead of the first
            // note-on at tick 0.
            if (program >= 0) events.Insert(0, (0L, Program(channel, program)));
            return Write(path, 480, Track(events.ToArray()));
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // The search covers nested controls, and Single fails unless exactly one control has
            // the name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Runs the window messages until the condition holds, failing after a few seconds.</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                // DoEvents lets timers and callbacks on the window thread run while the condition
                // is polled every 10 ms.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
