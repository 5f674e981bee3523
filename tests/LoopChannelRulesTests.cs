/*
 * Checks how a loop's channel is chosen from its folders. An explicit folder rule, a built-in rule
 * and a "(ch n)" marker in a folder's name are tried for each folder, innermost folder first.
 * Bookmark channels apply only when no folder gives one. The folder rules also have to survive a
 * save and reload through the settings dictionary. The rules are static and shared by the process,
 * so each test works in folders of its own.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace MidiOrganize.Tests
{
    public class LoopChannelRulesTests
    {
        [Fact]
        public void RuleBeatsBuiltInBeatsMarkerInnermostFolderFirst()
        {
            string root = TestMidi.NewFolder();
            string marked = Path.Combine(root, "Lib (ch. 4)");
            // With no rule set, the channel is read from the marker in the folder name.
            Assert.Equal(4, LoopChannelRules.ChannelFor(Path.Combine(marked, "a.mid")));
            LoopChannelRules.SetBuiltInRule(marked, 5);
            Assert.Equal(5, LoopChannelRules.ChannelFor(Path.Combine(marked, "a.mid")));
            LoopChannelRules.SetFolderRule(marked, 6);
            // For one folder a folder rule beats a built-in rule, which beats the marker.
            Assert.Equal(6, LoopChannelRules.ChannelFor(Path.Combine(marked, "a.mid")));

            // An inner folder's marker beats an outer folder's rule.
            Assert.Equal(3, LoopChannelRules.ChannelFor(Path.Combine(marked, "Sub (ch 3)", "a.mid")));
            Assert.Equal(Path.Combine(marked, "Sub (ch 3)"), LoopChannelRules.ChannelFolderFor(Path.Combine(marked, "Sub (ch 3)", "a.mid")));
            // Channel 42 is out of range, so the marker is ignored and no channel results.
            Assert.Null(LoopChannelRules.ChannelFor(Path.Combine(root, "Bad (ch. 42)", "a.mid")));
        }

        [Fact]
        public void AnyFolderChannelBeatsABookmark()
        {
            string root = TestMidi.NewFolder();
            string underMarker = Path.Combine(root, "Outer (ch. 7)", "Inner");
            string plain = Path.Combine(root, "Plain", "Inner");
            // Bookmarks come as numbered pairs of folder and channel keys.
            LoopChannelRules.LoadBookmarkRules(new Dictionary<string, string>
            {
                { "MidiDir1", underMarker }, { "MidiDirChannel1", "9" },
                { "MidiDir2", plain }, { "MidiDirChannel2", "11" },
                { "MidiDir3", root }, { "MidiDirChannel3", "17" },
            });
            // The marker on an outer folder beats the bookmark channel 9 set on the inner folder.
            Assert.Equal(7, LoopChannelRules.ChannelFor(Path.Combine(underMarker, "a.mid")));
            Assert.Equal(11, LoopChannelRules.ChannelFor(Path.Combine(plain, "a.mid")));
            // The bookmark channel 17 is out of range, so it gives no channel.
            Assert.Null(LoopChannelRules.ChannelFor(Path.Combine(root, "a.mid")));
        }

        [Fact]
        public void FolderRulesAreSavedToTheSettingsAndLoadedBack()
        {
            string folder = TestMidi.NewFolder();
            // The first rule is stored with a trailing backslash, and the second sits under a key
            // number that leaves gaps.
            var settings = new Dictionary<string, string> { { "FolderChannel.1", "4|" + folder + "\\" }, { "FolderChannel.9", "1|" + folder + "x" } };
            LoopChannelRules.LoadFolderRules(settings);
            LoopChannelRules.SetFolderRule(folder + "x", null);
            LoopChannelRules.SaveFolderRules(settings);
            // The removed rule is gone, the keys are renumbered from 1, and the trailing separator
            // is dropped from the saved folder.
            Assert.Equal(new Dictionary<string, string> { { "FolderChannel.1", "4|" + folder } }, settings);

            // Loading an empty dictionary clears the rules loaded before it.
            LoopChannelRules.LoadFolderRules(new Dictionary<string, string>());
            Assert.Null(LoopChannelRules.FolderRule(folder));
            LoopChannelRules.LoadFolderRules(settings);
            // Folder lookups ignore letter case.
            Assert.Equal(4, LoopChannelRules.FolderRule(folder.ToUpperInvariant()));
        }
    }
}
