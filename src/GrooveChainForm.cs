/*
 * Lays out MIDI loop files and rests as blocks on numbered tracks, then turns the layout into one
 * chain file and plays it. GrooveChainItem holds one block and GrooveChainTrack one lane of blocks
 * in play order. GrooveChainForm owns the list of tracks and hands that same list object to
 * GrooveTimeline, which draws it and turns mouse, key and file-drop input into callbacks and
 * events. Each callback changes the shared list and then calls RefreshTracks, which rebuilds the
 * grid and resizes the timeline. A ruler click writes the chain file with GrooveChainBuilder,
 * works out where each of its bars begins, plays it through the main window, and a timer moves the
 * playhead line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;
using Melanchall.DryWetMidi.Multimedia;

namespace MidiOrganize
{
    /// <summary>
    /// One block on a chain track: either a MIDI loop file or a built-in
    /// rest of a given number of bars.
    /// </summary>
    public class GrooveChainItem
    {
        public string FilePath;
        public bool IsRest;       // a built-in rest (silence) block; no file involved
        /// <summary>
        /// Rests are always valid, so they count towards TotalBars and StartBarOf like readable
        /// loops.
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// Length of one run of the block; for a loop the drawn and counted length is this times
        /// Repeats.
        /// </summary>
        public int Bars;
        public int LoopChannel;   // 1-based, 0 = all channels
        public int ChannelFilter; // 1-16; 0 keeps every channel
        /// <summary>How many times this block plays in a row, back to
        /// back, as set by dragging its right edge in the chain view.</summary>
        public int Repeats = 1;
        /// <summary>
        /// Shown on the block and in its tooltip in place of the bar count when IsValid is false.
        /// </summary>
        public string Problem = "";
        /// <summary>
        /// These three defaults only appear in the hover tooltip of a valid loop, as in "4 bars,
        /// 4/4, 120 BPM".
        /// </summary>
        public int TimeSigNumerator = 4;
        public int TimeSigDenominator = 4;
        public double Bpm = 120;
        public int Program = -1;    // GM program, 0-based, -1 = none
        /// <summary>
        /// Set for blocks cut from a multi-part file; when not empty it is added to the block title
        /// and the tooltip.
        /// </summary>
        public string PartName = "";

        /// <summary>
        /// A bars value of 0 or less becomes 1, so MakeRest(0) gives a one-bar rest.
        /// </summary>
        public static GrooveChainItem MakeRest(int bars)
        {
            return new GrooveChainItem
            {
                IsRest = true, IsValid = true, Bars = Math.Max(1, bars), FilePath = ""
            };
        }

        /// <summary>
        /// Every field is a value type or a string, so this shallow copy gives a block that can be
        /// edited without touching the original.
        /// </summary>
        public GrooveChainItem Clone() { return (GrooveChainItem)MemberwiseClone(); }

        /// <summary>
        /// A rest is valid but not playable, so it cannot be double-clicked to play or used with
        /// Add Matching.
        /// </summary>
        public bool IsPlayableLoop { get { return IsValid && !IsRest; } }
        public string FileName { get { return IsRest ? "Rest" : Path.GetFileName(FilePath); } }

        public string FolderName
        {
            get
            {
                if (IsRest) return "";
                // For a path such as C:\Loops\Funk\a.mid this gives "Funk"; any exception from the
                // path calls gives an empty name instead.
                try { return Path.GetFileName(Path.GetDirectoryName(FilePath)); }
                catch { return ""; }
            }
        }

        public string TimeSignatureText { get { return TimeSigNumerator + "/" + TimeSigDenominator; } }
    }

    /// <summary>
    /// One lane of the chain: its blocks in play order, plus the channel, name and program shown in
    /// the grid.
    /// </summary>
    public class GrooveChainTrack
    {
        public int Number;             // 1-based for display
        public int Channel = 10;       // display channel
        /// <summary>
        /// Decides whether InsertBlock may take the channel from a dropped loop; set by a grid edit
        /// or by the first loop that names a channel.
        /// </summary>
        public bool ChannelSet = false;
        public string Name = "";
        /// <summary>
        /// Guards the name from InsertBlock's suggested name once it has been typed in the grid.
        /// </summary>
        public bool NameEdited = false;
        public int Program = -1;       // 0-based GM program
        /// <summary>
        /// Guards the program from InsertBlock in the same way once it has been picked in the grid.
        /// </summary>
        public bool ProgramEdited = false;
        public readonly List<GrooveChainItem> Items = new List<GrooveChainItem>();

        public GrooveChainTrack(int number) { Number = number; }

        public int TotalBars
        {
            // Unreadable loops add nothing. For example, a 4-bar loop repeated 3 times plus a
            // 2-bar rest gives 4*3 + 2 = 14.
            get { return Items.Where(i => i.IsValid).Sum(i => i.Bars * Math.Max(1, i.Repeats)); }
        }

        public bool HasPlayableItems { get { return Items.Any(i => i.IsPlayableLoop); } }

        /// <summary>Called after the last block on a track is removed. The
        /// track goes back to "channel not set yet" and, unless they have been
        /// set by hand, loses its name and program too.</summary>
        public void ResetAfterEmptied()
        {
            ChannelSet = false;
            if (!NameEdited) Name = "";
            if (!ProgramEdited) Program = -1;
        }

        /// <summary>
        /// The bar, from the very start of the song, where item <paramref name="index"/>
        /// begins. Only usable blocks count towards it.
        /// </summary>
        public int StartBarOf(int index)
        {
            // For blocks [4 bars x2, unreadable, 1-bar rest], StartBarOf(2) is 8, because the
            // unreadable block adds nothing. On screen that block is drawn two bars wide, so the
            // drawn position can differ from this count. An index past the end counts every block.
            int bars = 0;
            for (int i = 0; i < index && i < Items.Count; i++)
                if (Items[i].IsValid) bars += Items[i].Bars * Math.Max(1, Items[i].Repeats);
            return bars;
        }

        /// <summary>
        /// The blocks are cloned one by one, so editing the copy's blocks leaves this track's
        /// blocks unchanged.
        /// </summary>
        public GrooveChainTrack Clone()
        {
            GrooveChainTrack copy = new GrooveChainTrack(Number)
            {
                Channel = Channel, ChannelSet = ChannelSet, Name = Name, NameEdited = NameEdited,
                Program = Program, ProgramEdited = ProgramEdited
            };
            foreach (GrooveChainItem item in Items) copy.Items.Add(item.Clone());
            return copy;
        }
    }

    /// <summary>
    /// Draws the ruler, one lane per track and the playhead, and reports edits through events and
    /// single-handler callbacks. It changes the shared blocks itself only when resizing a right
    /// edge.
    /// </summary>
    public class GrooveTimeline : Control
    {
        public const int RulerHeight = 22;
        public const int LaneHeight = 88;
        /// <summary>
        /// Bar b begins at x = 4 + 32*b; the ruler, hit tests and drawing all use this mapping.
        /// </summary>
        public const int PixelsPerBar = 32;
        private const int LeftPad = 4;
        /// <summary>
        /// Width in pixels, left of a block's right edge, that grabs the edge for resizing rather
        /// than the block for moving.
        /// </summary>
        private const int EdgeGrab = 6;

        /// <summary>
        /// The control is never narrower than this many bars, even with no blocks.
        /// </summary>
        public const int MinBars = 100;

        public event EventHandler SelectionChanged;
        public event KeyEventHandler DeletePressed;
        public event EventHandler EditStarting;
        public event EventHandler RepeatsChanged;
        /// <summary>
        /// Mouse-down point, used to tell a click from the start of a drag.
        /// </summary>
        private Point moveStart;
        public Action<int, int, List<string>> FilesDropped;          // track, insert index, files whose order doesn't matter
        public Action<int, int, int, int, bool> BlockMoved;          // fromTrack, fromIndex, toTrack, insert index, copy
        public Action<int, int> BlockDoubleClicked;                   // track, index
        public Action<int> RulerClicked;                              // bar

        /// <summary>
        /// The same list object the form owns, since SetTracks keeps the reference, so the form's
        /// changes show on the next paint.
        /// </summary>
        private List<GrooveChainTrack> tracks = new List<GrooveChainTrack>();
        /// <summary>
        /// Both are -1 together when nothing is selected.
        /// </summary>
        private int selectedTrack = -1;
        private int selectedIndex = -1;
        /// <summary>
        /// Insert position marked during a file drop or a block move; -1 hides the marker.
        /// </summary>
        private int dropTrack = -1, dropIndex = -1;
        private bool resizing = false;
        private int resizeTrack = -1, resizeIndex = -1;
        /// <summary>
        /// pendingMove is set on mouse-down over a block, and moving once the pointer has gone past
        /// the system drag size.
        /// </summary>
        private bool pendingMove = false, moving = false;
        private int moveTrack = -1, moveIndex = -1;
        private double playheadBar = -1;
        private readonly ToolTip hoverTip = new ToolTip();
        /// <summary>
        /// Last tooltip text set, so SetToolTip is called only when the text changes.
        /// </summary>
        private string hoverText = "";

        public GrooveTimeline()
        {
            // Painting is done entirely in OnPaint with double buffering. Selectable lets the
            // control take focus so the arrow and Delete keys reach it.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            AllowDrop = true;
            BackColor = Color.White;
            Font = new Font("Microsoft Sans Serif", 7.5f);
        }

        public void SetTracks(List<GrooveChainTrack> chainTracks)
        {
            tracks = chainTracks;
            UpdateExtent();
        }

        public int SelectedTrack { get { return selectedTrack; } }
        public int SelectedIndex { get { return selectedIndex; } }

        /// <summary>
        /// The bar currently being heard, or -1 for no playhead line. Drawn
        /// from this control, driven by whoever owns the playback, so this
        /// control needn't know anything about MIDI output.
        /// </summary>
        public double PlayheadBar
        {
            get { return playheadBar; }
            set
            {
                // Changes smaller than 0.01 bar, about a third of a pixel at 32 pixels per bar,
                // are ignored to save repaints.
                if (Math.Abs(value - playheadBar) < 0.01) return;
                int oldX = PlayheadX(playheadBar);
                playheadBar = value;
                int newX = PlayheadX(playheadBar);
                // Only 5-pixel strips around the old and new line are repainted, enough for the
                // 2-pixel playhead pen, not the whole control.
                if (oldX >= 0) Invalidate(new Rectangle(oldX - 2, 0, 5, Height));
                if (newX >= 0) Invalidate(new Rectangle(newX - 2, 0, 5, Height));
            }
        }

        private int PlayheadX(double bar)
        {
            // Bar 2.5 gives 4 + round(80) = 84; a negative bar gives -1, meaning no line.
            return bar < 0 ? -1 : LeftPad + (int)Math.Round(bar * PixelsPerBar);
        }

        public void SelectBlock(int track, int index)
        {
            // Any out-of-range pair becomes "no selection". SelectionChanged is raised even when
            // the selection did not change.
            if (track < 0 || track >= tracks.Count || index < 0 || index >= tracks[track].Items.Count)
            {
                track = -1; index = -1;
            }
            selectedTrack = track; selectedIndex = index;
            Invalidate();
            if (track >= 0) ScrollBlockIntoView(track, index);
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Call after any change to blocks or tracks, since size and scroll range come only from
        /// here.
        /// </summary>
        public void UpdateExtent()
        {
            int maxRight = LeftPad;
            for (int t = 0; t < tracks.Count; t++)
            {
                List<Rectangle> blocks = GetBlocks(t);
                if (blocks.Count > 0) maxRight = Math.Max(maxRight, blocks[blocks.Count - 1].Right);
            }
            int viewWidth = Parent != null ? Parent.ClientSize.Width : Width;
            // 100 bars * 32 + 4 + 1 = 3205 pixels at least.
            viewWidth = Math.Max(viewWidth, MinBars * PixelsPerBar + LeftPad + 1); // always room for 100 bars
            // Keeps 256 pixels (8 bars) of empty room past the longest lane for dropping onto its
            // end.
            Width = Math.Max(viewWidth, maxRight + 256);
            Height = RulerHeight + LaneHeight * Math.Max(1, tracks.Count);
            Invalidate();
        }

        // A rest takes its own length, a usable loop its bars times its
        // repeats, and a loop we've not been able to read two bars.
        private static int BlockBars(GrooveChainItem item)
        {
            if (item.IsRest) return Math.Max(1, item.Bars);
            // An unreadable loop still gets two bars of width so it can be seen, selected and
            // deleted.
            return item.IsValid ? item.Bars * Math.Max(1, item.Repeats) : 2;
        }

        /// <summary>
        /// Rectangles are rebuilt from Items on each call, so they always match the current list.
        /// Each rectangle is 2 pixels narrower than its slot, leaving a gap, and inset 6 pixels top
        /// and bottom in its lane.
        /// </summary>
        private List<Rectangle> GetBlocks(int t)
        {
            List<Rectangle> blocks = new List<Rectangle>();
            int x = LeftPad;
            int y = RulerHeight + t * LaneHeight + 6;
            foreach (GrooveChainItem item in tracks[t].Items)
            {
                // A valid loop with Bars of 0 would give 0 here; the Max keeps it one bar wide.
                // Example: a 4-bar loop x2 is 256 wide, drawn 254, and the next block starts at x
                // = 260.
                int width = Math.Max(1, BlockBars(item)) * PixelsPerBar;
                blocks.Add(new Rectangle(x, y, width - 2, LaneHeight - 12));
                x += width;
            }
            return blocks;
        }

        /// <summary>
        /// Null when the parent is not a scrolling container; the scroll helpers then do nothing.
        /// </summary>
        private ScrollableControl Host { get { return Parent as ScrollableControl; } }

        private void ScrollBlockIntoView(int track, int index)
        {
            ScrollableControl host = Host;
            if (host == null) return;
            List<Rectangle> blocks = GetBlocks(track);
            if (index < 0 || index >= blocks.Count) return;
            Rectangle r = blocks[index];
            // AutoScrollPosition reads as negative when scrolled but is set with positive values,
            // hence the sign change here and the positive Point below.
            int viewLeft = -host.AutoScrollPosition.X;
            int viewRight = viewLeft + host.ClientSize.Width;
            if (r.Left < viewLeft || r.Right > viewRight)
                host.AutoScrollPosition = new Point(Math.Max(0, r.Left - 20), 0);
        }

        /// <summary>Brings the playhead back into the window if it has run
        /// off the side, so the end of a longer song is still visible.</summary>
        public void FollowPlayhead()
        {
            ScrollableControl host = Host;
            int x = PlayheadX(playheadBar);
            // No scrolling during a move or resize, so the view does not shift under the mouse.
            if (host == null || x < 0 || moving || resizing) return;
            int viewLeft = -host.AutoScrollPosition.X;
            int viewRight = viewLeft + host.ClientSize.Width;
            // Scrolls once the line is within 30 pixels of the right edge, bringing it back 40
            // pixels from the left.
            if (x < viewLeft || x > viewRight - 30)
                host.AutoScrollPosition = new Point(Math.Max(0, x - 40), 0);
        }

        private int LaneAt(int y)
        {
            if (y < RulerHeight) return -1;
            // For example y = 22 + 88 + 10 = 120 gives lane 1; the ruler and space below the last
            // lane give -1.
            int lane = (y - RulerHeight) / LaneHeight;
            return lane >= 0 && lane < tracks.Count ? lane : -1;
        }

        private int InsertIndexAt(int track, int x)
        {
            List<Rectangle> blocks = GetBlocks(track);
            for (int i = 0; i < blocks.Count; i++)
                if (x < blocks[i].Left + blocks[i].Width / 2) return i;
            return blocks.Count;
        }

        private void BlockAt(Point p, out int track, out int index)
        {
            track = -1; index = -1;
            int t = LaneAt(p.Y);
            if (t < 0) return;
            List<Rectangle> blocks = GetBlocks(t);
            for (int i = 0; i < blocks.Count; i++)
                if (blocks[i].Contains(p)) { track = t; index = i; return; }
        }

        private void EdgeAt(Point p, out int track, out int index)
        {
            track = -1; index = -1;
            int t = LaneAt(p.Y);
            if (t < 0) return;
            List<Rectangle> blocks = GetBlocks(t);
            for (int i = 0; i < blocks.Count; i++)
            {
                Rectangle r = blocks[i];
                // The grab strip runs from 6 pixels inside the right edge to 2 past it. Only valid
                // blocks qualify, so an unreadable loop cannot be stretched but a rest can.
                if (p.Y >= r.Top && p.Y <= r.Bottom && p.X >= r.Right - EdgeGrab && p.X <= r.Right + 2
                    && tracks[t].Items[i].IsValid)
                { track = t; index = i; return; }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Takes focus so the arrow and Delete keys come here after a click.
            Focus();
            if (e.Button != MouseButtons.Left) return;

            if (e.Y < RulerHeight)
            {
                // Integer division picks the bar under the pointer: x = 70 gives (70-4)/32 = 2,
                // the bar the ruler labels 3.
                int bar = Math.Max(0, (e.X - LeftPad) / PixelsPerBar);
                if (RulerClicked != null) RulerClicked(bar);
                return;
            }

            int track, index;
            // The edge is tested before the block body because the grab strip overlaps the last 6
            // pixels of the block's rectangle.
            EdgeAt(e.Location, out track, out index);
            if (track >= 0)
            {
                SelectBlock(track, index);
                // EditStarting is raised before any length changes, so the owner sees the block as
                // it was.
                if (EditStarting != null) EditStarting(this, EventArgs.Empty);
                resizing = true; resizeTrack = track; resizeIndex = index;
                // Capture keeps mouse events coming while the pointer is outside the control.
                Capture = true;
                return;
            }

            int blockTrack, blockIndex;
            BlockAt(e.Location, out blockTrack, out blockIndex);
            // A click on empty lane space clears the selection, because BlockAt returns -1.
            SelectBlock(blockTrack, blockIndex);
            if (blockTrack >= 0)
            {
                pendingMove = true; moveStart = e.Location;
                moveTrack = blockTrack; moveIndex = blockIndex;
                Capture = true;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (resizing)
            {
                // Nothing more is reported here; each step of the resize already raised
                // RepeatsChanged.
                resizing = false;
                Capture = false;
                return;
            }
            if (moving)
            {
                int toT = dropTrack, toI = dropIndex;
                // Ctrl is read at release, so pressing or letting go of it mid-drag decides
                // between copy and move.
                bool copy = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                // The drag state is cleared before BlockMoved runs, because that callback rebuilds
                // the tracks. A drop outside every lane leaves toT at -1, and nothing happens.
                moving = false; dropTrack = -1; dropIndex = -1;
                Cursor = Cursors.Default;
                Invalidate();
                if (toT >= 0 && BlockMoved != null) BlockMoved(moveTrack, moveIndex, toT, toI, copy);
            }
            // A plain click with no drag ends here with the pending move dropped.
            pendingMove = false;
            Capture = false;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            // The double-click event carries no location, so the current cursor position is used.
            Point p = PointToClient(Control.MousePosition);
            int track, index;
            BlockAt(p, out track, out index);
            if (track >= 0 && BlockDoubleClicked != null) BlockDoubleClicked(track, index);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // While resizing, every move updates the block and skips the drag and hover logic.
            if (resizing)
            {
                DragRightEdge(e.X);
                return;
            }
            if (pendingMove && !moving)
            {
                Size drag = SystemInformation.DragSize;
                if (Math.Abs(e.X - moveStart.X) > drag.Width || Math.Abs(e.Y - moveStart.Y) > drag.Height) moving = true;
            }
            if (moving)
            {
                // y is clamped into the lanes, so dragging above the ruler targets the first lane
                // and below the control the last.
                int y = Math.Max(RulerHeight, Math.Min(Height - 1, e.Y));
                int t = LaneAt(y);
                int idx = t >= 0 ? InsertIndexAt(t, e.X) : -1;
                if (t != dropTrack || idx != dropIndex)
                {
                    dropTrack = t; dropIndex = idx; Invalidate();
                }
                // Cross shows a copy and SizeAll a move, updating as Ctrl changes.
                Cursor = (Control.ModifierKeys & Keys.Control) == Keys.Control ? Cursors.Cross : Cursors.SizeAll;
            }
            else
            {
                int edgeTrack, edgeIndex;
                EdgeAt(e.Location, out edgeTrack, out edgeIndex);
                // Hover cursor: resize arrows over a grab strip, a hand over the ruler, otherwise
                // the default.
                Cursor = edgeTrack >= 0 ? Cursors.SizeWE : e.Y < RulerHeight ? Cursors.Hand : Cursors.Default;

                string tip = "";
                if (e.Y < RulerHeight)
                    tip = "Click to play the chain from bar " + (Math.Max(0, (e.X - LeftPad) / PixelsPerBar) + 1);
                else
                {
                    int track, index;
                    BlockAt(e.Location, out track, out index);
                    if (track >= 0)
                    {
                        GrooveChainItem item = tracks[track].Items[index];
                        if (item.IsRest)
                            tip = "Rest - " + item.Bars + " bar" + (item.Bars == 1 ? "" : "s") +
                                " of silence.\nDrag the right edge to change its length.";
                        else
                            tip = item.FileName +
                                (string.IsNullOrEmpty(item.PartName) ? "" : "  (" + item.PartName + " part, channel " + item.ChannelFilter + ")") + "\n" +
                                item.FolderName + "\n" +
                                (item.IsValid ? item.Bars + " bars, " + item.TimeSignatureText + ", " + Math.Round(item.Bpm) + " BPM"
                                              : item.Problem) +
                                "\nDouble-click to hear it. Drag to move (Ctrl = copy). Drag the right edge to repeat.";
                    }
                }
                if (tip != hoverText) { hoverText = tip; hoverTip.SetToolTip(this, tip); }
            }
        }

        private void DragRightEdge(int mouseX)
        {
            // The indexes come from mouse-down, so they are checked against the current lists
            // before use.
            if (resizeTrack < 0 || resizeTrack >= tracks.Count) return;
            if (resizeIndex < 0 || resizeIndex >= tracks[resizeTrack].Items.Count) return;
            GrooveChainItem item = tracks[resizeTrack].Items[resizeIndex];
            // A loop with Bars of 0 would make one repeat zero pixels wide and the division below
            // meaningless.
            if (!item.IsValid || item.Bars <= 0) return;

            // The block's left edge is read before any change; the new length is the pointer's
            // distance from it.
            int blockX = GetBlocks(resizeTrack)[resizeIndex].Left;
            bool changed = false;
            if (item.IsRest)
            {
                // For a rest, 100 pixels right of its left edge gives round(3.125) = 3 bars, kept
                // within 1 to 256.
                int newBars = (int)Math.Round((mouseX - blockX) / (double)PixelsPerBar);
                newBars = Math.Max(1, Math.Min(256, newBars));
                if (newBars != item.Bars) { item.Bars = newBars; changed = true; }
            }
            else
            {
                double oneRepeat = item.Bars * PixelsPerBar;
                // For a 4-bar loop one repeat is 128 pixels, so the pointer 300 pixels in gives
                // round(2.34) = 2 repeats, kept within 1 to 64.
                int repeats = (int)Math.Round((mouseX - blockX) / oneRepeat);
                repeats = Math.Max(1, Math.Min(64, repeats));
                if (repeats != item.Repeats) { item.Repeats = repeats; changed = true; }
            }
            if (!changed) return;

            // The control is widened before scrolling, so the new scroll position exists.
            UpdateExtent();
            ScrollableControl host = Host;
            if (host != null)
            {
                int blockRight = GetBlocks(resizeTrack)[resizeIndex].Right;
                int viewRight = -host.AutoScrollPosition.X + host.ClientSize.Width;
                // Keeps the growing edge 20 to 40 pixels inside the view while dragging right.
                if (blockRight + 20 > viewRight)
                    host.AutoScrollPosition = new Point(blockRight + 40 - host.ClientSize.Width, 0);
            }
            // The form answers this by rebuilding its grid and the timeline extent.
            if (RepeatsChanged != null) RepeatsChanged(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) hoverTip.Dispose();
            base.Dispose(disposing);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Without this, the form would use these keys to move focus and OnKeyDown would never
            // see them.
            switch (keyData)
            {
                case Keys.Delete:
                case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Delete)
            {
                // Delete is passed on even with no selection; the form's handler checks for one
                // itself.
                if (DeletePressed != null) DeletePressed(this, e);
                e.Handled = true;
                return;
            }
            if (selectedTrack < 0) return;
            // Left and Right stop at the ends of the lane. Up and Down move only to a lane that
            // has blocks, keeping the index where it can: index 5 moving to a lane of 3 blocks
            // selects index 2.
            if (e.KeyCode == Keys.Left && selectedIndex > 0) SelectBlock(selectedTrack, selectedIndex - 1);
            else if (e.KeyCode == Keys.Right && selectedIndex < tracks[selectedTrack].Items.Count - 1) SelectBlock(selectedTrack, selectedIndex + 1);
            else if (e.KeyCode == Keys.Up && selectedTrack > 0 && tracks[selectedTrack - 1].Items.Count > 0)
                SelectBlock(selectedTrack - 1, Math.Min(selectedIndex, tracks[selectedTrack - 1].Items.Count - 1));
            else if (e.KeyCode == Keys.Down && selectedTrack < tracks.Count - 1 && tracks[selectedTrack + 1].Items.Count > 0)
                SelectBlock(selectedTrack + 1, Math.Min(selectedIndex, tracks[selectedTrack + 1].Items.Count - 1));
        }

        private static List<string> MidiFilesIn(IDataObject data)
        {
            List<string> files = new List<string>();
            // Only existing .mid or .midi paths, in any letter case, are kept; any other drop
            // gives an empty list.
            if (data == null || !data.GetDataPresent(DataFormats.FileDrop)) return files;
            string[] dropped = data.GetData(DataFormats.FileDrop) as string[];
            if (dropped == null) return files;
            foreach (string path in dropped)
            {
                string ext = Path.GetExtension(path);
                if ((ext.Equals(".mid", StringComparison.OrdinalIgnoreCase) || ext.Equals(".midi", StringComparison.OrdinalIgnoreCase))
                    && File.Exists(path)) files.Add(path);
            }
            return files;
        }

        protected override void OnDragEnter(DragEventArgs e) { base.OnDragEnter(e); UpdateDropMarker(e); }
        protected override void OnDragOver(DragEventArgs e) { base.OnDragOver(e); UpdateDropMarker(e); }

        private void UpdateDropMarker(DragEventArgs e)
        {
            // Drag positions come in screen coordinates and are converted to the control's own.
            Point p = PointToClient(new Point(e.X, e.Y));
            int t = LaneAt(p.Y);
            // A copy drop is offered only over a lane, and only when at least one MIDI file is
            // being dragged.
            bool ok = t >= 0 && MidiFilesIn(e.Data).Count > 0;
            e.Effect = ok ? DragDropEffects.Copy : DragDropEffects.None;
            int newTrack = ok ? t : -1;
            int newIndex = ok ? InsertIndexAt(t, p.X) : -1;
            // The control is repainted only when the marker actually moves.
            if (newTrack != dropTrack || newIndex != dropIndex)
            {
                dropTrack = newTrack; dropIndex = newIndex;
                Invalidate();
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            dropTrack = -1; dropIndex = -1;
            Invalidate();
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            Point p = PointToClient(new Point(e.X, e.Y));
            int t = LaneAt(p.Y);
            List<string> files = MidiFilesIn(e.Data);
            // The target is worked out before the drop marker is cleared.
            int index = t >= 0 ? InsertIndexAt(t, p.X) : -1;
            dropTrack = -1; dropIndex = -1;
            Invalidate();
            if (t < 0 || files.Count == 0) return;
            // BeginInvoke runs FilesDropped after this handler has returned, so loading the files
            // does not happen inside the drop call itself.
            BeginInvoke((MethodInvoker)delegate
            {
                if (FilesDropped != null) FilesDropped(t, index, files);
            });
        }

        private static Color ChannelColor(int channel)
        {
            // Channel 10, channel 1 and channel 2 each get their own colour; every other channel
            // shares grey.
            if (channel == 10) return Color.FromArgb(240, 160, 70);
            if (channel == 1) return Color.FromArgb(90, 150, 230);
            if (channel == 2) return Color.FromArgb(110, 190, 110);
            return Color.FromArgb(170, 170, 180);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            Rectangle rulerRect = new Rectangle(0, 0, Width, RulerHeight);
            using (Brush rulerBack = new SolidBrush(Color.FromArgb(235, 235, 240)))
                g.FillRectangle(rulerBack, rulerRect);
            using (Pen tick = new Pen(Color.FromArgb(150, 150, 160)))
            using (Brush barNumber = new SolidBrush(Color.FromArgb(70, 70, 80)))
            {
                // Ticks run one bar past the visible width. Every 4th bar gets a long tick and a
                // 1-based number, so bar 0 is labelled 1 and bar 4 is labelled 5.
                int maxBar = (Width - LeftPad) / PixelsPerBar + 1;
                for (int bar = 0; bar <= maxBar; bar++)
                {
                    int x = LeftPad + bar * PixelsPerBar;
                    bool downbeat = bar % 4 == 0;
                    g.DrawLine(tick, x, downbeat ? 4 : 14, x, RulerHeight);
                    if (downbeat) g.DrawString((bar + 1).ToString(), Font, barNumber, x + 2, 2);
                }
            }

            for (int t = 0; t < tracks.Count; t++)
            {
                Rectangle laneRect = new Rectangle(0, RulerHeight + t * LaneHeight, Width, LaneHeight);
                using (Brush laneBack = new SolidBrush(t % 2 == 0 ? Color.FromArgb(250, 250, 252) : Color.FromArgb(242, 243, 247)))
                    g.FillRectangle(laneBack, laneRect);
                using (Pen grid = new Pen(Color.FromArgb(225, 225, 232)))
                    for (int x = LeftPad; x < Width; x += PixelsPerBar * 4) g.DrawLine(grid, x, laneRect.Top, x, laneRect.Bottom);
                using (Pen border = new Pen(Color.FromArgb(200, 200, 210)))
                    g.DrawLine(border, 0, laneRect.Bottom - 1, Width, laneRect.Bottom - 1);

                if (tracks[t].Items.Count == 0)
                    using (Brush hint = new SolidBrush(Color.FromArgb(160, 160, 170)))
                        g.DrawString("Drag MIDI loops here for Track " + tracks[t].Number, Font, hint, 10, laneRect.Top + LaneHeight / 2 - 7);

                List<Rectangle> blocks = GetBlocks(t);
                for (int i = 0; i < blocks.Count; i++)
                {
                    // The block being carried is drawn dimmed in its old place until the drop.
                    bool beingCarried = moving && t == moveTrack && i == moveIndex;
                    DrawBlock(g, tracks[t], tracks[t].Items[i], blocks[i], t == selectedTrack && i == selectedIndex, beingCarried);
                }

                if (t == dropTrack && dropIndex >= 0)
                {
                    // The marker sits just before the block at dropIndex, after the last block
                    // when dropping at the end, or at LeftPad in an empty lane.
                    int x = dropIndex < blocks.Count ? blocks[dropIndex].Left - 2 : (blocks.Count > 0 ? blocks[blocks.Count - 1].Right + 1 : LeftPad);
                    using (Pen marker = new Pen(Color.FromArgb(30, 90, 200), 3))
                        g.DrawLine(marker, x, laneRect.Top + 3, x, laneRect.Bottom - 4);
                }
            }

            // The playhead is drawn after the lanes and blocks so it stays on top of them.
            int playX = PlayheadX(playheadBar);
            if (playX >= 0)
                using (Pen head = new Pen(Color.FromArgb(220, 30, 30), 2))
                    g.DrawLine(head, playX, 0, playX, Height);

            // The focus rectangle appears only when focused with nothing selected, since a
            // selection already shows its own border.
            if (Focused && selectedTrack < 0)
                ControlPaint.DrawFocusRectangle(g, new Rectangle(0, RulerHeight, Width, Height - RulerHeight));
        }

        /// <summary>
        /// Fills the block by kind, adds repeat dividers, dims it when it is being carried, draws
        /// the border, then writes up to three lines of text.
        /// </summary>
        private void DrawBlock(Graphics g, GrooveChainTrack track, GrooveChainItem item, Rectangle r,
                               bool selected, bool dimmed)
        {
            Color body;
            if (item.IsRest)
            {
                // A rest is nothing like a loop, so it gets its own look:
                // a pale hatched block.
                using (System.Drawing.Drawing2D.HatchBrush rest = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.WideUpwardDiagonal,
                    Color.FromArgb(200, 200, 208), Color.FromArgb(236, 236, 240)))
                    g.FillRectangle(rest, r);
                body = Color.FromArgb(160, 160, 170);
            }
            else
            {
                // Loop colour follows the track's channel, not the loop's own; unreadable loops
                // are red.
                body = item.IsValid ? ChannelColor(track.Channel) : Color.FromArgb(220, 110, 110);
                using (System.Drawing.Drawing2D.LinearGradientBrush fill = new System.Drawing.Drawing2D.LinearGradientBrush(
                    r, ControlPaint.Light(body, 0.5f), body, 90f))
                    g.FillRectangle(fill, r);
                if (item.IsValid && item.Repeats > 1)
                {
                    // dividers between repeats, so it's clear where each run
                    // of the loop begins
                    int oneRepeat = item.Bars * PixelsPerBar;
                    using (Pen divider = new Pen(Color.FromArgb(120, Color.White)))
                    {
                        divider.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        for (int i = 1; i < item.Repeats; i++)
                            g.DrawLine(divider, r.Left + i * oneRepeat, r.Top + 2, r.Left + i * oneRepeat, r.Bottom - 2);
                    }
                }
            }
            if (dimmed)
                using (Brush mist = new SolidBrush(Color.FromArgb(140, Color.White))) g.FillRectangle(mist, r);

            // A selected block gets a 2-pixel dark blue border; the others get a 1-pixel darker
            // shade of their fill.
            using (Pen border = new Pen(selected ? Color.FromArgb(20, 40, 120) : ControlPaint.Dark(body), selected ? 2 : 1))
                g.DrawRectangle(border, r);

            string title, detail;
            if (item.IsRest)
            {
                title = "Rest";
                detail = item.Bars + " bar" + (item.Bars == 1 ? "" : "s");
            }
            else
            {
                title = ShortName(item.FileName) + (string.IsNullOrEmpty(item.PartName) ? "" : " - " + item.PartName);
                detail = item.IsValid ? (item.Bars + " bar" + (item.Bars == 1 ? "" : "s") +
                    (item.Repeats > 1 ? "  x" + item.Repeats : ""))
                                      : "can't use: " + item.Problem;
            }
            Rectangle textRect = Rectangle.Inflate(r, -3, -2);
            using (Brush text = new SolidBrush(Color.FromArgb(20, 20, 30)))
            using (StringFormat noWrap = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
            {
                // Each line is clipped to one 14-pixel row, ending in an ellipsis when too long.
                g.DrawString(title, Font, text, new RectangleF(textRect.Left, textRect.Top, textRect.Width, 14), noWrap);
                g.DrawString(detail, Font, text, new RectangleF(textRect.Left, textRect.Top + 15, textRect.Width, 14), noWrap);
                // The third line appears only when the loop names a channel that differs from its
                // track's channel.
                if (!item.IsRest && item.LoopChannel > 0 && item.LoopChannel != track.Channel)
                    g.DrawString("made for ch " + item.LoopChannel, Font, Brushes.DarkRed,
                        new RectangleF(textRect.Left, textRect.Top + 29, textRect.Width, 14), noWrap);
            }
        }

        private static string ShortName(string fileName)
        {
            string baseName = Path.GetFileNameWithoutExtension(fileName);
            string[] parts = baseName.Split(new[] { " - " }, StringSplitOptions.None);
            // With three or more " - " pieces the first two are dropped, so "A - B - Verse 1.mid"
            // shows as "Verse 1"; other names keep the full base name.
            if (parts.Length >= 3) return string.Join(" - ", parts.Skip(2));
            return baseName;
        }
    }

    /// <summary>
    /// The groove chain window: a grid of tracks (channel, name, program) beside the timeline
    /// where loops are laid out. A click on the ruler builds the chain file and plays it through
    /// the main window's player.
    /// </summary>
    public partial class GrooveChainForm : Form
    {
        /// <summary>
        /// First entry of the program combo, so a combo index minus one is the 0-based GM program.
        /// </summary>
        private const string NoProgram = "none";
        /// <summary>Where the chain files are written.</summary>
        public static readonly string TempFolder = Path.Combine(Path.GetTempPath(), "MidiOrganize");

        /// <summary>
        /// Owns the player: PlayFile starts a file, and Playback is compared to tell whether the
        /// chain is still the one playing.
        /// </summary>
        private readonly FormMain main;
        private readonly List<GrooveChainTrack> tracks = new List<GrooveChainTrack>();
        /// <summary>
        /// The Playback the main window held right after the chain started; compared by reference
        /// in the timer.
        /// </summary>
        private Playback chainPlayback;
        /// <summary>
        /// Tick at which each bar of the chain file now playing begins; the playhead maps ticks to
        /// bars with it.
        /// </summary>
        private List<long> barStarts;
        /// <summary>
        /// Set while RefreshTracks adds rows, so CellValueChanged does not treat them as user
        /// edits.
        /// </summary>
        private bool fillingGrid;

        public GrooveChainForm(FormMain mainForm)
        {
            InitializeComponent();
            main = mainForm;
            // Channel combo items are the texts "1" to "16", which CellValueChanged parses back to
            // numbers.
            for (int ch = 1; ch <= 16; ch++) columnChannel.Items.Add(ch.ToString());
            columnProgram.Items.Add(NoProgram);
            for (int program = 0; program < 128; program++) columnProgram.Items.Add(GmInstrumentNames.Name(program));

            timeline.FilesDropped = Timeline_FilesDropped;
            timeline.BlockMoved = Timeline_BlockMoved;
            timeline.BlockDoubleClicked = Timeline_BlockDoubleClicked;
            timeline.RulerClicked = Timeline_RulerClicked;
            timeline.DeletePressed += Timeline_DeletePressed;
            timeline.RepeatsChanged += (s, e) => RefreshTracks();
            // Add Matching is enabled only while a playable loop is selected.
            timeline.SelectionChanged += (s, e) => buttonAddMatching.Enabled = SelectedItem() != null && SelectedItem().IsPlayableLoop;
            // The chain starts with one empty track; SetTracks then shares the list with the
            // timeline.
            tracks.Add(new GrooveChainTrack(1));
            timeline.SetTracks(tracks);
            buttonAddMatching.Enabled = false;
            RefreshTracks();
        }

        private void GrooveChainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Like the mixer, a user close only hides the window, so the chain is kept.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private GrooveChainItem SelectedItem()
        {
            // Relies on the timeline's selected index being valid whenever its selected track is.
            return timeline.SelectedTrack >= 0 ? tracks[timeline.SelectedTrack].Items[timeline.SelectedIndex] : null;
        }

        /// <summary>Redraws the timeline at its new extent and the grid from the tracks.</summary>
        private void RefreshTracks()
        {
            fillingGrid = true;
            // All rows are rebuilt, so row i always stands for tracks[i].
            gridTracks.Rows.Clear();
            foreach (GrooveChainTrack track in tracks)
                gridTracks.Rows.Add(track.Number.ToString(), track.Channel.ToString(), track.Name,
                    track.Program >= 0 ? GmInstrumentNames.Name(track.Program) : NoProgram);
            fillingGrid = false;
            timeline.UpdateExtent();
        }

        private void gridTracks_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A combo box choice is committed at once rather than when the cell is left.
            if (gridTracks.IsCurrentCellDirty) gridTracks.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void gridTracks_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Rows added by RefreshTracks and header cells are ignored.
            if (fillingGrid || e.RowIndex < 0) return;
            GrooveChainTrack track = tracks[e.RowIndex];
            string value = Convert.ToString(gridTracks.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ?? "";
            if (e.ColumnIndex == columnChannel.Index)
            {
                // The channel combo only offers "1" to "16", so the text parses to a channel
                // number.
                track.Channel = int.Parse(value);
                track.ChannelSet = true;
            }
            else if (e.ColumnIndex == columnName.Index)
            {
                track.Name = value;
                track.NameEdited = true;
            }
            else if (e.ColumnIndex == columnProgram.Index)
            {
                // "none" sits at index 0 and gives -1; the first instrument sits at index 1 and
                // gives program 0.
                track.Program = columnProgram.Items.IndexOf(value) - 1;
                track.ProgramEdited = true;
            }
            // The blocks' "made for ch N" warnings follow the channel.
            timeline.Invalidate();
        }

        private static GrooveChainItem Analyzed(string filePath)
        {
            // A new item with only its path is passed to GrooveChainBuilder.Analyze before it is
            // returned.
            GrooveChainItem item = new GrooveChainItem { FilePath = filePath };
            GrooveChainBuilder.Analyze(item);
            return item;
        }

        private GrooveChainTrack TrackAt(int index)
        {
            while (tracks.Count <= index) tracks.Add(new GrooveChainTrack(tracks.Count + 1));
            return tracks[index];
        }

        /// <summary>
        /// Puts a block on a track. A track whose channel is not set yet takes the block's loop
        /// channel, and, unless they were set by hand, a name for it and the block's program.
        /// </summary>
        private static void InsertBlock(GrooveChainTrack track, int index, GrooveChainItem item)
        {
            // The index is clamped into range, so indexes carried over from another lane still
            // work.
            track.Items.Insert(Math.Max(0, Math.Min(index, track.Items.Count)), item);
            // A rest, or any block dropped on a track whose channel is already set, leaves the
            // track's channel, name and program alone.
            if (track.ChannelSet || item.IsRest) return;
            if (item.LoopChannel > 0)
            {
                track.Channel = item.LoopChannel;
                track.ChannelSet = true;
            }
            // A loop with no channel keeps the track's channel, but the name and program are still
            // filled in; the name is suggested for the channel the track now has.
            if (!track.NameEdited) track.Name = GrooveChainBuilder.SuggestTrackName(item, track.Channel);
            if (!track.ProgramEdited) track.Program = item.Program;
        }

        private void Timeline_FilesDropped(int track, int index, List<string> files)
        {
            // Files go in by name, ignoring case, and index grows by one each time, so they land
            // one after another from the drop point.
            foreach (string file in files.OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase))
            {
                GrooveChainItem item = Analyzed(file);
                if (GrooveChainBuilder.IsMultiPart(file))
                {
                    // One block per part: the first on the drop track, each next one a track further down.
                    List<GrooveChainBuilder.SongPart> parts = GrooveChainBuilder.SplitSongParts(file);
                    for (int p = 0; p < parts.Count; p++)
                    {
                        // Each part is a copy of the analysed whole file, given its own part name,
                        // channel filter, channel and program.
                        GrooveChainItem part = item.Clone();
                        part.PartName = parts[p].Name;
                        part.ChannelFilter = parts[p].Channel;
                        part.LoopChannel = parts[p].Channel;
                        part.Program = parts[p].Program;
                        // Part p goes on the track p lanes below the drop track, created if
                        // needed, all at the same index.
                        InsertBlock(TrackAt(track + p), index, part);
                    }
                }
                else
                    InsertBlock(tracks[track], index, item);
                index++;
            }
            RefreshTracks();
        }

        private void Timeline_BlockMoved(int fromTrack, int fromIndex, int toTrack, int toIndex, bool copy)
        {
            GrooveChainTrack source = tracks[fromTrack];
            GrooveChainItem item = source.Items[fromIndex];
            if (copy)
                item = item.Clone();
            else
            {
                source.Items.RemoveAt(fromIndex);
                // The insert index was counted with the block still in its old place.
                if (toTrack == fromTrack && toIndex > fromIndex) toIndex--;
                // Emptying the source track resets its channel, and any name or program not set by
                // hand.
                if (source.Items.Count == 0) source.ResetAfterEmptied();
            }
            InsertBlock(tracks[toTrack], toIndex, item);
            // The block is found again by reference, because InsertBlock may have clamped its
            // index.
            timeline.SelectBlock(toTrack, tracks[toTrack].Items.IndexOf(item));
            RefreshTracks();
        }

        private void Timeline_DeletePressed(object sender, KeyEventArgs e)
        {
            if (timeline.SelectedTrack < 0) return;
            GrooveChainTrack track = tracks[timeline.SelectedTrack];
            // Removes by the timeline's selection, then clears the selection since that index is
            // now gone or points at another block.
            track.Items.RemoveAt(timeline.SelectedIndex);
            if (track.Items.Count == 0) track.ResetAfterEmptied();
            timeline.SelectBlock(-1, -1);
            RefreshTracks();
        }

        private void buttonAddTrack_Click(object sender, EventArgs e)
        {
            TrackAt(tracks.Count);
            RefreshTracks();
        }

        private void buttonAddRest_Click(object sender, EventArgs e)
        {
            if (timeline.SelectedTrack >= 0)
            {
                // The rest goes right after the selected block and becomes the new selection.
                tracks[timeline.SelectedTrack].Items.Insert(timeline.SelectedIndex + 1, GrooveChainItem.MakeRest(1));
                timeline.SelectBlock(timeline.SelectedTrack, timeline.SelectedIndex + 1);
            }
            else
                tracks[0].Items.Add(GrooveChainItem.MakeRest(1));
            RefreshTracks();
        }

        private void buttonAddMatching_Click(object sender, EventArgs e)
        {
            GrooveChainItem selected = SelectedItem();
            if (selected == null || !selected.IsPlayableLoop) return;
            // Each match gives a file path and a channel; each matched file is analysed and
            // appended to a track with that channel.
            foreach (Tuple<string, int> match in GrooveChainBuilder.FindMatchingParts(selected.FilePath))
            {
                GrooveChainItem part = Analyzed(match.Item1);
                // A track matches by its Channel value, including the default 10 of a track whose
                // channel was never set.
                GrooveChainTrack track = tracks.FirstOrDefault(t => t.Channel == match.Item2);
                if (track == null)
                {
                    // With no such track, a new one is made with its channel set and a suggested
                    // name.
                    track = TrackAt(tracks.Count);
                    track.Channel = match.Item2;
                    track.ChannelSet = true;
                    track.Name = GrooveChainBuilder.SuggestTrackName(part, match.Item2);
                }
                InsertBlock(track, track.Items.Count, part);
            }
            RefreshTracks();
        }

        private void buttonClearTemp_Click(object sender, EventArgs e)
        {
            if (!Directory.Exists(TempFolder)) return;
            foreach (string file in Directory.GetFiles(TempFolder))
                if (GrooveChainBuilder.IsChainFileName(file)) File.Delete(file);
        }

        private void Timeline_BlockDoubleClicked(int track, int index)
        {
            GrooveChainItem item = tracks[track].Items[index];
            if (item.IsPlayableLoop) main.PlayFile(item.FilePath, 0);
        }

        /// <summary>
        /// Each click writes a new chain file, reads it back and plays from the clicked bar.
        /// Skipped blocks and any error are shown in one message box; after an error, nothing
        /// plays.
        /// </summary>
        private void Timeline_RulerClicked(int bar)
        {
            List<string> skipped = new List<string>();
            string chainPath = null, error = null;
            try
            {
                Directory.CreateDirectory(TempFolder);
                // The new file path comes from GrooveChainBuilder using the current time.
                chainPath = GrooveChainBuilder.NextChainFilePath(TempFolder, DateTime.Now);
                GrooveChainBuilder.Build(tracks, chainPath, skipped);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            if (skipped.Count > 0 || error != null)
                MessageBox.Show(this, string.Join("\n", skipped.Concat(error != null ? new[] { error } : new string[0])), "Groove Chain");
            if (error != null) return;
            labelChainFile.Text = chainPath;
            // Bar starts come from the written file itself, so the playhead matches what is heard.
            barStarts = BarStarts(MidiFile.Read(chainPath));
            // A click past the end starts at the last bar: bar 40 of a 16-bar chain starts at
            // barStarts[15].
            main.PlayFile(chainPath, barStarts[Math.Min(bar, barStarts.Count - 1)]);
            // Kept right after PlayFile, so the timer can tell when the main window has moved on
            // to other playback.
            chainPlayback = main.Playback;
            timerPlayhead.Start();
        }

        /// <summary>The tick at which each bar of a chain file begins, by its time signatures.</summary>
        private static List<long> BarStarts(MidiFile chain)
        {
            // The file's time division is read as ticks per quarter note.
            int ticksPerQuarter = ((TicksPerQuarterNoteTimeDivision)chain.TimeDivision).TicksPerQuarterNote;
            TempoMap tempoMap = chain.GetTempoMap();
            // Bars are counted up to the time of the last event, that time included.
            long end = chain.GetTimedEvents().Max(e => e.Time);
            List<long> starts = new List<long>();
            for (long tick = 0; tick <= end; )
            {
                starts.Add(tick);
                TimeSignature signature = tempoMap.GetTimeSignatureAtTime(new MidiTimeSpan(tick));
                // Bar length is ticksPerQuarter * 4 * numerator / denominator, multiplied before
                // dividing in long: at 480 ticks, 4/4 gives 1920, and both 3/4 and 6/8 give 1440.
                tick += ticksPerQuarter * 4L * signature.Numerator / signature.Denominator;
            }
            return starts;
        }

        private void timerPlayhead_Tick(object sender, EventArgs e)
        {
            // Once the chain has stopped, or something else plays, the playhead goes.
            if (chainPlayback == null || main.Playback != chainPlayback)
            {
                chainPlayback = null;
                timerPlayhead.Stop();
                timeline.PlayheadBar = -1;
                return;
            }
            long tick = chainPlayback.GetCurrentTime<MidiTimeSpan>().TimeSpan;
            // FindLastIndex finds the bar the tick falls in; Max keeps it at 0 if none is found.
            int bar = Math.Max(0, barStarts.FindLastIndex(start => start <= tick));
            // With starts 0, 1920, 3840 and tick 2400, bar 1 plus 480/1920 gives 1.25. In the last
            // bar the fraction is 0, as it has no next start.
            double fraction = bar + 1 < barStarts.Count ? (double)(tick - barStarts[bar]) / (barStarts[bar + 1] - barStarts[bar]) : 0;
            timeline.PlayheadBar = bar + fraction;
            // Each tick also scrolls the view after the playhead, unless a block is being moved or
            // resized.
            timeline.FollowPlayhead();
        }
    }
}
