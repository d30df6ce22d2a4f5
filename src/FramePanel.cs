/*
 * Shows one animation frame as a stretched thumbnail with a spin box for its length, as one cell
 * of a film strip. Assigning FrameProperty puts a copy of the frame's bitmap in the picture box
 * and ties the spin box to the frame's Length, so later spin changes write straight back into the
 * frame. Left clicks anywhere on the control are raised again as FrameMouseDown with this panel as
 * sender. Right clicks open a menu for an outside editor, reloading from disk and an edit dialog.
 * The menu handlers reach the owning FilmStripControl through Parent.Parent and read its current
 * selection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using log4net;
using System.Diagnostics;

namespace SharpAnimator
{
    public partial class FramePanel : UserControl
    {
        public event MouseEventHandler FrameMouseDown;
        /// <summary>
        /// The frame shown here; the panel disposes it along with itself, so the frame must not be
        /// used after the panel is disposed.
        /// </summary>
        ProjectSettings.FrameProperties _fp;
        /// <summary>
        /// The panel colour set up by InitializeComponent, restored whenever a highlight or
        /// selection is cleared.
        /// </summary>
        private readonly Color _baseBackColour;
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Browsable(false)]
        public ProjectSettings.FrameProperties FrameProperty
        {
            get
            {
                return _fp;
            }
            set
            {
                // A null frame is ignored and the frame already shown stays in place.
                if (value == null)
                    return;

                _fp = value;
                pictureBox1.Image = (Bitmap)_fp.Bitmap.Clone();
                // Setting Value raises ValueChanged, which writes the value back to _fp, so _fp
                // must be assigned first. The control's range of 0 to int.MaxValue holds any Length
                // that is not negative.
                numericUpDown1.Value = _fp.Length;
                // The tooltip shows the name, path and length lines built by
                // FrameProperties.ToString.
                toolTip1.SetToolTip(pictureBox1, value.ToString());
                toolTip1.Active = true;
            }
        }

        public FramePanel()
        {
            InitializeComponent();
            _baseBackColour = panel1.BackColor;
            // The panel and picture box cover the control, so all three surfaces are routed to the
            // same handler.
            pictureBox1.MouseDown += new MouseEventHandler(pictureBox1_MouseDown);
            MouseDown += new MouseEventHandler(pictureBox1_MouseDown);
            panel1.MouseDown += new MouseEventHandler(pictureBox1_MouseDown);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The picture box's clone of the frame goes with the panel.
            if (disposing && pictureBox1.Image != null)
            {
                pictureBox1.Image.Dispose();
            }
            if (_fp != null)
            {
                _fp.Dispose();
            }
            base.Dispose(disposing);
        }

        void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (FrameMouseDown != null)
                    FrameMouseDown(this, e);
            }
            else if (e.Button == MouseButtons.Right)
            {
                // MousePosition is in screen coordinates, which is what this Show overload takes.
                contextMenuStrip1.Show(MousePosition);
            }
        }

        /// <summary>
        /// Height Light for drop target
        /// </summary>
        [Browsable(false)]
        public bool DropHighlighted
        {
            set
            {
                bool wasRed = false;
                if (value)
                {
                    wasRed = panel1.BackColor == Color.Green;
                    panel1.BackColor = Color.Green;
                }
                else
                {

                    wasRed = panel1.BackColor == BackColor;
                    panel1.BackColor = _baseBackColour;
                }
                // Update repaints the panel at once instead of waiting for the next paint message.
                if (wasRed)
                    panel1.Update();
            }
        }

        /// <summary>
        /// Show user if there shift selected
        /// </summary>
        [Browsable(false)]
        public bool ShiftSelected
        {
            set
            {
                // DropHighlighted, ShiftSelected and Selected all write the same panel colour, so
                // whichever was set last is what shows.
                if (value)
                {
                    panel1.BackColor = Color.DeepPink;
                }
                else
                {
                    panel1.BackColor = _baseBackColour;
                }
            }
        }

        [Browsable(false)]
        public bool Selected
        {
            set
            {
                if (value)
                {
                    panel1.BackColor = Color.Red;
                }
                else
                {
                    panel1.BackColor = _baseBackColour;
                }

            }
        }

        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            // The spin box range of 0 to int.MaxValue always fits the int cast.
            _fp.Length = (int)numericUpDown1.Value;
        }

        public Image Image
        {
            // Returns the frame's own bitmap, not the copy the picture box shows.
            get { return _fp.Bitmap; }
        }

        private void runEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(ApplicationSettings.Instance.Editor))
            {
                // With no editor configured, the shell opens the file with its default program.
                Process.Start(_fp.BitmapPath);
            }
            else
            {
                // The path is quoted so that a path with spaces reaches the editor as one
                // argument.
                Process.Start(ApplicationSettings.Instance.Editor, "\"" + _fp.BitmapPath + "\"");
            }
        }

        private void refreshFromFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _fp.RefreshFromFile();
            // RefreshFromFile has replaced _fp.Bitmap with a new 160x120 thumbnail, which is shown
            // directly rather than as a copy.
            pictureBox1.Image = _fp.Bitmap;
        }

        private void editPictureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string back = null;
            // The panel sits inside a container whose parent is the film strip; a CurrentSel of -1
            // means no frame is selected.
            FilmStripControl fm = (FilmStripControl)Parent.Parent;

            if (fm.CurrentSel != -1)
            {
                // The selected frame's file is passed to the dialog as the second picture.
                back = fm.Project.ListFrames[fm.CurrentSel].BitmapPath;
            }

            EditPictureForm ep = new EditPictureForm(_fp.BitmapPath, back);
            if (ep.ShowDialog() == DialogResult.OK)
            {
                // After the dialog is accepted, the thumbnail is rebuilt from the file and the
                // picture box gets a full-size copy read from that file.
                _fp.RefreshFromFile();
                pictureBox1.Image = _fp.CloneImage();
            }

        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            FilmStripControl fm = (FilmStripControl)Parent.Parent;
            // Keeps Remove Staging disabled whenever nothing is selected, matching the -1 check in
            // its handler.
            editPictureToolStripMenuItem.Enabled = !(fm.CurrentSel == -1);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }
    }
}
