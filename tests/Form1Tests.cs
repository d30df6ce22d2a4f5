using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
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
            ApplicationSettings.Instance = new ApplicationSettings { DefDir = _dir, CamSize = new Size(64, 48) };
            _form = new Form1();
            _form.Show();
        }

        public void Dispose()
        {
            _form.Close();
        }

        private ProjectSettings NewProject(string name)
        {
            Assert.True(_form.NewProject(new ProjectSettings { Name = name, FrameSize = new Size(64, 48), FPS = 25 }));
            return _form.Project;
        }

        /// <summary>
        /// Snaps once the camera has sent its first frame.
        /// </summary>
        private void Snap()
        {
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
            string text = null;
            using (System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 })
            {
                t.Tick += delegate
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        text = box.Controls.Cast<Control>().Aggregate(box.Text, (s, c) => s + c.Text) + (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                t.Start();
                action();
            }
            return text;
        }

        private void Click(string item)
        {
            ((ToolStripItem)typeof(Form1).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form)).PerformClick();
        }

        private static void WaitFor(Func<bool> done)
        {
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

        [Fact]
        public void NewSnapSaveAndOpenKeepTheFramesAndRecentList()
        {
            ProjectSettings project = NewProject("Walk");
            Snap();
            Snap();
            Click("saveToolStripMenuItem");
            string axl = Path.Combine(_dir, "Walk", "Walk.axl");
            Assert.True(File.Exists(Path.Combine(_dir, "Walk", "Frame 1.bmp")));

            _form.OpenProject(axl);

            Assert.NotSame(project, _form.Project);
            Assert.Equal(new[] { "Frame 0", "Frame 1" }, _form.Project.ListFrames.Select(f => f.Name));
            Assert.Equal(new[] { axl }, ApplicationSettings.Instance.MRUs);
        }

        [Fact]
        public void MistakesAreTurnedAway()
        {
            Assert.Contains("name", AnswerMessageBox(() => Assert.False(_form.NewProject(new ProjectSettings { Name = " " }))));
            Assert.Empty(Directory.GetDirectories(_dir));

            NewProject("Pics");
            string outside = MakeBitmap(Path.Combine(_dir, "outside"), "red.bmp", Color.Red);
            _form.ImportPictures(new[] { outside, MakeBitmap(Path.Combine(_dir, "outside"), "blue.bmp", Color.Blue) });
            Assert.True(File.Exists(Path.Combine(_dir, "Pics", "red.bmp")));

            Assert.Contains("already", AnswerMessageBox(() => _form.ImportPictures(new[] { outside })));
            Assert.Equal(new[] { "red", "blue" }, _form.Project.ListFrames.Select(f => f.Name));

            string gone = Path.Combine(_dir, "gone.axl");
            ApplicationSettings.Instance.AddMRU(gone);
            AnswerMessageBox(() => _form.OpenProject(gone));
            Assert.DoesNotContain(gone, ApplicationSettings.Instance.MRUs);
        }
    }
}
