/*
 * Exercises FilmStripControl and its FramePanel children against a ProjectSettings holding five
 * solid 40 by 40 frames (red, lime, blue, yellow, cyan). Each test instance uses a fresh temporary
 * project directory. Private handlers such as mouse-down, drag-and-drop and menu clicks are
 * invoked by name through reflection rather than through real input, and Panels reads the panels
 * back from the strip's first child control. Results are checked on the strip's selection, on
 * panel colours and images, and on the frame order after the project is saved and its .axl file
 * loaded again.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SharpAnimator.Tests
{
    public class FilmStripTests
    {
        static readonly Color[] Colours = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Cyan };
        /// <summary>
        /// A new GUID-named directory per test instance keeps saved .axl and bitmap files from one
        /// test out of another.
        /// </summary>
        ProjectSettings _ps = new ProjectSettings { Name = "p", ProjectDirector = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName };
        FilmStripControl _strip = new FilmStripControl();

        public FilmStripTests()
        {
            // ApplicationSettings.Instance is static, so it is replaced to drop any editor or
            // other settings a previous test left behind.
            ApplicationSettings.Instance = new ApplicationSettings();
            foreach (Color c in Colours)
                _ps.AddImage(-1, Solid(c), null);
            _strip.Project = _ps;
        }

        static Bitmap Solid(Color c)
        {
            Bitmap b = new Bitmap(40, 40);
            using (Graphics g = Graphics.FromImage(b))
                g.Clear(c);
            return b;
        }

        static object Call(object o, string name, params object[] args)
        {
            // A misspelt or missing name makes GetMethod return null, so the test fails with a
            // NullReferenceException rather than an assertion.
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        FramePanel[] Panels { get { return _strip.Controls[0].Controls.Cast<FramePanel>().ToArray(); } }

        void Press(FramePanel p, MouseButtons b = MouseButtons.Left)
        {
            // Passes the panel itself as sender, with a single click at (0, 0).
            Call(p, "pictureBox1_MouseDown", p, new MouseEventArgs(b, 1, 0, 0, 0));
        }

        string SavedOrder()
        {
            _ps.SaveProject();
            // Compares the part of each reloaded frame name from its seventh character on; the
            // expected strings show this as the index each frame had when added.
            return string.Join(",", ProjectSettings.LoadMe(Path.Combine(_ps.ProjectDirector, "p.axl")).Frames.Select(f => f.Name.Substring(6)));
        }

        static int Argb(Image i, int x, int y)
        {
            return ((Bitmap)i).GetPixel(x, y).ToArgb();
        }

        [Fact]
        public void StripShowsFramesAndKeepsBitmapsOfFramesStillThere()
        {
            Assert.Equal(_ps.ListFrames, Panels.Select(p => p.FrameProperty));
            FramePanel removed = Panels[0];
            // After frame 0 is removed, the strip must rebuild its panels, dispose the old one,
            // and keep the lime frame's bitmap usable at index 0.
            _ps.Remove(new System.Collections.Generic.List<int> { 0 });
            Assert.Equal(_ps.ListFrames, Panels.Select(p => p.FrameProperty));
            Assert.True(removed.IsDisposed);
            Assert.Equal(Color.Lime.ToArgb(), Argb(_ps.ListFrames[0].Bitmap, 1, 1));
        }

        [Fact]
        public void ClickSelectsFrameAndRebuildClears()
        {
            int changes = 0;
            _strip.SelectionChanged += delegate { changes++; };
            // A right-button press must neither select nor raise SelectionChanged; the count of 1
            // checked below comes only from the left press.
            Press(Panels[2], MouseButtons.Right);
            Assert.Equal(-1, _strip.CurrentSel);
            Press(Panels[2]);
            Assert.Equal(2, _strip.CurrentSel);
            Assert.Equal(new[] { 2 }, _strip.Selections);
            Assert.Equal(1, changes);
            // Adding a frame rebuilds the strip, which must clear the current selection and the
            // selection list.
            _ps.AddImage(-1, Solid(Color.Black), null);
            Assert.Equal(-1, _strip.CurrentSel);
            Assert.Empty(_strip.Selections);
        }

        [Theory]
        [InlineData(1, 3, "1,2,3")]
        [InlineData(3, 1, "3,2,1")]
        public void ShiftClickSelectsRangeThatFlipReverses(int first, int shifted, string range)
        {
            Press(Panels[first]);
            // Extends from the pressed frame: first 3, shifted 1 gives selections 3,2,1 in that
            // order, while CurrentSel stays 3. Flipping indices 1 to 3 gives 0,3,2,1,4 in either
            // direction.
            _strip.SelectFrame(shifted, true);
            Assert.Equal(range, string.Join(",", _strip.Selections));
            Assert.Equal(first, _strip.CurrentSel);
            _ps.Flip(_strip.Selections);
            Assert.Equal("0,3,2,1,4", SavedOrder());
        }

        [Theory]
        [InlineData(0, 2, "1,2,0,3,4", 1)]
        [InlineData(4, 1, "0,4,1,2,3", 1)]
        [InlineData(2, 2, "0,1,2,3,4", 0)]
        public void DragMovesFrameOntoTarget(int from, int to, string order, int changes)
        {
            int changed = 0;
            _ps.DataChangedEvent += delegate { changed++; };
            Press(Panels[from]);
            FramePanel target = Panels[to];
            DataObject data = new DataObject(Panels[from]);
            Call(target, "OnDragEnter", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Move, DragDropEffects.None));
            // Entering the target during a drag marks its first child green; after the drop, the
            // moved frame at its new index shows the red selection colour.
            Assert.Equal(Color.Green, target.Controls[0].BackColor);
            Call(target, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
            Assert.Equal(changes, changed);
            Assert.Equal(to, _strip.CurrentSel);
            Assert.Equal(Color.Red, Panels[to].Controls[0].BackColor);
            Assert.Equal(order, SavedOrder());
        }

        [Fact]
        public void LengthMovesFramesOnTimeline()
        {
            // Frame 0 lasts 3 instead of 1, so the timeline grows from 5 to 3+1+1+1+1 = 7 frames;
            // timeline frames 0 to 2 are red and frame 3 is the lime second picture.
            Field<NumericUpDown>(Panels[0], "numericUpDown1").Value = 3;
            Assert.Equal(7, _ps.FullFrameCount);
            Assert.Equal(Color.Red.ToArgb(), Argb(_ps.GetImage(2), 1, 1));
            Assert.Equal(Color.Lime.ToArgb(), Argb(_ps.GetImage(3), 1, 1));
        }

        [Theory]
        [InlineData("okButton_Click", 2)]
        [InlineData(null, 0)]
        public void RemoveStagingPaintsBackgroundIntoFile(string close, int painted)
        {
            Press(Panels[2]);
            EventHandler idle = delegate
            {
                foreach (EditPictureForm f in Application.OpenForms.OfType<EditPictureForm>().ToArray())
                {
                    Call(f, "pictureBox1_MousePaint", f, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                    if (close == null)
                        f.Close();
                    else
                        Call(f, close, f, EventArgs.Empty);
                }
            };
            // The idle handler is attached before the menu click so that it can paint on and close
            // the EditPictureForm while the click is still being handled; it is detached once the
            // call returns.
            Application.Idle += idle;
            Call(Panels[0], "editPictureToolStripMenuItem_Click", null, EventArgs.Empty);
            Application.Idle -= idle;
            using (Bitmap b = new Bitmap(_ps.ListFrames[0].BitmapPath))
            {
                Assert.Equal(Colours[painted].ToArgb(), Argb(b, 5, 5));
                Assert.Equal(Color.Red.ToArgb(), Argb(b, 30, 30));
            }
            Assert.Equal(Colours[painted].ToArgb(), Argb(_ps.ListFrames[0].Bitmap, 8, 8));
        }

        [Fact]
        public void ExternalEditorThenRefreshShowsNewPicture()
        {
            string blue = _ps.ListFrames[2].BitmapPath, script = Path.Combine(_ps.ProjectDirector, "ed.sh");
            // The script copies the blue frame's file over the file it is given as its first
            // argument, standing in for an external editor.
            File.WriteAllText(script, "#!/bin/sh\ncp '" + blue + "' \"$1\"\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            ApplicationSettings.Instance.Editor = script;
            Call(Panels[0], "runEditorToolStripMenuItem_Click", null, EventArgs.Empty);
            // The editor runs as a separate process, so this polls up to 200 times 50 ms, about 10
            // seconds, until frame 0's file matches the blue file byte for byte.
            for (int i = 0; i < 200 && !File.ReadAllBytes(_ps.ListFrames[0].BitmapPath).SequenceEqual(File.ReadAllBytes(blue)); i++)
                Thread.Sleep(50);
            Call(Panels[0], "refreshFromFileToolStripMenuItem_Click", null, EventArgs.Empty);
            // The panel keeps showing the old image until the refresh handler reloads it from the
            // file.
            Assert.Equal(Color.Blue.ToArgb(), Argb(Panels[0].Image, 80, 60));
        }
    }
}
