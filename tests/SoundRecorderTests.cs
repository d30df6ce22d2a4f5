/*
 * Exercises SoundRecorderForm and SoundRecorder by clicking the form's buttons and pumping Windows
 * messages while recording runs. xUnit builds a fresh instance per test, so the constructor gives
 * each test its own temporary capture directory and form; Dispose closes the form and deletes the
 * directory. Record ties the helpers together: it shows the form, clicks Record, pumps until a
 * time and an optional condition hold, clicks Stop and returns the elapsed seconds that the WAV
 * check compares against.
 */
using System;
using System.Collections.Generic;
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
    public class SoundRecorderTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly ProjectSettings _ps = new ProjectSettings();
        private readonly SoundRecorderForm _form;

        public SoundRecorderTests()
        {
            // Settings are replaced before the form is built so that it sees this test's DefDir
            // and CamSize.
            ApplicationSettings.Instance = new ApplicationSettings { DefDir = _dir, CamSize = new Size(64, 48) };
            Directory.CreateDirectory(_dir);
            _form = new SoundRecorderForm { CaptureDirectory = _dir, ProjectSettings = _ps };
        }

        public void Dispose()
        {
            _form.Close();
            Directory.Delete(_dir, true);
        }

        private T Find<T>(string text) where T : Control
        {
            // Searches only the form's direct children; Single throws when no control or several
            // match, and a null text accepts any control of type T.
            return _form.Controls.OfType<T>().Single(c => text == null || c.Text == text);
        }

        private static void Pump(Func<bool> done)
        {
            var sw = Stopwatch.StartNew();
            // Application.DoEvents lets queued window messages run on the test thread. The
            // 10-second cap ends the loop even if done never holds, leaving the failure to the
            // assertions.
            while (!done() && sw.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private double Record(int ms, Func<bool> until = null)
        {
            // The returned time is read after the Stop click, so it includes that click.
            _form.Show();
            var sw = Stopwatch.StartNew();
            Find<Button>("Record").PerformClick();
            Pump(() => sw.ElapsedMilliseconds >= ms && (until == null || until()));
            Find<Button>("Stop").PerformClick();
            return sw.Elapsed.TotalSeconds;
        }

        [Fact]
        public void RecordThenStopWritesWavAsLongAsRecorded()
        {
            double seconds = Record(1000);

            byte[] wav = File.ReadAllBytes(Path.Combine(_dir, "SoundRecording.wav"));
            var r = new BinaryReader(new MemoryStream(wav));
            Assert.Equal("RIFF", new string(r.ReadChars(4)));
            // The RIFF chunk size counts everything after its own 8-byte header.
            Assert.Equal(wav.Length - 8, r.ReadInt32());
            Assert.Equal("WAVEfmt ", new string(r.ReadChars(8)));
            // A 16-byte fmt chunk with format 1 is plain PCM, which places the data chunk's bytes
            // at offset 44.
            Assert.Equal(16, r.ReadInt32());
            Assert.Equal(1, r.ReadInt16());
            short channels = r.ReadInt16();
            int rate = r.ReadInt32();
            int byteRate = r.ReadInt32();
            short blockAlign = r.ReadInt16();
            short bits = r.ReadInt16();
            // For example, 2 channels of 16 bits give blockAlign 4, and at 44100 Hz byteRate is
            // 176400, so one second of data is 176400 bytes.
            Assert.Equal(channels * bits / 8, blockAlign);
            Assert.Equal(rate * blockAlign, byteRate);
            Assert.Equal("data", new string(r.ReadChars(4)));
            int length = r.ReadInt32();
            Assert.Equal(wav.Length - 44, length);
            // The audio may run up to 0.5 s shorter, or 0.2 s longer, than the time measured
            // around the Record and Stop clicks.
            Assert.InRange((double)length / byteRate, seconds - 0.5, seconds + 0.2);
        }

        [Fact]
        public void LevelsReachTheDisplayThroughWndProc()
        {
            var display = Find<SoundRecorderUserControl>(null);
            // Reads the display's private _levels queue by reflection to see which levels arrived.
            var levels = (Queue<int>)typeof(SoundRecorderUserControl).GetField("_levels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(display);

            // With a zero minimum time, recording stops as soon as three levels are queued or
            // Pump's 10-second cap runs out.
            Record(0, () => levels.Count >= 3);

            Assert.True(levels.Count >= 3);
            Assert.Contains(levels, l => l > 0 && l <= 32768);
        }

        [Fact]
        public void AutoDubMakesTheRecordingTheProjectSound()
        {
            var main = new Form1();
            main.Show();
            Assert.True(main.NewProject(new ProjectSettings { Name = "p", FrameSize = new Size(64, 48), FPS = 25, SoundName = "old.wav" }));
            // Reflection returns the same project instance the main form holds, so the form's
            // changes to it can be asserted.
            ProjectSettings project = (ProjectSettings)typeof(Form1).GetField("_project", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
            _form.Owner = main;
            _form.ProjectSettings = project;
            _form.CaptureDirectory = project.ProjectDirector;
            // The text must match the checkbox caption exactly for Find to locate it.
            Find<CheckBox>("Auto Dubb").Checked = true;

            Record(200);
            // The second recording runs with no project attached and must not throw. The asserted
            // SoundName shows that the first recording's assignment is kept.
            _form.ProjectSettings = null;
            Record(200);
            main.Close();

            Assert.Equal("SoundRecording.wav", project.SoundName);
            Assert.True(File.Exists(Path.Combine(project.ProjectDirector, "SoundRecording.wav")));
        }

        [Fact]
        public void UnknownDeviceNameRecordsFromTheFirstDevice()
        {
            string path = Path.Combine(_dir, "x.wav");

            // The recorder is disposed at once, without pumping; an unmatched device name is
            // expected not to throw and the file to exist afterwards.
            using (new SoundRecorder("No such microphone", path, _form))
            {
            }

            Assert.True(File.Exists(path));
        }
    }
}
