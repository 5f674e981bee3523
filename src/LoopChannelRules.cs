using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace MidiOrganize
{
    /// <summary>
    /// Maps MIDI files to loop channels by their folders and holds the source pane's
    /// MIDI bookmarks as fallback rules. For each folder, from the file's own folder
    /// upwards, the first of these wins:
    ///   1. A user rule for that folder.
    ///   2. A built-in rule for that folder.
    ///   3. A "(ch. N)" marker in the folder's name.
    /// Only when no ancestor matches are bookmarked folders consulted, again innermost first.
    /// Storage: FolderChannel.N = "channel|folderpath".
    /// </summary>
    public static class LoopChannelRules
    {
        /// <summary>
        /// Keys are compared ignoring case, so differently cased spellings of one Windows folder
        /// share a rule. Every key goes through Normalize first.
        /// </summary>
        private static readonly Dictionary<string, int> folderRules = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> builtInRules = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> bookmarkRules = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Accepts "(ch 3)", "(ch. 12)", "(Channel 5)" and "( CH.7 )". The one or two digits are
        /// range-checked by callers, so "(ch. 0)" and "(ch. 42)" give no channel.
        /// </summary>
        private static readonly Regex channelFolderPattern = new Regex(@"\(\s*ch(?:annel)?\.?\s*(\d{1,2})\s*\)", RegexOptions.IgnoreCase);

        /// <summary>Maps the sorter's temp copy back to its real path before folder rules
        /// are consulted; it returns the given path unchanged outside sort mode.</summary>
        public static Func<string, string> OriginalPath = p => p;

        /// <summary>
        /// Removes surrounding blanks and trailing separators, so "C:\Loops\" and "C:\Loops" map to
        /// one key. Blank or null input gives "", which callers treat as no folder.
        /// </summary>
        private static string Normalize(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
                return "";
            return folder.Trim().TrimEnd('\\', '/');
        }

        /// <summary>Channel assigned explicitly to this folder, if any.</summary>
        public static int? FolderRule(string folder)
        {
            int channel;
            return folderRules.TryGetValue(Normalize(folder), out channel) ? (int?)channel : null;
        }

        public static void SetFolderRule(string folder, int? channel)
        {
            var key = Normalize(folder);
            if (key.Length == 0)
                return;
            // A null or out-of-range channel clears the folder's rule instead of storing it, so
            // SetFolderRule(folder, null) deletes a rule.
            if (channel.HasValue && channel.Value >= 1 && channel.Value <= 16)
                folderRules[key] = channel.Value;
            else
                folderRules.Remove(key);
        }

        public static void SetBuiltInRule(string folder, int channel)
        {
            var key = Normalize(folder);
            if (key.Length > 0 && channel >= 1 && channel <= 16)
                builtInRules[key] = channel;
        }

        /// <summary>Channel for this exact folder, if any: a user rule, else a built-in
        /// rule, else a "(ch. N)" marker in the folder's own name.</summary>
        public static int? ChannelOfFolder(string folder)
        {
            var key = Normalize(folder);
            if (key.Length == 0)
                return null;
            int channel;
            if (folderRules.TryGetValue(key, out channel))
                return channel;
            if (builtInRules.TryGetValue(key, out channel))
                return channel;
            // Only the last path segment is searched, so a marker in a parent's name counts only
            // when the caller's upward walk reaches that parent.
            var match = channelFolderPattern.Match(Path.GetFileName(key));
            if (match.Success && int.TryParse(match.Groups[1].Value, out channel) && channel >= 1 && channel <= 16)
                return channel;
            return null;
        }

        public static void LoadFolderRules(Dictionary<string, string> settings)
        {
            folderRules.Clear();
            foreach (var kv in settings)
            {
                if (!kv.Key.StartsWith("FolderChannel.", StringComparison.OrdinalIgnoreCase))
                    continue;
                var sep = kv.Value.IndexOf('|');
                // Skips values that have no '|' or an empty channel part. Because the split is at
                // the first '|', the path part may contain further '|' characters.
                if (sep <= 0)
                    continue;
                int channel;
                if (int.TryParse(kv.Value.Substring(0, sep), out channel) && channel >= 1 && channel <= 16)
                    SetFolderRule(kv.Value.Substring(sep + 1), channel);
            }
        }

        public static void SaveFolderRules(Dictionary<string, string> settings)
        {
            // Every old FolderChannel.* key is removed first. Otherwise, after a save of three
            // rules followed by a save of two, "FolderChannel.3" would remain and be loaded again.
            // Numbering restarts at 1 with no gaps.
            var stale = new List<string>();
            foreach (var key in settings.Keys)
                if (key.StartsWith("FolderChannel.", StringComparison.OrdinalIgnoreCase))
                    stale.Add(key);
            foreach (var key in stale)
                settings.Remove(key);
            int index = 1;
            foreach (var rule in folderRules)
                settings["FolderChannel." + index++] = rule.Value + "|" + rule.Key;
        }

        /// <summary>Reads the source pane's bookmarks (MidiDir1.../MidiDirChannel1...)
        /// into the bookmark-rule table. Bookmarks whose channel is missing, non-numeric
        /// or outside 1..16 get no rule.</summary>
        public static void LoadBookmarkRules(Dictionary<string, string> settings)
        {
            bookmarkRules.Clear();
            // Bookmark slots are numbered 1 to 24.
            for (int i = 1; i <= 24; i++)
            {
                var folder = Utility.getSetting(settings, "MidiDir" + i, "").Trim();
                int displayedChannel;
                if (folder.Length > 0 && int.TryParse(Utility.getSetting(settings, "MidiDirChannel" + i, "").Trim(), out displayedChannel)
                    && displayedChannel >= 1 && displayedChannel <= 16)
                    bookmarkRules[Normalize(folder)] = displayedChannel;
            }
        }

        /// <summary>Innermost ancestor folder that has a channel of its own.</summary>
        public static string ChannelFolderFor(string filePath)
        {
            // The temp copy made by the sorter is mapped to its real path first, so the real
            // folders' rules apply to it.
            var path = ResolvePath(filePath);
            try
            {
                // GetDirectoryName returns null above the root, which ends the walk. Any exception
                // during the walk gives null.
                for (var dir = Path.GetDirectoryName(path); !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
                    if (ChannelOfFolder(dir).HasValue)
                        return dir;
            }
            catch { }
            return null;
        }

        /// <summary>Folder name with its channel marker removed for display, e.g.
        /// "Funky (ch. 3)" becomes "Funky".</summary>
        public static string NameWithoutChannel(string folderName)
        {
            return channelFolderPattern.Replace(folderName ?? "", "").Trim(' ', '-', '_');
        }

        private static string ResolvePath(string filePath)
        {
            // If the mapping returns null or throws, the path is used as given.
            try { return OriginalPath(filePath) ?? filePath; }
            catch { return filePath; }
        }

        /// <summary>Channel for a file: the innermost folder with a rule or marker wins,
        /// else the innermost bookmarked folder.</summary>
        public static int? ChannelFor(string filePath)
        {
            var path = ResolvePath(filePath);
            try
            {
                string dir;
                int? channel;
                // First pass: a rule or marker on any ancestor, however far up, beats a bookmark.
                // Example: for "A (ch. 2)\B\x.mid" with B bookmarked to 5, the result is 2.
                for (dir = Path.GetDirectoryName(path); !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
                {
                    channel = ChannelOfFolder(dir);
                    if (channel.HasValue)
                        return channel;
                }
                // Bookmarks stand in only when no ancestor has a rule or marker.
                for (dir = Path.GetDirectoryName(path); !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
                {
                    int bookmarkChannel;
                    if (bookmarkRules.TryGetValue(Normalize(dir), out bookmarkChannel))
                        return bookmarkChannel;
                }
            }
            catch { }
            return null;
        }
    }
}
