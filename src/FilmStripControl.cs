using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpAnimator
{
    /// <summary>
    /// Shows the project's frames as FramePanels in a horizontal scrolling row. A click selects a
    /// frame, a shift-click the range from the selected frame to it, and dragging a frame onto
    /// another moves it there.
    /// </summary>
    public partial class FilmStripControl : UserControl
    {
        public event EventHandler SelectionChanged;
        private ProjectSettings _project;
        private int _currentSel = -1;
        private List<int> _selections = new List<int>();
        private FramePanel _dragFrom;

        public FilmStripControl()
        {
            InitializeComponent();
        }

        public ProjectSettings Project
        {
            get { return _project; }
            set
            {
                if (_project != null)
                    _project.DataChangedEvent -= Project_DataChangedEvent;
                _project = value;
                if (_project != null)
                    _project.DataChangedEvent += Project_DataChangedEvent;
                Rebuild();
            }
        }

        public int CurrentSel
        {
            get { return _currentSel; }
        }

        /// <summary>
        /// From the clicked frame to the shift-clicked one, so a range selected backwards is
        /// descending.
        /// </summary>
        public List<int> Selections
        {
            get { return _selections; }
        }

        void Project_DataChangedEvent(object sender, EventArgs args)
        {
            Rebuild();
        }

        /// <summary>
        /// Panels of frames still in the project are kept, so their Bitmaps live on. A panel owns
        /// its frame's Bitmap, so the panels of frames that left are disposed with their Bitmaps.
        /// </summary>
        void Rebuild()
        {
            Dictionary<ProjectSettings.FrameProperties, FramePanel> old = new Dictionary<ProjectSettings.FrameProperties, FramePanel>();
            foreach (FramePanel p in flowLayoutPanel1.Controls)
                old.Add(p.FrameProperty, p);

            flowLayoutPanel1.SuspendLayout();
            List<ProjectSettings.FrameProperties> frames = _project == null ? new List<ProjectSettings.FrameProperties>() : _project.ListFrames;
            for (int i = 0; i < frames.Count; i++)
            {
                FramePanel p;
                if (old.TryGetValue(frames[i], out p))
                {
                    old.Remove(frames[i]);
                }
                else
                {
                    p = new FramePanel();
                    p.FrameProperty = frames[i];
                    p.AllowDrop = true;
                    p.FrameMouseDown += new MouseEventHandler(Frame_MouseDown);
                    p.DragEnter += new DragEventHandler(Frame_DragEnter);
                    p.DragLeave += new EventHandler(Frame_DragLeave);
                    p.DragDrop += new DragEventHandler(Frame_DragDrop);
                    HookMouse(p);
                    flowLayoutPanel1.Controls.Add(p);
                }
                flowLayoutPanel1.Controls.SetChildIndex(p, i);
            }
            foreach (FramePanel p in old.Values)
                p.Dispose();
            flowLayoutPanel1.ResumeLayout();
            SelectFrame(-1, false);
        }

        void HookMouse(Control c)
        {
            c.MouseMove += new MouseEventHandler(Frame_MouseMove);
            c.MouseUp += delegate { _dragFrom = null; };
            foreach (Control child in c.Controls)
                HookMouse(child);
        }

        /// <summary>
        /// A shift-click with nothing selected selects just the clicked frame.
        /// </summary>
        internal void SelectFrame(int index, bool shift)
        {
            if (!shift || _currentSel == -1)
                _currentSel = index;
            _selections.Clear();
            int step = index < _currentSel ? -1 : 1;
            for (int i = _currentSel; i != -1 && i != index + step; i += step)
                _selections.Add(i);
            ShowSelection();
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        void ShowSelection()
        {
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                FramePanel p = (FramePanel)flowLayoutPanel1.Controls[i];
                p.ShiftSelected = _selections.Contains(i);
                if (i == _currentSel)
                    p.Selected = true;
            }
        }

        void Frame_MouseDown(object sender, MouseEventArgs e)
        {
            SelectFrame(flowLayoutPanel1.Controls.GetChildIndex((Control)sender), (ModifierKeys & Keys.Shift) != 0);
            _dragFrom = (FramePanel)sender;
        }

        void Frame_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragFrom != null && e.Button == MouseButtons.Left)
            {
                FramePanel from = _dragFrom;
                _dragFrom = null;
                DoDragDrop(from, DragDropEffects.Move);
            }
        }

        void Frame_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(FramePanel)))
            {
                e.Effect = DragDropEffects.Move;
                ((FramePanel)sender).DropHighlighted = true;
            }
        }

        void Frame_DragLeave(object sender, EventArgs e)
        {
            ((FramePanel)sender).DropHighlighted = false;
            ShowSelection();
        }

        /// <summary>
        /// The moved frame takes the target's index and stays selected. A drop onto itself only
        /// ends the highlight.
        /// </summary>
        void Frame_DragDrop(object sender, DragEventArgs e)
        {
            ((FramePanel)sender).DropHighlighted = false;
            int from = flowLayoutPanel1.Controls.GetChildIndex((FramePanel)e.Data.GetData(typeof(FramePanel)));
            int to = flowLayoutPanel1.Controls.GetChildIndex((Control)sender);
            if (from == to)
            {
                ShowSelection();
                return;
            }
            _project.MoveImage(from, to);
            SelectFrame(to, false);
        }
    }
}
