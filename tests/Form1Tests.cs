/*
 * Drives the main Form1 end to end. Each test instance shows a new form over a random temporary
 * directory that serves as the default project directory, with a 64 by 48 camera size. Private
 * fields, menu items and the player's filter graph are reached through reflection, and menu items
 * are clicked by their field names. Because snapping, playback and message boxes finish through
 * the message loop, helpers pump Application.DoEvents or a Windows Forms timer while they poll.
 * Input bitmaps, a 24-bit AVI and a PCM WAV are written byte by byte, so colours, pixel positions
 * and sound bytes can be checked exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using Xunit;

namespace SharpAnimator.Tests
{
    public class Form1Tests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Form1 _form;

        public Form1Tests()
        {
            Directory.CreateDirectory(_dir);
            // DefDir is where new projects get their folders (Walk is found under _dir below). The
            // camera size matches the 64 by 48 frame size used by NewProject.
            ApplicationSettings.Instance = new ApplicationSettings { DefDir = _dir, CamSize = new Size(64, 48) };
            _form = new Form1();
            _form.Show();
        }

        public void Dispose()
        {
            // Only the form is closed; the temporary directory stays on disk.
            _form.Close();
        }

        private ProjectSettings NewProject(string name)
        {
            // NewProject returns false when it refuses a project, so the assertion fails there.
            // The form's private _project is returned because tests act on that instance.
            Assert.True(_form.NewProject(new ProjectSettings { Name = name, FrameSize = new Size(64, 48), FPS = 25 }));
            return Field<ProjectSettings>(_form, "_project");
        }

        /// <summary>
        /// Snaps once the camera has sent its first frame.
        /// </summary>
        private void Snap()
        {
            // Up to 100 failures are swallowed, with 50 ms waits and message pumping between them.
            // At i = 100 the exception filter is false, so the 101st failure propagates and fails
            // the test after about 5 seconds.
            for (int i = 0; ; i++)
            {
                try
                {
                    _form.DoSnap();
                    return;
                }
                catch (Exception) when (i < 100)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Runs action, answering the message box it shows; returns the box's text or null.
        /// </summary>
        private static string AnswerMessageBox(Action action)
        {
            // Stays null if no message box appears before action returns.
            string text = null;
            using (System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 })
            {
                t.Tick += delegate
                {
                    // MessageBoxForm is the message box's form class in Mono's Windows Forms. The
                    // timer ticks on the UI thread, so it fires while the box's own loop is
                    // running.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        // Joins the title, every child control's text and the private message
                        // text, so Contains checks in the tests match wherever the word appears.
                        text = box.Controls.Cast<Control>().Aggregate(box.Text, (s, c) => s + c.Text) + (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                t.Start();
                action();
            }
            return text;
        }

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private void Click(string item)
        {
            Field<ToolStripItem>(_form, item).PerformClick();
        }

        /// <summary>
        /// Clicks a player item and waits until the player reports it has ended.
        /// </summary>
        private void ClickAndWait(string item, string ending = "Stopped: Complete")
        {
            ToolStripStatusLabel status = Field<ToolStripStatusLabel>(_form, "toolStripStatusLabel1");
            // Clearing first keeps a status left by an earlier run from satisfying the wait at
            // once.
            status.Text = "";
            Click(item);
            WaitFor(() => status.Text == ending);
        }

        private int ShownFrame
        {
            get { return Field<ImageHandler>(Field<PlayerRenderer>(_form, "_player"), "m_ImageHandler").FrameNumber; }
        }

        private static Color Centre(Image i)
        {
            return ((Bitmap)i).GetPixel(i.Width / 2, i.Height / 2);
        }

        private ProjectSettings ProjectOf(params Color[] colours)
        {
            ProjectSettings project = NewProject("Film");
            // Each bitmap file is named after its colour, so imported frames are named Red, Blue
            // and so on, as the edit-menu test expects.
            _form.ImportPictures(colours.Select(c => MakeBitmap(Path.Combine(_dir, "in"), c.Name + ".bmp", c)).ToArray());
            return project;
        }

        private static void WaitFor(Func<bool> done)
        {
            // Pumps messages for up to 400 times 25 ms, about 10 seconds. The last Assert reports
            // a timeout as a test failure.
            for (int i = 0; i < 400 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
            Assert.True(done());
        }

        private string MakeBitmap(string dir, string name, Color colour)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            using (Bitmap b = new Bitmap(64, 48))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(colour);
                }
                b.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            return path;
        }

        /// <summary>
        /// An uncompressed 24-bit AVI of 5 x 3 frames, rows bottom-up and padded to 4 bytes, as
        /// most tools write: frame f is colours[f] with a white pixel at (f, 1).
        /// </summary>
        private string WriteAvi24(params Color[] colours)
        {
            string path = Path.Combine(_dir, "24.avi");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // Writes each four-character id (or pair of ids) followed by the given ints, four
                // bytes each, little-endian.
                Action<string, int[]> chunk = (ids, ints) => { w.Write(ids.ToCharArray()); Array.ForEach(ints, w.Write); };
                chunk("RIFF", new[] { 0 });
                // 192 is the hdrl list's length: 4 for "hdrl", 64 for the avih chunk, and 8 plus
                // 116 for the strl list.
                chunk("AVI LIST", new[] { 192 });
                // Main header: 100000 microseconds per frame (10 fps), flags 0x10, one frame per
                // colour, one stream, a 48-byte buffer and a 5 by 3 picture.
                chunk("hdrlavih", new[] { 56, 100000, 0, 0, 0x10, colours.Length, 0, 1, 48, 5, 3, 0, 0, 0, 0 });
                chunk("LIST", new[] { 116 });
                chunk("strlstrh", new[] { 56 });
                // Stream header: rate 10 over scale 1, one frame per colour, 48-byte buffer,
                // quality -1, and the frame rectangle packed as shorts 0, 0, 5, 3.
                chunk("vidsDIB ", new[] { 0, 0, 0, 1, 10, 0, colours.Length, 48, -1, 0, 0, 3 << 16 | 5 });
                // The BITMAPINFOHEADER packs planes 1 and bit count 24 into one int. Its image
                // size of 48 is 3 rows of 16 bytes: 15 pixel bytes plus one pad byte.
                chunk("strf", new[] { 40, 40, 5, 3, 1 | 24 << 16, 0, 48, 0, 0, 0, 0 });
                // Each frame chunk is 8 header bytes plus 48 data bytes, so the list holds "movi"
                // plus 56 bytes per frame.
                chunk("LIST", new[] { 4 + colours.Length * 56 });
                w.Write("movi".ToCharArray());
                for (int f = 0; f < colours.Length; f++)
                {
                    chunk("00db", new[] { 48 });
                    // Rows go out bottom-up, so the white pixel at x == f in row 0 is the top row
                    // of the picture and the last row written.
                    for (int y = 2; y >= 0; y--)
                    {
                        for (int x = 0; x < 5; x++)
                        {
                            Color c = x == f && y == 0 ? Color.White : colours[f];
                            w.Write(new[] { c.B, c.G, c.R });
                        }
                        w.Write((byte)0);
                    }
                }
                w.Seek(4, SeekOrigin.Begin);
                // The RIFF size is known only once everything is written: the file length minus
                // the 8 bytes of the RIFF id and size.
                w.Write((int)w.BaseStream.Length - 8);
            }
            return path;
        }

        [Fact]
        public void NewSnapSaveAndOpenKeepTheFramesAndRecentList()
        {
            ProjectSettings project = NewProject("Walk");
            Snap();
            // Alpha 255 checks that the snapped frame is opaque.
            Assert.Equal(255, ((Bitmap)project.ListFrames[0].Bitmap).GetPixel(0, 0).A);
            Click("floatingPreviewToolStripMenuItem");
            FloatingPreviewForm floating = _form.OwnedForms.OfType<FloatingPreviewForm>().Single();
            Assert.True(floating.TopLevel);
            Message m = new Message();
            // Through reflection the ref Message argument is passed in the object array. F8 in the
            // floating preview must snap a second frame.
            typeof(FloatingPreviewForm).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(floating, new object[] { m, Keys.F8 });
            Assert.Equal(2, project.ListFrames.Count);
            project.ListFrames[1].Length = 150;
            Click("saveToolStripMenuItem");
            string axl = Path.Combine(_dir, "Walk", "Walk.axl");
            Assert.True(File.Exists(Path.Combine(_dir, "Walk", "Frame 1.bmp")));

            _form.OpenProject(axl);

            Assert.NotSame(project, Field<ProjectSettings>(_form, "_project"));
            Assert.Equal(new[] { "Frame 0", "Frame 1" }, Field<ProjectSettings>(_form, "_project").ListFrames.Select(f => f.Name));
            // Frame 0 lasts 1 and frame 1 was given 150, so the reopened timeline has 151 frames.
            Assert.Equal(151, Field<ProjectSettings>(_form, "_project").FullFrameCount);
            // Settings are new for each test, so the list of recent projects holds only this file.
            Assert.Equal(new[] { axl }, ApplicationSettings.Instance.MRUs);
        }

        [Fact]
        public void MistakesAreTurnedAway()
        {
            // A blank name must be refused with a message containing "name", and no project folder
            // may be created.
            Assert.Contains("name", AnswerMessageBox(() => Assert.False(_form.NewProject(new ProjectSettings { Name = " " }))));
            Assert.Empty(Directory.GetDirectories(_dir));

            NewProject("Pics");
            string outside = MakeBitmap(Path.Combine(_dir, "outside"), "red.bmp", Color.Red);
            _form.ImportPictures(new[] { outside, MakeBitmap(Path.Combine(_dir, "outside"), "blue.bmp", Color.Blue) });
            Assert.True(File.Exists(Path.Combine(_dir, "Pics", "red.bmp")));

            // With frame 1 (blue) selected, red is refused with an "already" message because it
            // was imported before. Lime and yellow are inserted at the selection, giving red,
            // lime, yellow, blue.
            Field<FilmStripControl>(_form, "filmStripControl1").SelectFrame(1, false);
            Assert.Contains("already", AnswerMessageBox(() => _form.ImportPictures(new[] { outside, MakeBitmap(Path.Combine(_dir, "outside"), "lime.bmp", Color.Lime), MakeBitmap(Path.Combine(_dir, "outside"), "yellow.bmp", Color.Yellow) })));
            Assert.Equal(new[] { "red", "lime", "yellow", "blue" }, Field<ProjectSettings>(_form, "_project").ListFrames.Select(f => f.Name));

            string gone = Path.Combine(_dir, "gone.axl");
            ApplicationSettings.Instance.AddMRU(gone);
            AnswerMessageBox(() => _form.OpenProject(gone));
            // Opening a file that does not exist must also drop it from the recent list.
            Assert.DoesNotContain(gone, ApplicationSettings.Instance.MRUs);
        }
    
        [Fact]
        public void EditMenuActsOnTheStripSelection()
        {
            ProjectSettings project = ProjectOf(Color.Red, Color.Lime, Color.Blue);
            FilmStripControl strip = Field<FilmStripControl>(_form, "filmStripControl1");
            strip.SelectFrame(0, false);
            strip.SelectFrame(1, true);
            // Reversing selections 0 and 1 of Red, Lime, Blue gives Lime, Red, Blue.
            Click("reverseToolStripMenuItem");
            Assert.Equal(new[] { "Lime", "Red", "Blue" }, project.ListFrames.Select(f => f.Name));

            strip.SelectFrame(0, false);
            Click("copyToolStripMenuItem");
            strip.SelectFrame(2, false);
            Click("pasteToolStripMenuItem");
            // Pasting lime with frame 2 selected puts a lime frame at index 2 ahead of Blue. The
            // later delete of 0 and 1 shows this frame is a new one named "Frame 3".
            Assert.Equal(Color.Lime.ToArgb(), Centre(project.GetImage(2)).ToArgb());

            strip.SelectFrame(0, false);
            strip.SelectFrame(1, true);
            Click("deleteToolStripMenuItem");
            Click("cleanUpToolStripMenuItem");
            Assert.Equal(new[] { "Frame 3", "Blue" }, project.ListFrames.Select(f => f.Name));
            // Clean-up must delete the bitmap files of deleted frames, keeping only those of Frame
            // 3 and Blue.
            Assert.Equal(new[] { "Blue.bmp", "Frame 3.bmp" }, Directory.GetFiles(project.ProjectDirector, "*.bmp").Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void PlayStepLoopAndStop()
        {
            ProjectOf(Color.Red, Color.Blue);
            ClickAndWait("playToolStripMenuItem1");
            // Playing the two-frame film ends on its last frame. A step forward at the end stays
            // on frame 1, and a step back reaches frame 0.
            Assert.Equal(1, ShownFrame);

            ClickAndWait("stepForwardToolStripMenuItem");
            ClickAndWait("stepForwardToolStripMenuItem");
            Assert.Equal(1, ShownFrame);
            ClickAndWait("stepBackToolStripMenuItem");
            Assert.Equal(0, ShownFrame);

            // With looping on, playback never completes, so only Stop ends it, and the status
            // shows UserAbort instead of Complete.
            Click("loopToolStripMenuItem");
            Click("playToolStripMenuItem1");
            Thread.Sleep(300);
            Click("playToolStripMenuItem1");
            Thread.Sleep(300);
            Application.DoEvents();
            ClickAndWait("stopToolStripMenuItem", "Stopped: UserAbort");
        }

        [Fact]
        public void RenderedAviImportsBackAndKeysAsBackgroundVideo()
        {
            ProjectSettings project = ProjectOf(Color.Red, Color.Blue);
            project.ListFrames[1].Length = 4;
            // 0.5 s of 8 kHz 16-bit mono sound; the film's 5 frames at 25 fps take 3200 bytes of it.
            byte[] sound = Enumerable.Range(0, 8000).Select(i => (byte)(i * 7)).ToArray();
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(project.ProjectDirector, "sound.wav"))))
            {
                w.Write("RIFF".ToCharArray());
                // The RIFF size is 36 header bytes after the size field plus the data. The fmt
                // values are: size 16, PCM tag 1 with one channel, 8000 Hz, 16000 bytes per
                // second, block align 2 with 16 bits.
                w.Write(36 + sound.Length);
                w.Write("WAVEfmt ".ToCharArray());
                Array.ForEach(new[] { 16, 1 | 1 << 16, 8000, 16000, 2 | 16 << 16 }, w.Write);
                w.Write("data".ToCharArray());
                w.Write(sound.Length);
                w.Write(sound);
            }
            project.SoundName = "sound.wav";
            ApplicationSettings.Instance.CompressionName = "Stand-in Pass-through Compressor";
            ClickAndWait("playToolStripMenuItem1");
            ClickAndWait("renderAviToolStripMenuItem");
            IBaseFilter compressor;
            IPin intoCompressor;
            Field<IFilterGraph2>(Field<PlayerRenderer>(_form, "_player"), "m_FilterGraph").FindFilterByName("Compressor", out compressor);
            DsFindPin.ByDirection(compressor, PinDirection.Input, 0).ConnectedTo(out intoCompressor);
            Assert.NotNull(intoCompressor);
            string avi = Path.Combine(project.ProjectDirector, "Film.avi");

            byte[] file = File.ReadAllBytes(avi);
            List<byte> written = new List<byte>();
            // Walks the RIFF chunks from byte 12, past the RIFF header and "AVI ". A LIST steps
            // over only its 12-byte header so its children are visited; any other chunk is skipped
            // with its size rounded up to even. Stream 1's "01wb" audio bytes are collected.
            for (int i = 12; i + 8 <= file.Length; )
            {
                string id = Encoding.ASCII.GetString(file, i, 4);
                int size = BitConverter.ToInt32(file, i + 4);
                if (id == "01wb")
                    written.AddRange(new ArraySegment<byte>(file, i + 8, size));
                i += id == "LIST" ? 12 : 8 + size + (size & 1);
            }
            Assert.Equal(sound.Take(3200), written);

            _form.ImportAvi(avi);
            // The imported frames follow the two existing ones, one per timeline frame: red once
            // and blue for its length of 4.
            Assert.Equal(new[] { Color.Red, Color.Blue, Color.Blue, Color.Blue, Color.Blue }.Select(c => c.ToArgb()), project.ListFrames.Skip(2).Select(f => Centre(f.Bitmap).ToArgb()));

            _form.SetChromaBackgroundVideo(avi);
            // The background video becomes its own project in a folder named after the video.
            Assert.True(File.Exists(Path.Combine(project.ProjectDirector, "ChromaKeyBackground_Film", "Film.axl")));
            // Timeline frame 4 of the background is the last of the four blue frames.
            Assert.Equal(Color.Blue.ToArgb(), Centre(project.ChromaParameters.GetImage(project, 4)).ToArgb());
        }

        [Fact]
        public void TwentyFourBitAviImportsWithItsPixels()
        {
            ProjectSettings project = ProjectOf(Color.Red);
            _form.ImportAvi(WriteAvi24(Color.Lime, Color.Blue));
            for (int f = 0; f < 2; f++)
            {
                Bitmap b = (Bitmap)project.ListFrames[1 + f].Bitmap;
                // Pixel (4, 2), the last column of the bottom row, checks colour order and row
                // padding. The white pixel must appear at (f, 0) in frame f only, which checks
                // that rows are not flipped.
                Assert.Equal(new[] { Color.Lime, Color.Blue }[f].ToArgb(), b.GetPixel(4, 2).ToArgb());
                Assert.Equal(Color.White.ToArgb(), b.GetPixel(f, 0).ToArgb());
                Assert.NotEqual(Color.White.ToArgb(), b.GetPixel(1 - f, 0).ToArgb());
            }
        }

        [Fact]
        public void ChromaPictureIsCopiedIntoTheProject()
        {
            ProjectSettings project = ProjectOf(Color.Red);
            _form.SetChromaBackgroundPicture(MakeBitmap(Path.Combine(_dir, "bg"), "back.bmp", Color.Lime));
            // The chosen picture is copied into the project directory and shown as background at
            // timeline frame 0.
            Assert.True(File.Exists(Path.Combine(project.ProjectDirector, "back.bmp")));
            Assert.Equal(Color.Lime.ToArgb(), Centre(project.ChromaParameters.GetImage(project, 0)).ToArgb());
        }

        [Fact]
        public void GifHoldsEveryFrameOfTheTimeline()
        {
            ProjectSettings project = ProjectOf(Color.Red, Color.Blue);
            project.ListFrames[0].Length = 3;
            string gif = Path.Combine(_dir, "film.gif");
            _form.CreateGif(gif);
            using (Image i = Image.FromFile(gif))
            {
                // Frame 0 lasting 3 plus frame 1 gives 4 GIF frames. Tag 0x5100 is the GDI+ frame
                // delay, in hundredths of a second; at 25 fps each frame takes 4.
                Assert.Equal(4, i.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time));
                Assert.Equal(new byte[] { 4, 0, 0, 0 }, i.GetPropertyItem(0x5100).Value.Take(4));
            }
        }
    }
}
